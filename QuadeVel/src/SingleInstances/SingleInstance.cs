using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace SingleInstances {
    public class SingleInstanceCommandlineEventArgs : System.EventArgs {
        private string[] commandlineArgs;

        public SingleInstanceCommandlineEventArgs(string[] CommandlineArgs) {
            this.commandlineArgs = CommandlineArgs;
        }

        public string[] CommandlineArgs => this.commandlineArgs;
    }

    [Serializable]
    class SingleInstance : MarshalByRefObject, IDisposable {
        /// <summary>
        /// <para>Identifier based on the executable path and the user name.</para>
        /// </summary>
        private string m_UniqueIdentifier;
        private IpcServerChannel m_IpcChannel;
        /// <summary>
        /// <para>Used to see whether there is already an
        /// application instance in memory.</para>
        /// </summary>
        private Mutex m_Mutex;
        public event EventHandler<SingleInstanceCommandlineEventArgs> NewInstanceCall;
        private Form mainForm;
        private bool isFirstInstance;

        public SingleInstance(Form MainForm) {
            this.mainForm = MainForm;

            m_UniqueIdentifier = Application.ExecutablePath.ToLower();
            // Path separators and the drive colon become underscores so the string can name both
            // the mutex and the IPC port, for example "c__apps_tool.exe_anna".
            m_UniqueIdentifier = m_UniqueIdentifier.Replace(@"\", "_").Replace("/", "_").Replace(":", "_") + "_" + Environment.UserName; // make unique to the user

            bool onlyInstance = false;
            // The mutex is not owned, only created; onlyInstance is true when no mutex of this
            // name existed for the session.
            m_Mutex = new Mutex(false, m_UniqueIdentifier, out onlyInstance);
            if (onlyInstance == true) {
                CreateInstanceChannel();
                isFirstInstance = true;
            } else {
                m_Mutex.Close();
                m_Mutex = null;
                // if another application instance is running, inform it with this
                // statement coming from another application instance.
                if (Send(false, Environment.GetCommandLineArgs()) == false) {
                    // The running copy may have exited between the mutex check and the send, so
                    // the mutex is tried once more and this copy becomes the first instance if it
                    // now owns the name.
                    onlyInstance = false;
                    m_Mutex = new Mutex(false, m_UniqueIdentifier, out onlyInstance);
                    if (onlyInstance == true) {
                        CreateInstanceChannel();
                        isFirstInstance = true;
                        return;
                    } else {
                        m_Mutex.Close();
                        m_Mutex = null;
                        // Second failure: the other copy holds the mutex but cannot be reached, so
                        // the error is shown this time.
                        Send(true, Environment.GetCommandLineArgs());
                    }
                }
                // Closing from Load lets the form finish creating before the second copy quits;
                // nothing is shown to the user.
                if (this.mainForm != null) {
                    this.mainForm.Load += new EventHandler(this.mainForm_Load);
                }
                isFirstInstance = false;
            }
        }

        public void Dispose() {
            if (m_Mutex != null) {
                try {
                    m_Mutex.Close();
                } catch {
                }
            }
            m_Mutex = null;
            if (m_IpcChannel != null) {
                try {
                    // Failures during teardown are swallowed so Dispose can run more than once.
                    m_IpcChannel.StopListening(null);
                    ChannelServices.UnregisterChannel(m_IpcChannel);
                } catch {
                }
            }
            m_IpcChannel = null;
        }

        #region Own code
        private void mainForm_Load(object sender, EventArgs e) {
            this.mainForm.WindowState = FormWindowState.Minimized;
            Application.Exit();
        }

        #region IsFirstInstance property
        /// <summary>
        /// <para>Returns if this is the first application instance.</para>
        /// </summary>
        public bool IsFirstInstance {
            get {
                return isFirstInstance;
            }
        }
        #endregion IsFirstInstance readonly property

        void CreateInstanceChannel() {
            IDictionary properties = new Hashtable();
            properties["portName"] = m_UniqueIdentifier;
            // Exclusive use makes a second server on the same port name fail instead of sharing
            // it.
            properties["exclusiveAddressUse"] = true;
            using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent()) {
                // Only the current Windows account may connect to the port.
                properties["authorizedGroup"] = currentUser.Name;
            }
            BinaryServerFormatterSinkProvider formatterProvider = new BinaryServerFormatterSinkProvider();
            // Low filter level limits which types the binary formatter deserializes from incoming
            // calls.
            formatterProvider.TypeFilterLevel = TypeFilterLevel.Low;
            m_IpcChannel = new IpcServerChannel(properties, formatterProvider);
            ChannelServices.RegisterChannel(m_IpcChannel, false);
            // Publishes this very object, so Receive runs against the instance holding the form
            // and the event. No well-known type is registered for the URI as well: that would
            // stand for a new SingleInstance, and Mono publishes it at once, so that this URI
            // would then be in use.
            RemotingServices.Marshal(this, "SingleInstance");
        }

        bool Send(bool showerror, string[] args) {
            // The client channel is registered once; a second Send uses it again.
            IpcClientChannel clientChannel = new IpcClientChannel();
            if (ChannelServices.GetChannel(clientChannel.ChannelName) == null) {
                ChannelServices.RegisterChannel(clientChannel, false);
            }

            SingleInstance si;
            try {
                // GetObject only builds a proxy; a dead server usually shows up later, in the
                // Receive call.
                si = (SingleInstance)Activator.GetObject(typeof(SingleInstance), "ipc://" + m_UniqueIdentifier + @"/SingleInstance");
            } catch (Exception ex) {
                if (showerror) {
                    RENVATIX.frmErrorBox.ShowDialog(null, RENVATIX.ErrorNums.InterProzessCommunicationError, mainForm.Text, ex);
                }
                return false;
            }
            try {
                si.Receive(args);
            } catch (Exception ex) {
                if (showerror) {
                    RENVATIX.frmErrorBox.ShowDialog(null, RENVATIX.ErrorNums.InterProzessDataConnectionError, mainForm.Text, ex);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called by a new instance of this application, must be public.
        /// </summary>
        /// <param name="args">string[] commandline arguments.</param>
        public void Receive(string[] args) {

            if (NewInstanceCall != null) {
                if (this.mainForm.InvokeRequired) {
                    // Remoting calls arrive on a pool thread, so handlers are marshalled to the
                    // form's UI thread.
                    this.mainForm.Invoke(this.NewInstanceCall, new object[] { this, new SingleInstanceCommandlineEventArgs(args) });
                } else {
                    NewInstanceCall(this, new SingleInstanceCommandlineEventArgs(args));
                }
            }
        }
        #endregion Own code
    }
}
