using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Threading;

namespace RENVATIX.Remote.Server
{
    /// <summary>
    /// One notify connection. A 0xFF flag word goes to every other connection in Clients. A
    /// connection that sent a database ID with 0xFC moves to ClientsPerDatabase, and 0xFB byte
    /// lists go only to connections with the same ID.
    /// </summary>
    public class MekmTcpTableChangeObject
    {
        /// <summary>
        /// A connection is in at most one list: registering a database moves it from Clients to
        /// ClientsPerDatabase. LockClients guards both lists.
        /// </summary>
        private static List<MekmTcpTableChangeObject> Clients = new List<MekmTcpTableChangeObject>();
        private static List<MekmTcpTableChangeObject> ClientsPerDatabase = new List<MekmTcpTableChangeObject>();
        private static object LockClients = new Object();
        public static void CloseAllClients()
        {
            lock (LockClients)
            {
                // The loops run backwards because Close removes the connection from the list being
                // walked. The lock is reentrant, so Close can take LockClients again on this
                // thread.
                for (int i = Clients.Count - 1; i >= 0; i--)
                {
                    Clients[i].Close();
                }
                for (int i = ClientsPerDatabase.Count - 1; i >= 0; i--)
                {
                    ClientsPerDatabase[i].Close();
                }
            }
        }
        /// <summary>
        /// The server timer calls this every 500 ms. Each connection sends at most one pending
        /// message per call, and a failed send closes and removes the connection, hence the
        /// backward loops.
        /// </summary>
        public static void RefreshAllClients()
        {
            lock (LockClients)
            {
                for (int i = Clients.Count - 1; i >= 0; i--)
                {
                    Clients[i].SendMessage();
                }
                for (int i = ClientsPerDatabase.Count - 1; i >= 0; i--)
                {
                    ClientsPerDatabase[i].SendMessage();
                }
            }
        }

        private object syncTableChangedFlags = new object();
        private HashSet<byte> tableChangedFlagsList = new HashSet<byte>();
        private object SyncStream = new Object();
        private string DatabaseID = "";
        private bool sending = false;
        private ulong tableChangedFlags = 0;
        private ulong receivingTableChangedFlags;
        private bool changeFlagReceiving = false;
        private bool Disposing;

        public event System.EventHandler ConnectionClosed;

        /// <summary>
        /// DatabaseID keeps the text a client sent after 0xFC, taken here as Base64 of UTF-8 and
        /// lowercased. Text that is not Base64 makes this getter throw.
        /// </summary>
        public string DatabaseName { get { return Encoding.UTF8.GetString(Convert.FromBase64String(DatabaseID)).ToLowerInvariant(); } } 

        private TcpClient tcpClient;
        private AsyncCallback ReceiveCallback;
        private AsyncCallback SendCallback;
        private byte[] sendbuffer;
        private byte[] data;
        private int bytenum;
        public MekmTcpTableChangeObject(TcpClient tcpClient)
        {
            this.tcpClient = tcpClient;

            data = new byte[tcpClient.ReceiveBufferSize];
            // A 0xFB message needs at most 258 bytes: the marker, up to 256 distinct values and
            // the ending 0.
            sendbuffer = new byte[tcpClient.SendBufferSize];

            ReceiveCallback = new AsyncCallback(ReceiveMessage);
            SendCallback = new AsyncCallback(SendComplete);

            tcpClient.GetStream().BeginRead(data, 0, data.Length, ReceiveCallback, null);

            lock (LockClients)
            {
                Clients.Add(this);
            }
        }

        /// <summary>
        /// Runs only once; later calls return at once. Removes the connection from both lists,
        /// raises ConnectionClosed, then closes stream and client, ignoring failures.
        /// </summary>
        public void Close()
        {
            if (Disposing)
            {
                return;
            }
            Disposing = true;

            lock (LockClients)
            {
                try { Clients.Remove(this); } catch { }
                try { ClientsPerDatabase.Remove(this); } catch { }
            }

            OnConnectionClosed();

            try { tcpClient.GetStream().Close(); } catch { }
            try { tcpClient.Close(); } catch { }

        }

