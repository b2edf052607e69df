using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;

using System.Runtime.Serialization.Formatters.Binary;

namespace RENVATIX.Remote.Server
{
    /// <summary>
    /// Answers UDP requests with the SQL Server instance list, sent to the sender's address on the
    /// port named in the request.
    /// </summary>
    public class MekmSqlBrowserServer
    {
        private UdpClient udpBroadcast;
        private AsyncCallback UdpBroadcastCallback;

        public event EventHandler<MekmServerExceptionEventArgs> ServerException;

        public MekmSqlBrowserServer(int Port)
        {
            UdpBroadcastCallback = new AsyncCallback(UdpCallback);

            // Listens on IPv4 only.
            udpBroadcast = new UdpClient(Port, AddressFamily.InterNetwork);

            udpBroadcast.BeginReceive(UdpBroadcastCallback, udpBroadcast);
   
        }
        public void Close()
        {
            if (udpBroadcast != null)
            {
                // The field is cleared first, so the callback that the close completes starts no
                // new receive on the closed client.
                UdpClient client = udpBroadcast;
                udpBroadcast = null;
                try
                {
                    client.Close();
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Request:
        ///   2 bytes       Port number to respond to (big-endian)
        ///   1 byte        optional "*": return the configured database together with its instance
        ///   1 byte        optional "+": reload the settings first
        /// Response:
        ///   BinaryFormatter-serialized string with the SQL Server instances, separated by ";"
        /// </summary>
        private void UdpCallback(IAsyncResult ar)
        {
            if (udpBroadcast != null)
            {
                try
                {
                    UdpClient u = (UdpClient)ar.AsyncState;
                    IPEndPoint e = new IPEndPoint(IPAddress.Broadcast, 0);
                    // EndReceive fills e with the sender; the answer goes to that address.
                    byte[] data = u.EndReceive(ar, ref e);

                    if (data.Length >= 2)
                    {
                        // Example: bytes 0x1F 0x90 give port 8080.
                        int ReturnPort = (data[0] << 8) + data[1];
                        bool DatabaseRequest = (data.Length >= 3 && data[2] == (byte)'*');
                        if (data.Length >= 4 && data[3] == (byte)'+')
                        {
                            MekmDatabaseSettings.ResetSettings();
                        }

                        StringBuilder buffer = new StringBuilder();
                        // Entries are trimmed and uppercased. "AUTO", "*" or an empty entry
                        // expands to the instances found by enumeration. Other entries are sent
                        // with the machine name.
                        foreach (string SqlInstancesEntry in MekmDatabaseSettings.Settings.SqlInstance.Split(';'))
                        {
                            string SqlInstance = SqlInstancesEntry.Trim().ToUpper();
                            if (SqlInstance == "AUTO" || SqlInstance == "*" || SqlInstance == "")
                            {
                                foreach (string s in RENVATIX.Remote.Client.EnumInstances.GetDataSourcesInternal())
                                {
                                    if (buffer.Length > 0)
                                    {
                                        buffer.Append(";");
                                    }
                                    buffer.Append(s.ToUpperInvariant());
                                }
                            }
                            else if (SqlInstance != "")
                            {
                                if (buffer.Length > 0)
                                {
                                    buffer.Append(";");
                                }
                                // Example on machine PC1: "SRV\SQL" becomes "PC1::SRV\SQL", while
                                // "PC1\SQL" and "PC1" stay as they are.
                                if (!SqlInstance.StartsWith(Environment.MachineName.ToUpper() + "\\") && SqlInstance != Environment.MachineName.ToUpper())
                                {
                                    buffer.Append(Environment.MachineName);
                                    buffer.Append("::");
                                }

                                // With '*', an SqlDatabase setting starting with this instance and
                                // "|" is sent whole and uppercased in place of the instance.
                                if (DatabaseRequest && MekmDatabaseSettings.Settings.SqlDatabase.ToUpper().StartsWith(SqlInstance + "|"))
                                {
                                    buffer.Append(MekmDatabaseSettings.Settings.SqlDatabase.ToUpper());
                                }
                                else
                                {
                                    buffer.Append(SqlInstance);
                                }
                            }
                        }

                        // The MemoryStream over a fixed array cannot grow. Output beyond four
                        // bytes per character plus 100 throws and is reported.
                        byte[] FromBuffer = new byte[buffer.Length * 4 + 100];
                        MemoryStream FromStream = new MemoryStream(FromBuffer, 0, FromBuffer.Length, true);
                        BinaryFormatter FromDataFormatter = new BinaryFormatter();
                        FromDataFormatter.Serialize(FromStream, buffer.ToString());

                        IPEndPoint SendTo = new IPEndPoint(e.Address, ReturnPort);
                        using (UdpClient sendPort = new UdpClient()) // nicht vorhandenen Port waehlen
                        {
                            // Only the bytes written so far are sent.
                            sendPort.Send(FromBuffer, (int)FromStream.Position, SendTo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnServerException("MekmSqlBrowserServer.UdpCallback", ex);
                }
                finally
                {
                    // The receive restarts after every request, failed or not, unless Close has
                    // cleared the field.
                    if (udpBroadcast != null)
                    {
                        udpBroadcast.BeginReceive(UdpBroadcastCallback, udpBroadcast);
                    }
                }
            }
        }

        private void OnServerException(string ServerPartFunction, Exception ex)
        {
            if (ServerException != null)
            {
                ServerException(this, new MekmServerExceptionEventArgs(ServerPartFunction, ex));
            }
        }
    }
}
