using System;
using System.IO;
using Microsoft.Win32;
using RENVATIX.Remote;
using RENVATIX.Remote.Server;
using Xunit;

public class RemoteSettingsTests
{
    static readonly string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MEKMDatabase", "config.xml");

    [Fact]
    public void ConfigXmlIsWrittenWithDefaultsAndSavedOnlyWhenChanged()
    {
        // Deleting first makes ResetSettings write a new file holding the defaults checked below.
        File.Delete(ConfigFile);
        MekmDatabaseSettings.ResetSettings();
        Assert.True(File.Exists(ConfigFile));
        Assert.Equal("AUTO", MekmDatabaseSettings.Settings.SqlInstance);
        Assert.Equal(9061, MekmDatabaseSettings.Settings.TcpSqlServerHelper);

        MekmDatabaseSettings.Settings.SqlInstance = "SRV1\\SQL;SRV2";
        Assert.True(MekmDatabaseSettings.SaveSettings());
        MekmDatabaseSettings.ResetSettings();
        Assert.Equal("SRV1\\SQL;SRV2", MekmDatabaseSettings.Settings.SqlInstance);
        Assert.False(MekmDatabaseSettings.Settings.Changed);

        // With the file gone, assigning the value already loaded leaves Changed false, so
        // SaveSettings reports success without writing a file.
        File.Delete(ConfigFile);
        MekmDatabaseSettings.Settings.SqlInstance = "SRV1\\SQL;SRV2";
        Assert.True(MekmDatabaseSettings.SaveSettings());
        Assert.False(File.Exists(ConfigFile));
        MekmDatabaseSettings.ResetSettings();
    }

    [Fact]
    public void PortNumberComesFromTheRegistryElseTheDefault()
    {
        // The false argument keeps the delete from throwing when the key is absent, so the default
        // 9060 applies.
        Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\MEKM Server", false);
        Assert.Equal(9060, MekmRemoteGlobal.GetMekmPortNumber(MekmRemoteGlobal.MekmPorts.MekmUdpSqlBrowserPort));
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\MEKM Server"))
        {
            key.SetValue("MekmTcpSqlServerHelper", 9161, RegistryValueKind.DWord);
        }
        try
        {
            Assert.Equal(9161, MekmRemoteGlobal.GetMekmPortNumber(MekmRemoteGlobal.MekmPorts.MekmTcpSqlServerHelper));
            Assert.Equal(9060, MekmRemoteGlobal.GetMekmPortNumber(MekmRemoteGlobal.MekmPorts.MekmTcpNotifyServer));
        }
        finally
        {
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\MEKM Server", false);
        }
    }
}