        public ulong TableChangeFlags
        {
            get
            {
                return tableChangedFlags;
            }
        }
        /// <summary>
        /// Sends one pending message. A byte list goes before the flag word, which then waits for a
        /// later call. Formats: 0xFB, the bytes, 0; or 0xFF and the 64-bit word, most significant
        /// byte first.
        /// </summary>
        public void SendMessage()
        {
            try
            {
                // sending stays true until SendComplete ends the write of sendbuffer, so the
                // buffer is not overwritten while a write is pending.
                if (sending)
                {
                    return;
                }
                sending = true;

                int cnt;
                lock (syncTableChangedFlags)
                {
                    if (tableChangedFlagsList.Count > 0)
                    {
                        sendbuffer[0] = 0xFB;
                        tableChangedFlagsList.CopyTo(sendbuffer, 1);
                        // The 0 ends the list for the receiver.
                        sendbuffer[1 + tableChangedFlagsList.Count] = 0;
                        cnt = 2 + tableChangedFlagsList.Count;
                        tableChangedFlagsList.Clear();
                    }
                    else if (tableChangedFlags > 0)
                    {
                        sendbuffer[0] = 0xFF;
                        ulong tmp = tableChangedFlags;
                        // sendbuffer[8] gets the lowest byte. Example: flags 0x0102 go out as FF
                        // 00 00 00 00 00 01 02.
                        for (int i = 8; i > 0; i--)
                        {
                            sendbuffer[i] = (byte)(tmp & 0xFF);
                            tmp >>= 8;
                        }
                        cnt = 9;
                        tableChangedFlags = 0;
                    }
                    else
                    {
                        // No write starts here, so no SendComplete would reset the flag.
                        sending = false;
                        return;
                    }
                }

                lock (SyncStream)
                {
                    // sendbuffer as state lets SendComplete tell this write from the ping answer.
                    tcpClient.GetStream().BeginWrite(sendbuffer, 0, cnt, SendCallback, sendbuffer);
                }
            }
            catch
            {
                Close();
            }
        }
        /// <summary>
        /// Ends a write from SendMessage or the ping answer; a failed write closes the connection.
        /// </summary>
        private void SendComplete(IAsyncResult ar)
        {
            try
            {
                lock (SyncStream)
                {
                    tcpClient.GetStream().EndWrite(ar);
                }
            }
            catch (Exception)
            {
                Close();
            }
            finally
            {
                // Only a flag message clears the flag; the ping answer has a buffer of its own.
                if (ar.AsyncState == sendbuffer)
                {
                    sending = false;
                }
            }

        }

