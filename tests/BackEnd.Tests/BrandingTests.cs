using System;
using System.IO;
using System.Windows.Forms;
using RENVATIX;
using Xunit;

public class BrandingTests
{
    /// <summary>
    /// Clearing the cache first makes each call work the path out again instead of returning a
    /// folder found by an earlier call or test.
    /// </summary>
    static string Fresh(string programName)
    {
        Branding.applicationFolders.Clear();
        return Branding.GetApplicationFolder(programName);
    }

    [Fact]
    public void ConfiguratorAndReportToolsShareTheirProgramsFolder()
    {
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        Assert.Equal(appData + "\\LANNEZOService", Fresh("LANNEZOServiceConfig"));
        Assert.Equal(appData + "\\LANNEZO", Fresh("MekmReport2"));
        // Different program names can resolve to one shared folder, so these two lookups must stay
        // equal.
        Assert.Equal(Branding.GetApplicationFolder("lannezo"), Branding.GetApplicationFolder("MEKMStatistic"));
    }

    [Fact]
    public void ServiceFolderTakesTheSuffixFromLannezoServiceDat()
    {
        string dat = Path.Combine(Application.StartupPath, "LANNEZOService.dat");
        // Only the first line counts, and its spaces are trimmed: "  2 " gives the suffix " (2)".
        File.WriteAllText(dat, "  2 \r\nignored\r\n");
        try
        {
            Assert.EndsWith("\\MEKMService (2)", Fresh("MEKMService"));
            // An empty first line adds no suffix.
            File.WriteAllText(dat, "\r\n");
            Assert.EndsWith("\\MEKMService", Fresh("MEKMService"));
        }
        finally
        {
            File.Delete(dat);
        }
    }

    [Fact]
    public void FirstAccessCopiesTheOldRenvatixFolder()
    {
        string home = Path.Combine(Path.GetTempPath(), "branding-" + Guid.NewGuid().ToString("N"));
        string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        try
        {
            Directory.CreateDirectory(Path.Combine(home, "RENVATIX", "empty"));
            Directory.CreateDirectory(Path.Combine(home, "RENVATIX", "data"));
            File.WriteAllText(Path.Combine(home, "RENVATIX", "data", "a.txt"), "old");
            // The flag makes the next lookup copy the old folder, including empty subfolders, and
            // the lookup resets it to false.
            Branding.ApplicationFolderFirstAccess = true;

            string folder = Fresh("LANNEZO");

            Assert.Equal(home + "\\LANNEZO", folder);
            Assert.Equal("old", File.ReadAllText(Path.Combine(home, "LANNEZO", "data", "a.txt")));
            Assert.True(Directory.Exists(Path.Combine(home, "LANNEZO", "empty")));
            Assert.False(Branding.ApplicationFolderFirstAccess);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            // Clear the cache so later tests do not get the temporary path.
            Branding.applicationFolders.Clear();
            Directory.Delete(home, true);
        }
    }

    [Fact]
    public void FullDisplayVersionShowsYearAndServiceRelease()
    {
        // Major 24 shows as year 2024, and build 2 becomes "SR2". With minor and build 0, only the
        // year and the suffix remain. Major 16 shows all four parts, with a space before a suffix
        // that lacks a dash.
        Assert.Equal("2024.1 SR2", GlobalVersion.FormatFullDisplayVersion(new Version(24, 1, 2, 1107), ""));
        Assert.Equal("2024-beta", GlobalVersion.FormatFullDisplayVersion(new Version(24, 0, 0, 5), "-beta"));
        Assert.Equal("16.1.0.5 beta", GlobalVersion.FormatFullDisplayVersion(new Version(16, 1, 0, 5), "beta"));
        Assert.Equal(20241, GlobalVersion.LicenseVersion);
    }
}
