using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using RENVATIX;
using Xunit;

public class CommonSettingsTests
{
    [Fact]
    public void ConnectionStringUsesWindowsAuthUnlessSqlAuthIsOn()
    {
        MekmSqlSettings settings = MekmSqlSettings.SqlSettings;
        // The semicolon and quote must survive the round trip through the connection string, or
        // the parsed values would differ.
        settings.SqlUserName = "mekm;user";
        settings.SqlPassword = "p'w;d";
        try
        {
            settings.UseSqlAuthentification = false;
            SqlConnectionStringBuilder win = new SqlConnectionStringBuilder(MekmSqlSettings.GetSqlConnectionString("SRV1\\SQL", "mekmKunden"));
            Assert.True(win.IntegratedSecurity);
            Assert.Equal("SRV1\\SQL", win.DataSource);
            Assert.Equal("mekmKunden", win.InitialCatalog);

            settings.UseSqlAuthentification = true;
            SqlConnectionStringBuilder sql = new SqlConnectionStringBuilder(MekmSqlSettings.GetSqlConnectionString("SRV1\\SQL"));
            Assert.False(sql.IntegratedSecurity);
            Assert.Equal("mekm;user", sql.UserID);
            Assert.Equal("p'w;d", sql.Password);
            // Without a database argument the catalog stays empty.
            Assert.Equal("", sql.InitialCatalog);

            settings.SqlUserName = "";
            // An empty user name falls back to Windows authentication even with SQL authentication
            // on.
            Assert.True(new SqlConnectionStringBuilder(MekmSqlSettings.GetSqlConnectionString("SRV1")).IntegratedSecurity);
        }
        finally
        {
            // The settings object is shared, so reset it for other tests.
            settings.UseSqlAuthentification = false;
            settings.SqlUserName = settings.SqlPassword = "";
        }
    }

    [Fact]
    public void WindowSizeIsKeptAcrossSettingsInstances()
    {
        using (Form saved = new Form { Name = "frmSizeTest", Size = new Size(432, 321) })
        using (Form restored = new Form { Name = "frmSizeTest" })
        using (Form other = new Form { Name = "frmOtherSizeTest", Size = new Size(300, 200) })
        {
            // The size is stored by form name, so a new settings instance restores it, and a form
            // with another name keeps its own size.
            new MekmUserSettings().SaveWindowPosition(saved);
            new MekmUserSettings().RestoreWindowSize(restored);
            MekmUserSettings.UserSettings.RestoreWindowSize(other);

            Assert.Equal(new Size(432, 321), restored.Size);
            Assert.Equal(new Size(300, 200), other.Size);
        }
    }
}
