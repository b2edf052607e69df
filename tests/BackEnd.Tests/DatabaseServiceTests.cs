using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Microsoft.Win32;
using RENVATIX.Remote.Server;
using Xunit;

public class DatabaseServiceTests
{
    /// <summary>
    /// The first two request bytes are the reply port, high byte first, and optional flags follow.
    /// Port 50000 (0xC350) gives 0xC3, 0x50. The answer is a string serialized by BinaryFormatter.
    /// </summary>
    static string Ask(int port, params byte[] flags)
    {
        using (UdpClient client = new UdpClient(0, AddressFamily.InterNetwork))
        {
            int own = ((IPEndPoint)client.Client.LocalEndPoint).Port;
            byte[] request = new byte[] { (byte)(own >> 8), (byte)own }.Concat(flags).ToArray();
            client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, port));
            client.Client.ReceiveTimeout = 5000;
            IPEndPoint from = null;
            return (string)new BinaryFormatter().Deserialize(new MemoryStream(client.Receive(ref from)));
        }
    }

    static byte[] Read(TcpClient client, int count)
    {
        client.ReceiveTimeout = 3000;
        byte[] data = new byte[count];
        int read = 0;
        while (read < count) read += client.GetStream().Read(data, read, count - read);
        return data;
    }

    /// <summary>
    /// True when nothing arrives within 1.2 s or the peer closes. Used to show that a sender gets
    /// no echo.
    /// </summary>
    static bool Silent(TcpClient client)
    {
        client.GetStream().ReadTimeout = 1200;
        try
        {
            return client.GetStream().Read(new byte[1], 0, 1) <= 0;
        }
        catch (IOException)
        {
            return true;
        }
    }

    static void Send(TcpClient client, params byte[] data)
    {
        client.GetStream().Write(data, 0, data.Length);
    }

    [Fact]
    public void ServiceStartsItsServersFromConfigXmlAndLogsErrors()
    {
        string errors = Path.Combine(Path.GetTempPath(), "mekm-errors-" + Guid.NewGuid().ToString("N"));
        ServiceConfig.Write("SRV9\\SQL", "", 19160, errors);
        // Holding port 19161 keeps the helper from starting, so the single error file must name it
        // while the main server still answers.
        TcpListener blocker = new TcpListener(IPAddress.Any, 19161);
        blocker.Start();
        MobileObdarioDatabase service = new MobileObdarioDatabase();
        try
        {
            service.DebugStart(new string[0]);

            Assert.Equal(Environment.MachineName + "::SRV9\\SQL", Ask(19160));
            using (TcpClient client = new TcpClient("127.0.0.1", 19160))
            {
                Send(client, 0xFD);
                Assert.Equal(new byte[] { 0xFD, 0x06, 0x00 }, Read(client, 3));
            }
            Assert.Contains("MekmSqlServerHelper", File.ReadAllText(Directory.GetFiles(errors).Single()));
        }
        finally
        {
            service.DebugStop();
            FormDriver.DetachGlobalHandlers(service);
            blocker.Stop();
        }
        // After DebugStop the port must be closed, so connecting throws.
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 19160));
        Directory.Delete(errors, true);
    }

    [Fact]
    public void ServiceWithoutItsBrowserRetriesTheHelperOnResetAndStops()
    {
        string errors = Path.Combine(Path.GetTempPath(), "mekm-errors-" + Guid.NewGuid().ToString("N"));
        ServiceConfig.Write("SRV9\\SQL", "", 19170, errors);
        // 70000 is above the largest port, 65535, so the browser fails with
        // ArgumentOutOfRangeException.
        MekmDatabaseSettings.Settings.UdpSqlBrowserPort = 70000;
        MekmDatabaseSettings.SaveSettings();
        MobileObdarioDatabase service = new MobileObdarioDatabase();
        service.DebugStart(new string[0]);
        try
        {
            // The browser could not start, and the helper after it was not made.
            Assert.Contains("ArgumentOutOfRangeException", File.ReadAllText(Directory.GetFiles(errors).Single()));
            // The flag makes the service try the helper again. Pump waits for a second error file,
            // which must not come from the browser that was never made.
            MobileObdarioDatabase.ResetSqlServerHelper = true;
            FormDriver.Pump(() => Directory.GetFiles(errors).Length == 2);
            string reset = File.ReadAllText(Directory.GetFiles(errors).OrderBy(f => f).Last());
            Assert.DoesNotContain("NullReferenceException", reset);
            Assert.Contains("MekmSqlServerHelper", reset);
        }
        finally
        {
            service.DebugStop();
            FormDriver.DetachGlobalHandlers(service);
        }
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 19170));
        Directory.Delete(errors, true);
    }

    [Fact]
    public void NotifyServerRelaysTableChanges()
    {
        MekmTcpNotifyServer server = new MekmTcpNotifyServer(19062);
        // One release per ClientAdded. Waiting three times makes sure every client is registered
        // before anything is sent.
        System.Threading.Semaphore added = new System.Threading.Semaphore(0, 3);
        server.ClientAdded += (s, e) => added.Release();
        try
        {
            using (TcpClient a = new TcpClient("127.0.0.1", 19062))
            using (TcpClient b = new TcpClient("127.0.0.1", 19062))
            using (TcpClient c = new TcpClient("127.0.0.1", 19062))
            {
                for (int i = 0; i < 3; i++) Assert.True(added.WaitOne(3000));
                // 0xFF starts a nine-byte message of one control byte and eight flag bytes. It is
                // relayed unchanged to every other client, never back to the sender.
                byte[] flags = { 0xFF, 0, 0, 0, 0, 0, 0, 1, 0x20 };
                Send(a, flags);
                Assert.Equal(flags, Read(b, 9));
                Assert.Equal(flags, Read(c, 9));
                Assert.True(Silent(a));
                // A value byte that equals a control byte is part of the flags.
                byte[] controls = { 0xFF, 0, 0, 0, 0, 0, 0xFF, 0xFD, 0xFC };
                Send(a, controls);
                Assert.Equal(controls, Read(b, 9));
                Assert.Equal(controls, Read(c, 9));
                Assert.True(Silent(a));

                byte[] database = Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes("mekmKunden")));
                byte[] other = Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes("mekmLager")));
                // 0xFC, a base64 database name and a zero byte subscribe a client. Here a and b
                // share one database, and c has another.
                Send(a, new byte[] { 0xFC }.Concat(database).Concat(new byte[] { 0 }).ToArray());
                Send(b, new byte[] { 0xFC }.Concat(database).Concat(new byte[] { 0 }).ToArray());
                Send(c, new byte[] { 0xFC }.Concat(other).Concat(new byte[] { 0 }).ToArray());
                // Gives the server time to handle the subscriptions before the next message.
                System.Threading.Thread.Sleep(300);
                // The 0xFB list ends with 0. The duplicate 7 is dropped, and only clients on the
                // sender's database, other than the sender, receive it.
                Send(a, 0xFB, 7, 7, 9, 0);
                Assert.Equal(new byte[] { 0xFB, 7, 9, 0 }, Read(b, 4));
                Assert.True(Silent(c));
                Assert.True(Silent(a));
            }
        }
        finally
        {
            server.Close();
        }
    }

    [Fact]
    public void BrowserAnswersLocalInstancesAndTheAutoOpenDatabase()
    {
        string host = Environment.MachineName.ToUpperInvariant();
        ServiceConfig.Write("auto;" + host + "\\MEKMTEST", host + "\\MEKMTEST|mekmKunden", 19064, "");
        MekmSqlBrowserServer server = new MekmSqlBrowserServer(19064);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SqlStandIn.InstancesKey))
        {
            key.SetValue("SVCTEST", "MSSQL15.SVCTEST");
        }
        try
        {
            string[] local = RENVATIX.Remote.Client.EnumInstances.GetDataSourcesInternal().Select(s => s.ToUpperInvariant()).ToArray();
            // The "auto" entry is not passed on. The answer is the registry instances plus the
            // configured one, joined by ';'.
            Assert.Equal(string.Join(";", local.Concat(new[] { host + "\\MEKMTEST" })), Ask(19064));
            // The '*' flag appends the auto-open database as "instance|DATABASE", upper-cased.
            Assert.EndsWith(";" + host + "\\MEKMTEST|MEKMKUNDEN", Ask(19064, (byte)'*'));
        }
        finally
        {
            server.Close();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SqlStandIn.InstancesKey))
            {
                key.DeleteValue("SVCTEST");
            }
        }
    }

    [Fact]
    public void HelperObjectsCanBeRegisteredAgainAfterUnregistering()
    {
        TcpChannel channel = new TcpChannel(new Hashtable { { "port", 19066 } }, null, new BinaryServerFormatterSinkProvider());
        ChannelServices.RegisterChannel(channel, false);
        try
        {
            string uri = "tcp://127.0.0.1:19066/MekmSqlServerHelper2";
            // SingleCall makes a new object per call. ToString runs on the server and returns the
            // type name.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject2), "MekmSqlServerHelper2", WellKnownObjectMode.SingleCall);
            object remote = Activator.GetObject(typeof(MekmSqlServerHelperRemoteObject2), uri);
            Assert.Equal(typeof(MekmSqlServerHelperRemoteObject2).FullName, remote.ToString());

            RemotingConfigurationHelper.UnregisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject2), "MekmSqlServerHelper2");
            // Once unregistered, calls through the URI fail, yet the same URI must be accepted
            // again below.
            Assert.Throws<RemotingException>(() => Activator.GetObject(typeof(MekmSqlServerHelperRemoteObject2), uri).ToString());

            RemotingConfiguration.RegisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject2), "MekmSqlServerHelper2", WellKnownObjectMode.SingleCall);
            Assert.Equal(typeof(MekmSqlServerHelperRemoteObject2).FullName, Activator.GetObject(typeof(MekmSqlServerHelperRemoteObject2), uri).ToString());
            RemotingConfigurationHelper.UnregisterWellKnownServiceType(typeof(MekmSqlServerHelperRemoteObject2), "MekmSqlServerHelper2");
        }
        finally
        {
            ChannelServices.UnregisterChannel(channel);
            // Stop listening as well so the port is free for other tests.
            channel.StopListening(null);
        }
    }
}
