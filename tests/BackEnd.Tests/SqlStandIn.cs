using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using RENVATIX;
using SqlServerStandIn;

/// <summary>
/// Two SQL Server stand-ins for the tests: the named instance HOST\MEKMTEST and the default
/// instance HOST, both started once per test run.
/// </summary>
public static class SqlStandIn
{
    public const string Password = "StandIn-sa1";
    /// <summary>
    /// Where an installed SQL Server registers its instances.
    /// </summary>
    public const string InstancesKey = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL";
    public static readonly string Host = Environment.MachineName.ToUpperInvariant();
    public static readonly string Named = Host + "\\MEKMTEST";
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
    public static readonly ServerState State = Start("MEKMTEST", 14330, "15.0.2000", "Express Edition (64-bit)");
    public static readonly ServerState DefaultState = Start("MSSQLSERVER", 1433, "13.0.4001", "Standard Edition (64-bit)");

    static ServerState Start(string instance, int port, string version, string edition)
    {
        Directory.CreateDirectory(DataPath);
        ServerState state = new ServerState { InstanceName = instance, Port = port, Version = version, Edition = edition, DataPath = DataPath, FileName = Path.Combine(DataPath, instance + ".xml") };
        state.ServerPrincipals.Add(new Principal { Id = 1, Name = "sa", Type = "S", Password = Password, Sid = new byte[] { 1 } });
        state.ServerPrincipals.Add(new Principal { Id = 300, Name = "OLDSRV\\bob2", Type = "U" });
        state.Backups.Add(new Backup
        {
            DatabaseName = "mekmInfo",
            StartDate = new DateTime(2026, 3, 1, 22, 0, 0),
            PhysicalDeviceName = "/backups/kunden.bak",
            Files = new List<DbFile>
            {
                new DbFile { FileId = 1, Type = 0, LogicalName = "Kunden", FileGroupName = "PRIMARY" },
                new DbFile { FileId = 3, Type = 0, LogicalName = "Kunden_2", FileGroupName = "ARCHIV" },
                new DbFile { FileId = 2, Type = 1, LogicalName = "Kunden_log" },
                new DbFile { FileId = 4, Type = 0, LogicalName = "Kunden_3", FileGroupName = "ARCHIV" },
                new DbFile { FileId = 5, Type = 1, LogicalName = "Kunden_log2" },
            },
        });
        state.Restores.Add(new Restore { DestinationDatabaseName = "mekmInfo", RestoreDate = new DateTime(2026, 3, 2, 8, 30, 0) });
        state.AddSystemObjects();
        bool registered;
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstancesKey))
        {
            registered = key.GetValue(instance) != null;
        }
        Program.Start(state);
        // The registration that Start makes as an installed server does is taken back at the
        // end of the run, so no instance without a server is left in the registry.
        if (!registered)
        {
            EventHandler unregister = (s, e) =>
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstancesKey))
                {
                    key.DeleteValue(instance, false);
                }
            };
            AppDomain.CurrentDomain.DomainUnload += unregister;
        }
        return state;
    }

    /// <summary>
    /// Logs in as sa with SQL authentication, as the product does when it is switched on.
    /// </summary>
    public static void UseSqlLogin()
    {
        GC.KeepAlive(DefaultState);
        MekmSqlSettings.SqlSettings.UseSqlAuthentification = true;
        MekmSqlSettings.SqlSettings.SqlUserName = "sa";
        MekmSqlSettings.SqlSettings.SqlPassword = Password;
    }
}
