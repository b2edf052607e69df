using RENVATIX.Remote;
using System;
using System.ComponentModel;
using System.Threading;
using System.ServiceProcess;

namespace RENVATIX.Remote.Server
{
    /// <summary>
    /// Windows service hosting the notify server, the SQL browser and the remoting helper.
    /// </summary>
    public class MobileObdarioDatabase : ServiceBase
    {
        private string version;
        private MekmEventLogger logger;

        private MekmSqlBrowserServer SqlBrowser = null;

        private MekmTcpNotifyServer TcpNotifyServer = null;
        private MekmSqlServerHelper SqlServerHelper = null;
        private System.Threading.Timer watchOpenFilesTimer = null;
        /// <summary>
        /// Notify connection I/O threads set this on 0xEF. The timer thread reads and clears it.
        /// </summary>
        public static volatile bool ResetSqlServerHelper = false;

        private System.ComponentModel.IContainer components = null;

        public MobileObdarioDatabase()
        {
            InitializeComponent();
            System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            version = ver.ToString();
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            logger.WriteEx((Exception)e.ExceptionObject);
            System.Windows.Forms.Application.Exit();
        }

        void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
           logger.WriteEx(e.Exception);
           System.Windows.Forms.Application.Exit();
        }
        
        public void DebugStart(string[] args)
        {
            this.OnStart(args);
        }

        public void DebugStop()
        {
            this.OnStop();
        }
        protected override void OnStart(string[] args)
        {
            MekmDatabaseSettings.ResetSettings();
            logger = new MekmEventLogger(this.ServiceName, version, MekmDatabaseSettings.Settings.ErrorDir, MekmDatabaseSettings.Settings.MaxErrorCount);

            // Without the notify server the start fails. Browser and helper failures are only
            // logged, and the service runs without them. A failing browser also leaves the helper
            // unstarted.
            try {
                TcpNotifyServer = new MekmTcpNotifyServer(MekmDatabaseSettings.Settings.TcpNotifyServer);
                TcpNotifyServer.ServerException += new EventHandler<MekmServerExceptionEventArgs>(TcpNotifyServer_ServerException);
            } catch (Exception ex) { logger.WriteEx(ex); throw ex; }
            try {
                SqlBrowser = new MekmSqlBrowserServer(MekmDatabaseSettings.Settings.UdpSqlBrowserPort);
                SqlBrowser.ServerException += new EventHandler<MekmServerExceptionEventArgs>(ServerException);

                SqlServerHelper = new MekmSqlServerHelper(MekmDatabaseSettings.Settings.TcpSqlServerHelper);
            } catch (Exception ex) { logger.WriteEx(ex); }
            try
            {
                // Every 2.5 seconds: rebuild the helper if asked, then call CloseOpenFiles.
                watchOpenFilesTimer = new Timer(WatchOpenFilesTimerProc, null, 2500, 2500);
            }
            catch (Exception ex)
            {
                logger.WriteEx(ex);
            }
        }

        protected override void OnStop()
        {
            if (watchOpenFilesTimer != null)
            {
                // Waits for a running callback, so that no helper reset races with the close below.
                using (ManualResetEvent timerDisposed = new ManualResetEvent(false))
                {
                    // Dispose with a wait handle signals only after a running callback has ended.
                    watchOpenFilesTimer.Dispose(timerDisposed);
                    timerDisposed.WaitOne();
                }
            }
            watchOpenFilesTimer = null;

            // The helper and the browser are null when they could not start; OnStart went on
            // without them.
            if (SqlServerHelper != null)
            {
                SqlServerHelper.Close();
            }
            SqlServerHelper = null;
            if (SqlBrowser != null)
            {
                SqlBrowser.ServerException -= ServerException;
                SqlBrowser.Close();
            }
            SqlBrowser = null;

            // Always set here, since OnStart rethrows when the notify server fails.
            TcpNotifyServer.Close();
            TcpNotifyServer = null;
        }

        private void WatchOpenFilesTimerProc(object state)
        {
            if (ResetSqlServerHelper)
            {
                // Cleared before the rebuild, so a request arriving meanwhile causes another
                // rebuild on a later tick.
                ResetSqlServerHelper = false;
                try
                {
                    if (SqlServerHelper != null)
                    {
                        // The old helper is closed first, because the new one uses the same port
                        // and URIs.
                        SqlServerHelper.Close();
                    }
                    SqlServerHelper = null;
                    SqlServerHelper = new MekmSqlServerHelper(MekmDatabaseSettings.Settings.TcpSqlServerHelper);
                }
                catch (Exception ex)
                {
                    SqlServerHelper = null;
                    logger.WriteEx(ex);
                }
            }
            MekmSqlServerHelperRemoteObject.CloseOpenFiles();
        }

        void TcpNotifyServer_ServerException(object sender, MekmServerExceptionEventArgs e)
        {
            logger.WriteLn(System.Diagnostics.EventLogEntryType.Warning, e.ServerPartFunction + ": " + e.Ex.Message, e.Ex);
        }

        void ServerException(object sender, MekmServerExceptionEventArgs e)
        {
            logger.WriteLn(System.Diagnostics.EventLogEntryType.Warning, e.ServerPartFunction + ": " + e.Ex.Message, e.Ex);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "Mobile Obdario Database";
        }
    }
}