        /// <summary>
        /// Parses each read as control bytes. 0xFF starts eight flag bytes and 0xFD asks for a ping
        /// answer. 0xFC starts a database ID and 0xFB a byte list, each ended by 0. Then the next
        /// read starts.
        /// </summary>
        private void ReceiveMessage(IAsyncResult ar)
        {
            try
            {
                int i;
                // -2 means no open 0xFC or 0xFB message. The value is local, so it is not kept
                // from one read to the next.
                int DatabaseIDStart = -2;

                int NumberOfBytesReceived;
                lock (SyncStream)
                {
                    NumberOfBytesReceived = tcpClient.GetStream().EndRead(ar);
                }

                // EndRead returns 0 when the peer has closed the connection.
                if (NumberOfBytesReceived < 1)
                {
                    Close();
                    return;
                }
                for (i = 0; i < NumberOfBytesReceived; i++)
                {
                    // The eight value bytes of a change flag message are taken as they are, even
                    // where one equals a control byte; the message may end in a later read.
                    if (changeFlagReceiving)
                    {
                        receivingTableChangedFlags += data[i];
                        // Bytes come in most significant first, with seven shifts in eight bytes.
                        // Example: 00 00 00 00 00 00 01 02 gives 0x0102.
                        if (bytenum >= 7)
                        {
                            // Update received --> Send to all other clients.
                            lock (LockClients)
                            {
                                foreach (MekmTcpTableChangeObject o in Clients)
                                {
                                    if (!object.ReferenceEquals(o, this)) // do not re-send own table changes
                                    {
                                        // The word is ORed into the other connection's pending
                                        // flags, so changes arriving between timer ticks go out as
                                        // one message.
                                        o.AddChangeFlag(receivingTableChangedFlags);
                                    }
                                }
                            }
                            changeFlagReceiving = false;
                        }
                        else
                        {
                            receivingTableChangedFlags <<= 8;
                        }
                        bytenum++;
                    }
                    else if (data[i] == 0xFD)
                    {
                        lock (SyncStream)
                        {
                            // The answer has its own array and null state, so it leaves sendbuffer
                            // and the sending flag alone.
                            tcpClient.GetStream().BeginWrite(new byte[] { 0xFD, 0x06, 0x00 }, 0, 3, SendCallback, null);
                        }
                        // Bytes after 0xFD in the same read are not parsed.
                        break;
                    }
                    else if (data[i] == 0xFC || data[i] == 0xFB)
                    {
                        DatabaseIDStart = i;
                    }
                    else if (data[i] == 0xFF)
                    {
                        changeFlagReceiving = true;
                        bytenum = 0;
                        receivingTableChangedFlags = 0;
                        continue;
                    }
                    else if (DatabaseIDStart >= 0)
                    {
                        if (data[i] == 0x00)
                        {
                            if (data[DatabaseIDStart] == 0xFC)
                            {
                                try { DatabaseID = Encoding.ASCII.GetString(data, DatabaseIDStart + 1, i - DatabaseIDStart - 1); }
                                catch { DatabaseID = ""; }

                                lock (LockClients)
                                {
                                    // After registering, the connection gets no more 0xFF
                                    // broadcasts. A second 0xFC only replaces the ID.
                                    if (Clients.Contains(this))
                                    {
                                        Clients.Remove(this);
                                    }
                                    if (!ClientsPerDatabase.Contains(this))
                                    {
                                        ClientsPerDatabase.Add(this);
                                    }
                                }
                            }
                            else
                            {
                                lock (LockClients)
                                {
                                    foreach (MekmTcpTableChangeObject o in ClientsPerDatabase)
                                    {
                                        if (!object.ReferenceEquals(o, this)) // do not re-send own table changes
                                        {
                                            // IDs are compared as raw text, case-sensitive.
                                            if (o.DatabaseID == DatabaseID)
                                            {
                                                // i is the position of the ending 0, so it is not
                                                // passed on.
                                                o.AddChangeFlag(data, DatabaseIDStart + 1, i);
                                            }
                                        }
                                    }
                                }
                            }
                            DatabaseIDStart = -2;
                        }
                        else if (data[i] == 0xEF)
                        {
                            // The service timer polls this flag. The 0xEF byte also stays part of
                            // the ID or the list.
                            MobileObdarioDatabase.ResetSqlServerHelper = true;
                        }
                    }
                }

                lock (SyncStream)
                {
                    // The data buffer is reused, so all parsing must finish before the next read
                    // starts.
                    tcpClient.GetStream().BeginRead(data, 0, data.Length, ReceiveCallback, null);
                }
            }
            catch
            {
                // Any failure, including a stream already closed, ends in Close.
                Close();
            }
        }
        public void AddChangeFlag(ulong ChangeFlag)
        {
            lock (syncTableChangedFlags)
            {
                // Flag words merge by OR, so one pending word covers many changes.
                tableChangedFlags |= ChangeFlag;
            }
        }
        public void AddChangeFlag(byte[] data, int start, int end)
        {
            lock (syncTableChangedFlags)
            {
                // end is exclusive. The set drops duplicates.
                for (int i = start; i < end; i++)
                {
                    tableChangedFlagsList.Add(data[i]);
                }
            }
        }

