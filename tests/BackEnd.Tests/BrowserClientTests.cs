using System;
using System.Collections.Concurrent;
using Microsoft.Win32;
using RENVATIX.Remote.Client;
using RENVATIX.Remote.Server;
using Xunit;

public class BrowserClientTests
{
    const int Port = 19060;
    static readonly string Host = Environment.MachineName.ToUpperInvariant();

    [Fact]
    public void ClientGetsTheInstancesThatTheServiceServes()
    {
        // Entries are split at ';'. A local instance keeps its name, and any other gets the
        // machine name and "::" in front, upper-cased.
        ServiceConfig.Write(Host + "\\MEKMTEST;other\\inst", "", Port, "");
        ServiceConfig.PointClientAt(Port);
        BlockingCollection<string[]> answers = new BlockingCollection<string[]>();
        string[] answer;
        MekmSqlBrowserServer server = new MekmSqlBrowserServer(Port);
        using (MekmSqlBrowserClient client = new MekmSqlBrowserClient(null))
        {
            client.SqlInstance += (s, e) => answers.Add(e.Instances);

            client.StartGetInstances("127.0.0.1");
            Assert.True(answers.TryTake(out answer, 5000));
            Assert.Equal(new[] { Host + "\\MEKMTEST", Environment.MachineName + "::OTHER\\INST" }, answer);

            // The config is changed while the server runs. A plain StartGetInstances still answers
            // with the earlier list, and only TestInstances picks up the new instance.
            System.IO.File.WriteAllText(ServiceConfig.File, System.IO.File.ReadAllText(ServiceConfig.File).Replace("other\\inst", "third\\inst"));
            client.StartGetInstances();
            Assert.True(answers.TryTake(out answer, 5000));
            Assert.Contains(Environment.MachineName + "::OTHER\\INST", answer);
            client.TestInstances();
            Assert.True(answers.TryTake(out answer, 5000));
            Assert.Contains(Environment.MachineName + "::THIRD\\INST", answer);
            // Three entries means the earlier instances are kept next to the new one.
            Assert.Equal(3, client.Instances.Count);

            server.Close();
            client.StartGetInstances("127.0.0.1");
            // Once the server is closed, no answer may arrive within 1.5 s.
            Assert.False(answers.TryTake(out answer, 1500));
        }
        Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\MEKM Server", false);
    }

    [Fact]
    public void EnumeratorListsTheInstancesInTheRegistry()
    {
        object defaultInstance;
        using (RegistryKey instances = Registry.LocalMachine.CreateSubKey(SqlStandIn.InstancesKey))
        {
            // Keep the old default value so the finally block removes it only when this test
            // created it.
            defaultInstance = instances.GetValue("MSSQLSERVER");
            instances.SetValue("MSSQLSERVER", "MSSQL13.MSSQLSERVER");
            instances.SetValue("ENUMTEST", "MSSQL15.ENUMTEST");
        }
        try
        {
            string[] found = EnumInstances.GetDataSourcesInternal();
            // The default instance appears as the bare machine name, and a named one as
            // machine\name.
            Assert.Contains(Environment.MachineName, found);
            Assert.Contains(Environment.MachineName + "\\ENUMTEST", found);
        }
        finally
        {
            using (RegistryKey instances = Registry.LocalMachine.CreateSubKey(SqlStandIn.InstancesKey))
            {
                instances.DeleteValue("ENUMTEST");
                if (defaultInstance == null) instances.DeleteValue("MSSQLSERVER");
            }
        }
    }
}
