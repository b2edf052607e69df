using System;
using System.IO;
using Microsoft.Win32;
using RENVATIX.Remote.Server;

/// <summary>
/// Writes the service's config.xml and the client's registry settings for a test.
/// </summary>
public static class ServiceConfig
{
    public static readonly string File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MEKMDatabase", "config.xml");

    /// <summary>
    /// The config.xml that was there before the tests is put back at the end of the run.
    /// </summary>
    static ServiceConfig()
    {
        string original = System.IO.File.Exists(File) ? System.IO.File.ReadAllText(File) : null;
        EventHandler restore = (s, e) =>
        {
            if (original != null) System.IO.File.WriteAllText(File, original);
            else System.IO.File.Delete(File);
        };
        AppDomain.CurrentDomain.DomainUnload += restore;
    }

    public static void Write(string sqlInstance, string sqlDatabase, int port, string errorDir)
    {
        MekmDatabaseSettings.ResetSettings();
        MekmDatabaseSettings settings = MekmDatabaseSettings.Settings;
        settings.SqlInstance = sqlInstance;
        settings.SqlDatabase = sqlDatabase;
        settings.UdpSqlBrowserPort = port;
        settings.TcpNotifyServer = port;
        settings.TcpSqlServerHelper = port + 1;
        settings.ErrorDir = errorDir;
        settings.ZippedTransfer = true;
        MekmDatabaseSettings.SaveSettings();
    }

    /// <summary>
    /// Points the browser client at the service on this machine's port.
    /// </summary>
    public static void PointClientAt(int port)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\MEKM Server"))
        {
            key.SetValue("MekmUdpSqlBrowserPort", port, RegistryValueKind.DWord);
            key.SetValue("BroadcastAddress", "127.0.0.1");
        }
    }
}