        private void OnConnectionClosed()
        {
            if (this.ConnectionClosed != null)
            {
                this.ConnectionClosed(this, EventArgs.Empty);
            }
        }

    }

    /// <summary>
    /// Accepts notify connections on all interfaces and flushes pending changes to every connection
    /// every 500 ms.
    /// </summary>
    public class MekmTcpNotifyServer
    {

        private TcpListener Listener;
        private AsyncCallback AcceptTcpClientCallback;
        private bool Shutdown;
        private System.Threading.Timer RefreshTimer;
        public event EventHandler<MekmServerExceptionEventArgs> ServerException;
        public event EventHandler ClientAdded;
        public event EventHandler ClientRemoved;

        public MekmTcpNotifyServer(int Port)
        {
            Shutdown = false;
            
            AcceptTcpClientCallback = new AsyncCallback(AcceptTcpClient);
            
            Listener = new TcpListener(IPAddress.Any, Port);
            Listener.Start();
            Listener.BeginAcceptTcpClient(AcceptTcpClientCallback, Listener);

            // First tick after 500 ms. Callbacks run on pool threads and can overlap.
            RefreshTimer = new Timer(RefreshTimerCallback, null, 500, 500);
        }

        public void RefreshTimerCallback(object stateInfo)
        {
            MekmTcpTableChangeObject.RefreshAllClients();
        }

        public void Close()
        {
            RefreshTimer.Dispose();
            MekmTcpTableChangeObject.CloseAllClients();
            
            // Set before Stop, so the accept callback that Stop completes returns without starting
            // a new accept.
            Shutdown = true;
            Listener.Stop();
        }

        protected void AcceptTcpClient(IAsyncResult ar)
        {
            if (Shutdown)
            {
                return;
            }
            TcpListener listener = (TcpListener)ar.AsyncState;

            try
            {
                MekmTcpTableChangeObject tco = new MekmTcpTableChangeObject(listener.EndAcceptTcpClient(ar));
                tco.ConnectionClosed += new EventHandler(tcpTableChangeObject_ConnectionClosed);

                // The accept restarts before ClientAdded is raised, so a throwing handler cannot
                // stop accepting.
                listener.BeginAcceptTcpClient(AcceptTcpClientCallback, listener);
            }
            catch (SocketException)
            {
                if (Shutdown)
                {
                    return;
                }
                listener.BeginAcceptTcpClient(AcceptTcpClientCallback, listener);
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (Exception ex)
            {
                if (Shutdown)
                {
                    return;
                }
                listener.BeginAcceptTcpClient(AcceptTcpClientCallback, listener);
                OnServerException("MekmTcpNotifyServer.AcceptTcpClient", ex);
                return;
            }

            // Handler exceptions are reported through ServerException rather than thrown on the
            // I/O thread.
            try
            {
                OnClientAdded();
            }
            catch (Exception ex)
            {
                OnServerException("MekmTcpNotifyServer.OnClientAdded", ex);
            }
        }

        void tcpTableChangeObject_ConnectionClosed(object sender, EventArgs e)
        {
            try
            {
                OnClientRemoved();
            }
            catch (Exception ex)
            {
                OnServerException("MekmTcpNotifyServer.OnClientRemoved", ex);
            }
        }
        private void OnClientAdded()
        {
            if (this.ClientAdded != null)
            {
                this.ClientAdded(this, EventArgs.Empty);
            }
        }
        private void OnClientRemoved()
        {
            if (this.ClientRemoved != null)
            {
                this.ClientRemoved(this, EventArgs.Empty);
            }
        }
        private void OnServerException(string ServerPartFunction, Exception ex)
        {
            if (this.ServerException != null)
            {
                this.ServerException(this, new MekmServerExceptionEventArgs(ServerPartFunction, ex));
            }
        }

    }
}
