using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RENVATIX.Remote.Client
{
  public class MekmSqlBrowserClientEventArgs : EventArgs
  {
    public readonly string[] Instances;

    public MekmSqlBrowserClientEventArgs(string[] Instances)
    {
      this.Instances = Instances;
    }
  }

  /// <summary>
  /// Asks the SQL browser of the database services (MekmSqlBrowserServer) which SQL Server
  /// instances they serve. Each answer raises SqlInstance on the owner's thread.
  /// </summary>
  public class MekmSqlBrowserClient : IDisposable
  {
    private const string PORTS_REGISTRY_KEY = "SOFTWARE\\MEKM Server";
    private readonly Control owner;
    private readonly List<string> instances = new List<string>();
    private UdpClient udp;

    public event EventHandler<MekmSqlBrowserClientEventArgs> SqlInstance;
    public event ThreadExceptionEventHandler ThreadException;

    public MekmSqlBrowserClient(Control owner)
    {
      this.owner = owner;
      udp = new UdpClient(0, AddressFamily.InterNetwork);
      udp.EnableBroadcast = true;
      new Thread(Receive) { IsBackground = true }.Start(udp);
    }

    /// <summary>
    /// The address that asks every service on the network: the value BroadcastAddress under
    /// HKLM\SOFTWARE\MEKM Server, else the broadcast address.
    /// </summary>
    public static IPAddress BroadcastAddress
    {
      get
      {
        using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(PORTS_REGISTRY_KEY))
        {
          string address = regKey == null ? null : regKey.GetValue("BroadcastAddress") as string;
          return string.IsNullOrEmpty(address) ? IPAddress.Broadcast : IPAddress.Parse(address);
        }
      }
    }

    /// <summary>
    /// The instances answered so far.
    /// </summary>
    public List<string> Instances
    {
      get
      {
        lock (instances)
        {
          return new List<string>(instances);
        }
      }
    }

    public void StartGetInstances()
    {
      Send(BroadcastAddress, false);
    }

    /// <summary>
    /// Asks the service on one computer, given by host name or IP address.
    /// </summary>
    public void StartGetInstances(string HostOrIP)
    {
      IPAddress address;
      if (!IPAddress.TryParse(HostOrIP, out address))
      {
        address = Array.Find(Dns.GetHostAddresses(HostOrIP), a => a.AddressFamily == AddressFamily.InterNetwork);
      }
      Send(address, false);
    }

    /// <summary>
    /// Asks the service on this computer, which reloads its settings first.
    /// </summary>
    public void TestInstances()
    {
      Send(IPAddress.Loopback, true);
    }

    /// <summary>
    /// The request that MekmSqlBrowserServer reads: the port to answer to (big-endian), a byte
    /// that is not "*" (no database is asked for), then "+" to reload the settings.
    /// </summary>
    private void Send(IPAddress address, bool reload)
    {
      int port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
      byte[] request = reload ? new byte[] { (byte)(port >> 8), (byte)port, 0, (byte)'+' } : new byte[] { (byte)(port >> 8), (byte)port };
      udp.Send(request, request.Length, new IPEndPoint(address, MekmRemoteGlobal.GetMekmPortNumber(MekmRemoteGlobal.MekmPorts.MekmUdpSqlBrowserPort)));
    }

    private void Receive(object state)
    {
      UdpClient socket = (UdpClient)state;
      while (true)
      {
        try
        {
          IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
          byte[] data = socket.Receive(ref from);
          string answer = (string)new BinaryFormatter().Deserialize(new MemoryStream(data));
          string[] received = answer.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
          lock (instances)
          {
            foreach (string instance in received)
            {
              if (!instances.Contains(instance)) instances.Add(instance);
            }
          }
          Raise(SqlInstance, new MekmSqlBrowserClientEventArgs(received));
        }
        catch (Exception ex)
        {
          if (udp != socket) return;
          try
          {
            Raise(ThreadException, new ThreadExceptionEventArgs(ex));
          }
          catch (Exception)
          {
            // The owner is gone; nobody is left to tell.
          }
        }
      }
    }

    /// <summary>
    /// Raised without waiting for the owner, whose thread may be waiting for Instances.
    /// </summary>
    private void Raise(Delegate handler, EventArgs e)
    {
      if (handler == null) return;
      if (owner != null && owner.IsHandleCreated)
      {
        owner.BeginInvoke(handler, this, e);
      }
      else
      {
        handler.DynamicInvoke(this, e);
      }
    }

    public void Dispose()
    {
      UdpClient socket = udp;
      udp = null;
      if (socket != null) socket.Close();
    }
  }
}
