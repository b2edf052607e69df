// Part of the SQL Server stand-in (see Program.cs): the TDS protocol over TCP as far as the
// client library of this machine needs it (PRELOGIN without encryption, LOGIN7, SQL batches,
// RPC), and the UDP instance lookup on port 1434 that a client makes for HOST\INSTANCE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Encoding Ucs2 = Encoding.Unicode;

        public readonly SqlEngine Engine;
        private readonly List<TcpListener> listeners = new List<TcpListener>();

        /// <summary>
        /// Listens at the state's port on this machine's addresses; a named instance is also
        /// answered by the instance lookup.
        /// </summary>
        public TdsServer(ServerState state)
        {
            Engine = new SqlEngine(state);
            foreach (IPAddress address in LocalAddresses())
            {
                TcpListener listener = new TcpListener(address, state.Port);
                listener.Start();
                listeners.Add(listener);
                new Thread(Accept) { IsBackground = true }.Start(listener);
            }
            if (state.InstanceName != "MSSQLSERVER") SqlBrowser.Register(state.InstanceName, state.Port, state.Version);
        }

        public void Dispose()
        {
            SqlBrowser.Unregister(Engine.State.InstanceName);
            foreach (TcpListener listener in listeners) listener.Stop();
        }

        /// <summary>
        /// 127.0.0.1, and the addresses that this machine's own name gives: Mono resolves its own
        /// host name to the machine's interface addresses, not to 127.0.0.1, so a client that
        /// names HOST\INSTANCE reaches the server there.
        /// </summary>
        internal static List<IPAddress> LocalAddresses()
        {
            List<IPAddress> addresses = new List<IPAddress> { IPAddress.Loopback };
            foreach (IPAddress address in Dns.GetHostAddresses(Environment.MachineName.ToLowerInvariant()))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork && !addresses.Contains(address)) addresses.Add(address);
            }
            return addresses;
        }

        private void Accept(object state)
        {
            TcpListener listener = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            Session session = new Session();
            string loginDatabase = "master";
            int packetSize = 4096;
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte type, status;
                        byte[] message = ReadMessage(stream, out type, out status);
                        if (message == null) return;
                        // A reset only returns the session to its login database. SQL Server also
                        // drops temporary tables and restores SET options and other session state.
                        if ((status & 0x18) != 0) session.Database = loginDatabase;
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply, Ucs2);
                        switch (type)
                        {
                            case 0x12:
                                PreLogin(w);
                                break;
                            case 0x10:
                                if (!Login(w, session, message, ref packetSize))
                                {
                                    Send(stream, reply.ToArray(), packetSize);
                                    return;
                                }
                                loginDatabase = session.Database;
                                break;
                            case 0x01:
                                Run(w, session, false, () => Ucs2.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)), null);
                                break;
                            case 0x03:
                                Rpc(w, session, message);
                                break;
                            case 0x06:
                                // An attention gets only the DONE with the attention bit and
                                // cancels nothing, because each message is fully answered before
                                // the next is read. SQL Server stops the running batch.
                                Done(w, 0xFD, 0x0020, 0);
                                break;
                            default:
                                Error(w, new SqlServerError(40000, 16, "The stand-in does not take TDS messages of type " + type + "."));
                                Done(w, 0xFD, 0x0002, 0);
                                break;
                        }
                        Send(stream, reply.ToArray(), packetSize);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            do
            {
                if (!ReadFull(stream, header, 8)) return null;
                type = header[0];
                status = (byte)(status | header[1]);
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(stream, body, body.Length)) return null;
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadFull(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private static void Send(Stream stream, byte[] data, int packetSize)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        /// <summary>
        /// Answers with this server's version, no encryption (ENCRYPT_NOT_SUP), a matching
        /// instance and no MARS.
        /// </summary>
        private void PreLogin(BinaryWriter w)
        {
            byte[] version = new byte[6];
            VersionBytes().CopyTo(version, 0);
            // The encryption option is always ENCRYPT_NOT_SUP, whatever the client asked for, so
            // LOGIN7 arrives unencrypted and a client that requires encryption cannot connect. SQL
            // Server supports TLS and encrypts at least the login.
            byte[][] options = { version, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write((byte)i);
                w.Write((byte)(offset >> 8));
                w.Write((byte)offset);
                w.Write((byte)(options[i].Length >> 8));
                w.Write((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] option in options) w.Write(option);
        }

        private bool Login(BinaryWriter w, Session session, byte[] m, ref int packetSize)
        {
            Func<int, string> field = at => Ucs2.GetString(m, BitConverter.ToUInt16(m, at), 2 * BitConverter.ToUInt16(m, at + 2));
            byte[] password = new byte[2 * BitConverter.ToUInt16(m, 46)];
            Array.Copy(m, BitConverter.ToUInt16(m, 44), password, 0, password.Length);
            for (int i = 0; i < password.Length; i++)
            {
                int b = password[i] ^ 0xA5;
                password[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
            }
            bool integrated = (m[25] & 0x80) != 0;
            try
            {
                Engine.Login(session, field(40), Ucs2.GetString(password), integrated, field(68));
            }
            catch (SqlServerError ex)
            {
                Error(w, ex);
                Done(w, 0xFD, 0x0002, 0);
                return false;
            }
            packetSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(m, 8)));
            EnvChange(w, 1, Chars(session.Database), Chars("master"));
            EnvChange(w, 7, Bytes(Collation), Bytes(new byte[0]));
            EnvChange(w, 4, Chars(packetSize.ToString()), Chars("4096"));
            byte[] name = Chars("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + name.Length + 4));
            w.Write((byte)1);
            // LOGINACK always names TDS 7.4, whatever version the client requested. SQL Server
            // answers with the version both sides support.
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write(name);
            w.Write(VersionBytes());
            Done(w, 0xFD, 0, 0);
            return true;
        }

        /// <summary>
        /// The version as PRELOGIN and LOGINACK carry it: major, minor, build (big-endian).
        /// </summary>
        private byte[] VersionBytes()
        {
            string[] v = Engine.State.Version.Split('.');
            return new byte[] { byte.Parse(v[0]), byte.Parse(v[1]), (byte)(int.Parse(v[2]) >> 8), (byte)int.Parse(v[2]) };
        }

        private static int HeadersLength(byte[] m)
        {
            return m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
        }

        /// <summary>
        /// A remote procedure call: sp_executesql (id 10) runs its statement with its named
        /// parameters; any other procedure runs by name.
        /// </summary>
        private void Rpc(BinaryWriter w, Session session, byte[] m)
        {
            int at = HeadersLength(m);
            ushort nameLength = BitConverter.ToUInt16(m, at);
            at += 2;
            string procedure;
            if (nameLength == 0xFFFF)
            {
                procedure = BitConverter.ToUInt16(m, at) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(m, at);
                at += 2;
            }
            else
            {
                procedure = Ucs2.GetString(m, at, 2 * nameLength);
                at += 2 * nameLength;
            }
            at += 2;
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (at < m.Length && m[at] != 0xFF && m[at] != 0x80)
            {
                string name = Ucs2.GetString(m, at + 1, 2 * m[at]);
                at += 1 + 2 * m[at] + 1;
                parameters.Add(new KeyValuePair<string, object>(name.TrimStart('@'), ReadValue(m, ref at)));
            }
            Dictionary<string, object> named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            bool executeSql = procedure.ToLowerInvariant().EndsWith("sp_executesql");
            for (int i = executeSql ? 2 : 0; i < parameters.Count; i++) named[parameters[i].Key] = parameters[i].Value;
            Run(w, session, true, () => executeSql ? (string)parameters[0].Value : procedure, named);
        }

        private static object ReadValue(byte[] m, ref int at)
        {
            byte type = m[at++];
            switch (type)
            {
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                case 0xA5:
                case 0xAD:
                    ushort max = BitConverter.ToUInt16(m, at);
                    at += 2 + (type == 0xA5 || type == 0xAD ? 0 : 5);
                    byte[] data = max == 0xFFFF ? ReadPlp(m, ref at) : ReadShort(m, ref at);
                    if (data == null || type == 0xA5 || type == 0xAD) return data;
                    return type == 0xE7 || type == 0xEF ? Ucs2.GetString(data) : Encoding.Default.GetString(data);
                case 0x26:
                    at++;
                    int length = m[at++];
                    at += length;
                    if (length == 0) return null;
                    if (length == 8) return BitConverter.ToInt64(m, at - 8);
                    if (length == 4) return BitConverter.ToInt32(m, at - 4);
                    if (length == 2) return (int)BitConverter.ToInt16(m, at - 2);
                    return (int)m[at - 1];
                case 0x68:
                    at++;
                    return m[at++] == 0 ? null : (object)(m[at++] != 0);
                default:
                    throw new SqlServerError(8016, 16, "The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        private static byte[] ReadShort(byte[] m, ref int at)
        {
            ushort length = BitConverter.ToUInt16(m, at);
            at += 2;
            if (length == 0xFFFF) return null;
            byte[] data = new byte[length];
            Array.Copy(m, at, data, 0, length);
            at += length;
            return data;
        }

        private static byte[] ReadPlp(byte[] m, ref int at)
        {
            ulong total = BitConverter.ToUInt64(m, at);
            at += 8;
            if (total == ulong.MaxValue) return null;
            MemoryStream data = new MemoryStream();
            uint chunk;
            while ((chunk = BitConverter.ToUInt32(m, at)) != 0)
            {
                data.Write(m, at + 4, (int)chunk);
                at += 4 + (int)chunk;
            }
            at += 4;
            return data.ToArray();
        }

        /// <summary>
        /// Runs the statement and writes its result sets, or the error that ends it.
        /// </summary>
        private void Run(BinaryWriter w, Session session, bool procedure, Func<string> statement, Dictionary<string, object> parameters)
        {
            try
            {
                List<ResultSet> sets = Engine.Execute(session, statement(), parameters);
                for (int i = 0; i < sets.Count; i++)
                {
                    Write(w, sets[i]);
                    bool more = procedure || i < sets.Count - 1;
                    Done(w, (byte)(procedure ? 0xFF : 0xFD), (ushort)(0x0010 | (more ? 0x0001 : 0)), sets[i].Rows.Count);
                }
                if (procedure)
                {
                    w.Write((byte)0x79);
                    // The return status is always 0 and no output parameters are sent back. SQL
                    // Server returns the procedure's own return value and outputs.
                    w.Write(0);
                    Done(w, 0xFE, 0, 0);
                }
                else if (sets.Count == 0)
                {
                    Done(w, 0xFD, 0, 0);
                }
            }
            catch (SqlServerError ex)
            {
                Error(w, ex);
                Done(w, (byte)(procedure ? 0xFE : 0xFD), 0x0002, 0);
            }
        }

        private static void Write(BinaryWriter w, ResultSet set)
        {
            w.Write((byte)0x81);
            w.Write((ushort)set.Columns.Count);
            foreach (Column column in set.Columns)
            {
                w.Write(0);
                // Every column is reported as nullable. SQL Server clears this flag for NOT NULL
                // columns.
                w.Write((ushort)0x0001);
                switch (column.Type)
                {
                    case ColType.Int: w.Write(new byte[] { 0x26, 4 }); break;
                    case ColType.TinyInt: w.Write(new byte[] { 0x26, 1 }); break;
                    case ColType.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                    case ColType.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                    case ColType.VarBinary: w.Write((byte)0xA5); w.Write((ushort)8000); break;
                    default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
                }
                w.Write(Chars(column.Name));
            }
            foreach (object[] row in set.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    object value = row[i];
                    switch (set.Columns[i].Type)
                    {
                        case ColType.Int:
                        case ColType.TinyInt:
                        case ColType.BigInt:
                            byte size = set.Columns[i].Type == ColType.TinyInt ? (byte)1 : set.Columns[i].Type == ColType.Int ? (byte)4 : (byte)8;
                            w.Write(value == null ? (byte)0 : size);
                            if (value != null) w.Write(BitConverter.GetBytes(Convert.ToInt64(value)), 0, size);
                            break;
                        case ColType.DateTime:
                            w.Write(value == null ? (byte)0 : (byte)8);
                            if (value != null)
                            {
                                DateTime date = (DateTime)value;
                                w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                                w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                            }
                            break;
                        default:
                            byte[] data = value == null ? null : value as byte[] ?? Ucs2.GetBytes(value.ToString());
                            w.Write(data == null ? (ushort)0xFFFF : (ushort)data.Length);
                            if (data != null) w.Write(data);
                            break;
                    }
                }
            }
        }

        private void Error(BinaryWriter w, SqlServerError ex)
        {
            byte[] message = Ucs2.GetBytes(ex.Message);
            byte[] server = Chars(Engine.State.ServerName);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + server.Length + 1 + 4));
            w.Write(ex.Number);
            w.Write((byte)1);
            w.Write(ex.Class);
            w.Write((ushort)ex.Message.Length);
            w.Write(message);
            w.Write(server);
            w.Write((byte)0);
            // The state is always 1, the procedure name is always empty and the line number is
            // always 1. SQL Server reports the real state, procedure and line of the error.
            w.Write(1);
        }

        private static void Done(BinaryWriter w, byte token, ushort status, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(rows);
        }

        private static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        /// <summary>
        /// A B_VARCHAR: the length in characters, then the text in UCS-2.
        /// </summary>
        private static byte[] Chars(string text)
        {
            byte[] result = new byte[1 + 2 * text.Length];
            result[0] = (byte)text.Length;
            Ucs2.GetBytes(text, 0, text.Length, result, 1);
            return result;
        }

        private static byte[] Bytes(byte[] data)
        {
            byte[] result = new byte[1 + data.Length];
            result[0] = (byte)data.Length;
            data.CopyTo(result, 1);
            return result;
        }
    }

    /// <summary>
    /// The instance lookup on UDP 1434: a client asks for an instance by name (0x04) or for all
    /// (0x02, 0x03) and gets "ServerName;HOST;InstanceName;NAME;...;tcp;PORT;;" back.
    /// </summary>
    public static class SqlBrowser
    {
        private static readonly Dictionary<string, string> instances = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<UdpClient> sockets = new List<UdpClient>();

        public static void Register(string instance, int port, string version)
        {
            lock (instances)
            {
                instances[instance] = "ServerName;" + Environment.MachineName + ";InstanceName;" + instance + ";IsClustered;No;Version;" + version + ";tcp;" + port + ";;";
                if (sockets.Count > 0) return;
                foreach (IPAddress address in TdsServer.LocalAddresses())
                {
                    UdpClient udp = new UdpClient(new IPEndPoint(address, 1434));
                    sockets.Add(udp);
                    new Thread(Serve) { IsBackground = true }.Start(udp);
                }
            }
        }

        public static void Unregister(string instance)
        {
            lock (instances)
            {
                instances.Remove(instance);
                if (instances.Count > 0) return;
                foreach (UdpClient udp in sockets) udp.Close();
                sockets.Clear();
            }
        }

        private static void Serve(object state)
        {
            UdpClient socket = (UdpClient)state;
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try
                {
                    request = socket.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }
                StringBuilder answer = new StringBuilder();
                lock (instances)
                {
                    if (request.Length > 1 && request[0] == 0x04)
                    {
                        string name;
                        instances.TryGetValue(Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0'), out name);
                        answer.Append(name);
                    }
                    else if (request.Length >= 1 && (request[0] == 0x02 || request[0] == 0x03))
                    {
                        foreach (string instance in instances.Values) answer.Append(instance);
                    }
                }
                if (answer.Length == 0) continue;
                byte[] data = Encoding.ASCII.GetBytes(answer.ToString());
                byte[] response = new byte[data.Length + 3];
                response[0] = 0x05;
                response[1] = (byte)data.Length;
                response[2] = (byte)(data.Length >> 8);
                data.CopyTo(response, 3);
                socket.Send(response, response.Length, from);
            }
        }
    }
}
