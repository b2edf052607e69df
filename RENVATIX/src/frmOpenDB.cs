/*
 * Lets the user pick a SQL Server instance and then a database on it, either to open an existing
 * database or to enter a new name for create or save, plus an admin mode. The browser client's
 * SqlInstance events fill the server combo. Selecting an entry clears the grid, settles the login
 * and queues GetDatabaseNames on the thread pool. That worker writes the server version into
 * volatile fields that a UI timer polls, reads the database list, and returns the result through
 * PostDatabaseNamesResult and BeginInvoke to GetDatabaseNamesCallback, which drops results for a
 * server no longer selected. In create and save modes SetPresetDatabaseName turns a suggested file
 * name into a free database name, and EnableBtnOK keeps OK disabled while the typed name already
 * exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows.Forms;
using RENVATIX.Remote.Client;
using TorroZo;
using MekmTranslator;
using IxleRia.RwImageCombos;

namespace RENVATIX
{
    /// <summary>
    /// The DbAdminTypes value given to the constructor fixes the mode for the form's lifetime;
    /// nothing in this class changes runningAdminType afterwards.
    /// </summary>
    public class frmOpenDB : TransForm
    {
        /// <summary>
        /// Bitmap placed in the image column of every row that GetDatabaseNamesCallback adds.
        /// </summary>
        private Image DBIcon;
        private ImageList iListDbServer;
        /// <summary>
        /// Source of SqlInstance events; it may be null, in which case no handlers are attached and
        /// iCmbServers_DropDown skips the search.
        /// </summary>
        private MekmSqlBrowserClient SqlBrowserClient;
        private Button btnOK;
        private Button btnCancel;
        private TableLayoutPanel tableLayoutPanelButtonsRight;
        private Panel panel1;
        private TableLayoutPanel tableLayoutPanel1;
        private Button btnSearchServer;
        private Panel panelError;
        private Label lblError;
        private Panel panelConnect;
        private Label lblConnect;
        private System.Windows.Forms.Timer tmrSearch;
        private Panel panelCreate;
        private TableLayoutPanel tableLayoutPanel3;
        private Label lblNewDatabaseName;
        public TextBox txtNewDatabase;
        private DataGridViewEnter dgvDB;
        private TableLayoutPanel tableLayoutPanelButtonsLeft;
        private Button btnDelete;
        private Button btnRename;
        private RwImageCombo iCmbServers;
        private TableLayoutPanel tableLayoutPanel5;
        private Label lblExceptionMessage;
        private DataGridViewImageColumn colImage;
        private DataGridViewTextBoxColumn DBName;
        private System.Windows.Forms.Timer tmrFocusNewDatabaseName;
        private System.Windows.Forms.Timer tmrFocusDatabaseList;
        private CheckBox chkRemoveTimeStamp;
        private TableLayoutPanel tableLayoutPanel2;
        private Label lblSqlServerVersionName;
        private System.Windows.Forms.Timer tmrSqlServerVersionName;
        private Button btnConnectionHelp;
        private System.Windows.Forms.Timer tmrSqlServerFreeSpace;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label lblSqlServerFreeSpace;

        /// <summary>
        /// Upper-cased names of the databases listed for the current server; EnableBtnOK and
        /// SetPresetDatabaseName use them to refuse or avoid existing names, and they are cleared
        /// whenever the server changes or a search starts.
        /// </summary>
        private List<string> ExistingDatabaseNames = new List<string>();
        /// <summary>
        /// Every instance already in iCmbServers, so repeated browser answers add no duplicates;
        /// List.Contains compares case-sensitively.
        /// </summary>
        private List<string> ExistingServerInstances = new List<string>();
        /// <summary>
        /// Name to preselect or suggest; typing and SetPresetDatabaseName update it, and it is
        /// copied to oldPresetDbName when a server is selected.
        /// </summary>
        private string presetDatabaseName = "";
        /// <summary>
        /// The constructor's name argument, cleaned in create and save modes, kept so the timestamp
        /// checkbox can rebuild the suggestion from scratch after earlier edits.
        /// </summary>
        private string originalRestoreFilename = "";
        /// <summary>
        /// Written by the worker thread from the server version and read on the UI thread to color
        /// OK red and to block create and save; volatile so the UI sees the worker's write.
        /// </summary>
        private volatile bool IsOldServer = false;
        private DbAdminTypes runningAdminType = DbAdminTypes.Open;
        /// <summary>
        /// When true, Shown starts an automatic instance search before any other start-up source is
        /// considered.
        /// </summary>
        private bool ManuallyOnly = false;
        private bool AllowSqlAuth = false;
        /// <summary>
        /// True once both fixed credentials were given; it suppresses the login prompt on server
        /// change and enables the SQL-login fallback in GetDatabaseNames.
        /// </summary>
        private bool UseFixedAuth = false;
        /// <summary>
        /// Public so the caller can read back the chosen server after the dialog closes with OK.
        /// </summary>
        public string LastDbServer = "";
        private string AutoOpenSqlServerName = "";
        /// <summary>
        /// Set on close and on dispose; the worker checks it so that no query runs and no result is
        /// posted for a closed form.
        /// </summary>
        private bool IsClosed = false;
        /// <summary>
        /// Semicolon-separated list of instances; when it is not empty, the combo holds only these
        /// and the search button is hidden.
        /// </summary>
        private string ThisServersOnly = "";
        private bool forceBackup = false;
        private string oldPresetDbName = "";
        /// <summary>
        /// Host and server of the latest selection; GetDatabaseNames compares its server argument
        /// with the server field and drops version results once another server has been chosen.
        /// </summary>
        private volatile string RunningSqlServerVersionName_SelectedHost = "";
        private volatile string RunningSqlServerVersionName_SelectedServer = "";
        /// <summary>
        /// Null while the version is still being read, empty after a failed read, and otherwise the
        /// text for lblSqlServerVersionName; the worker writes it and tmrSqlServerVersionName polls
        /// it.
        /// </summary>
        private volatile string SqlServerVersionName = null;
        /// <summary>
        /// Same three states for the free-space text that tmrSqlServerFreeSpace polls: null means
        /// pending, empty means nothing to show, and any other value is formatted into the label.
        /// </summary>
        private volatile string SqlServerFreeSpace = null;
        /// <summary>
        /// Cleared when the user answered or chose the login dialog; GetDatabaseNames then rethrows
        /// a login failure instead of switching the login method on its own.
        /// </summary>
        private bool autoSqlAuth = true;
        /// <summary>
        /// How the current instance search was started; SqlBrowserClient_SqlInstance uses it to
        /// decide whether to auto-select a single answer and whether to refresh the open drop-down.
        /// </summary>
        private frmOpenDbSearchServer.SearchModes searchMode = frmOpenDbSearchServer.SearchModes.Manual;
        /// <summary>
        /// Non-null only while a search result dialog is open, so incoming instances are also
        /// listed there.
        /// </summary>
        private frmOpenDbSearchSelect SearchSelect = null;

        private IContainer components = null;

        /// <summary>
        /// The mode sets the title, the OK text, whether the name box shows and which control gets
        /// focus.
        /// </summary>
        public enum DbAdminTypes
        {
            Open = 0,
            Create = 1,
            SaveAs = 2,
            Admin = 3,
        }

        /// <summary>
        /// Signature used to hand a worker result back to the UI thread through BeginInvoke.
        /// </summary>
        private delegate void GetDatabaseNamesCallbackDelegate(object state, object result);

        /// <summary>
        /// Builds the controls and calls Translate for each key used later, with its German default
        /// text; it sets no mode, server or client, so all fields keep their initial values.
        /// </summary>
        public frmOpenDB()
        {
            InitializeComponent();
            Translate();
            Translate("OpenSql", "SQL Datenbank öffnen");
            Translate("CreateSql", "SQL Datenbank erstellen");
            Translate("SaveSql", "SQL Datenbank speichern");
            Translate("Open", "Öffnen");
            Translate("Create", "Erstellen");
            Translate("Save", "Speichern");
            Translate("SearchSqlError", "Fehler beim Suchen nach SQL-Servern!");
            Translate("Database", "Datenbank");
            Translate("IncompatibleSqlServer", "Der vorliegende {0} ist nicht kompatibel!");
            Translate("NeededSqlServer", "Benötigt wird mindestens die Version Microsoft SQL Server 2008.");
            Translate("RecommendSqlServer", "Empfohlen wird Microsoft SQL Server 2014 oder neuer.");
        }

        /// <summary>
        /// Form for open, create, save or admin use that takes its servers from the browser client;
        /// it forwards with no fixed server list.
        /// </summary>
        public frmOpenDB(bool ManuallyOnly, bool AllowSqlAuth, string FixedSqlUserName, string FixedSqlPassword, string LastDbServer, string AutoOpenSqlServerName, DbAdminTypes type, MekmSqlBrowserClient SqlBrowserClient, string NewDbName)
            : this(ManuallyOnly, AllowSqlAuth, FixedSqlUserName, FixedSqlPassword, LastDbServer, AutoOpenSqlServerName, type, "", SqlBrowserClient, NewDbName)
        {
        }

        /// <summary>
        /// Open-mode form limited to the given semicolon-separated instances, with no browser
        /// client and no preset name.
        /// </summary>
        public frmOpenDB(string ThisServersOnly, bool AllowSqlAuth, string FixedSqlUserName, string FixedSqlPassword)
            : this(false, AllowSqlAuth, FixedSqlUserName, FixedSqlPassword, "", "", DbAdminTypes.Open, ThisServersOnly, null, "")
        {
        }

        /// <summary>
        /// Shared constructor: it stores the start-up sources that Shown reads later, applies the
        /// mode's texts and visibility, builds the server image list and restores the window size.
        /// No connection is made here; the first one starts when a combo entry gets selected.
        /// </summary>
        private frmOpenDB(bool ManuallyOnly, bool AllowSqlAuth, string FixedSqlUserName, string FixedSqlPassword, string LastDbServer, string AutoOpenSqlServerName, DbAdminTypes type, string ThisServersOnly, MekmSqlBrowserClient SqlBrowserClient, string NewDbName)
        {
            InitializeComponent();
            Translate();

            this.LastDbServer = LastDbServer;
            this.AutoOpenSqlServerName = AutoOpenSqlServerName;
            this.ManuallyOnly = ManuallyOnly;
            this.AllowSqlAuth = AllowSqlAuth;
            this.ThisServersOnly = ThisServersOnly;
            runningAdminType = type;

            lblSqlServerVersionName.Text = "";
            lblSqlServerFreeSpace.Text = "";

            // Both credentials must be non-null; they go into MekmSqlSettings.SqlSettings rather
            // than into fields of this form.
            if (FixedSqlUserName != null && FixedSqlPassword != null)
            {
                UseFixedAuth = true;
                MekmSqlSettings.SqlSettings.SqlUserName = FixedSqlUserName;
                MekmSqlSettings.SqlSettings.SqlPassword = FixedSqlPassword;
            }

            switch (type)
            {
                case DbAdminTypes.Open:
                    // Open mode keeps the name unchanged because SelectDatabase must match it
                    // against an existing database; create and save modes pass it through
                    // RemoveInvalidChar because it becomes a new name.
                    originalRestoreFilename = presetDatabaseName = NewDbName;
                    Text = Translate("OpenSql", "SQL Datenbank öffnen");
                    lblNewDatabaseName.Visible = false;
                    txtNewDatabase.Visible = false;
                    btnOK.Text = Translate("Open", "Öffnen");
                    // A zero margin keeps the hidden name row from adding a gap below the grid.
                    panelCreate.Margin = new Padding(0);
                    break;

                case DbAdminTypes.Create:
                    originalRestoreFilename = presetDatabaseName = RemoveInvalidChar(NewDbName);
                    Text = Translate("CreateSql", "SQL Datenbank erstellen");
                    lblNewDatabaseName.Visible = true;
                    txtNewDatabase.Visible = true;
                    btnOK.Text = Translate("Create", "Erstellen");
                    // OK stays disabled until a server's list has loaded and EnableBtnOK finds the
                    // typed name free.
                    btnOK.Enabled = false;
                    txtNewDatabase.Focus();
                    break;

                case DbAdminTypes.SaveAs:
                    originalRestoreFilename = presetDatabaseName = RemoveInvalidChar(NewDbName);
                    Text = Translate("SaveSql", "SQL Datenbank speichern");
                    lblNewDatabaseName.Visible = true;
                    txtNewDatabase.Visible = true;
                    btnOK.Text = Translate("Save", "Speichern");
                    btnOK.Enabled = false;
                    // Only save mode shows the timestamp option, and
                    // chkRemoveTimeStamp_CheckedChanged acts only while the option is visible.
                    chkRemoveTimeStamp.Visible = true;
                    txtNewDatabase.Focus();
                    break;

                case DbAdminTypes.Admin:
                    originalRestoreFilename = presetDatabaseName = NewDbName;
                    break;
            }

            DBIcon = SqlFormIcons.DB.ToBitmap();

            iListDbServer = new ImageList();
            iListDbServer.ColorDepth = ColorDepth.Depth32Bit;
            iListDbServer.TransparentColor = Color.Transparent;
            // Icons are square at SqlFormIcons.IconHeight, and the combo height and first layout
            // row are derived from it so the icon fits. Example: a height of 16 with a vertical
            // margin of 6 gives a combo 22 high and a row 28 high.
            iListDbServer.ImageSize = new Size(SqlFormIcons.IconHeight, SqlFormIcons.IconHeight);
            iListDbServer.Images.Add(SqlFormIcons.DbServer);

            iCmbServers.MinimumSize = new Size(SqlFormIcons.IconHeight, SqlFormIcons.IconHeight);
            iCmbServers.ImageList = iListDbServer;
            iCmbServers.Height = SqlFormIcons.IconHeight + iCmbServers.Margin.Vertical;

            tableLayoutPanel1.RowStyles[0].SizeType = SizeType.Absolute;
            tableLayoutPanel1.RowStyles[0].Height = SqlFormIcons.IconHeight + iCmbServers.Margin.Vertical + 6;

            // The Disposed handler removes the browser event subscriptions added below; without
            // it, the client would keep calling into this form after it is gone.
            Disposed += frmOpenDB_Disposed;

            this.SqlBrowserClient = SqlBrowserClient;
            if (SqlBrowserClient != null)
            {
                SqlBrowserClient.SqlInstance += SqlBrowserClient_SqlInstance;
                SqlBrowserClient.ThreadException += SqlBrowserClient_ThreadException;
            }

            // The size comes from the SQL settings when the executable path ends with the checked
            // file name, and otherwise from the user's saved window settings; FormClosing stores
            // it back the same way.
            if (Application.ExecutablePath.ToLowerInvariant().EndsWith("mekmserviceconfig.exe"))
                Size = MekmSqlSettings.SqlSettings.OpenDbSize;
            else
                MekmUserSettings.UserSettings.RestoreWindowSize(this);

            // The minimum width keeps both button groups side by side with a 40 pixel gap; the
            // height is left free.
            MinimumSize = new Size(tableLayoutPanelButtonsLeft.Width + tableLayoutPanelButtonsRight.Width + 40, 0);
        }

        /// <summary>
        /// Replaces ';' and every character from Path.GetInvalidFileNameChars with '_'. Example:
        /// "A;B" becomes "A_B".
        /// </summary>
        private string RemoveInvalidChar(string name)
        {
            string result = name.Replace(';', '_');
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
                result = result.Replace(invalidChar, '_');
            return result;
        }

        private void frmOpenDB_FormClosed(object sender, FormClosedEventArgs e)
        {
            IsClosed = true;
        }

        /// <summary>
        /// Unhooking both events pairs with the constructor's subscription; IsClosed is also set
        /// here in case the form is disposed without a close.
        /// </summary>
        private void frmOpenDB_Disposed(object sender, EventArgs e)
        {
            IsClosed = true;
            if (SqlBrowserClient != null)
            {
                SqlBrowserClient.ThreadException -= SqlBrowserClient_ThreadException;
                SqlBrowserClient.SqlInstance -= SqlBrowserClient_SqlInstance;
            }
        }

        /// <summary>
        /// Reports a failure raised on the browser client's thread; the search error text is
        /// followed by the exception message.
        /// </summary>
        private void SqlBrowserClient_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            frmErrorBox.ShowDialog(this, ErrorNums.SqlBrowserThreadException, "Mobile Obdario Manager",
                Translate("SearchSqlError", "Fehler beim Suchen nach SQL-Servern!") + "\n\n" + e.Exception.Message, e.Exception);
        }

        /// <summary>
        /// Mirrors the checkbox; setting it while the box is visible rebuilds the suggested name
        /// through the CheckedChanged handler.
        /// </summary>
        public bool StripTimestamp
        {
            get { return chkRemoveTimeStamp.Checked; }
            set { chkRemoveTimeStamp.Checked = value; }
        }

        /// <summary>
        /// Becomes true only when OK is clicked with Shift and Ctrl held.
        /// </summary>
        public bool ForceBackup
        {
            get { return forceBackup; }
        }

        /// <summary>
        /// Host part of the combo text: the part before '::' when present, otherwise the part
        /// before the first backslash. Example: "HOST::SRV\INST" gives "HOST", and "SRV\INST" gives
        /// "SRV".
        /// </summary>
        public string SelectedHost
        {
            get
            {
                if (iCmbServers.Text.Contains("::"))
                    return iCmbServers.Text.Split(new string[] { "::" }, StringSplitOptions.None)[0];
                return iCmbServers.Text.Split('\\')[0];
            }
        }

        /// <summary>
        /// Server to connect to: the part after '::' when present, with a trailing "\MSSQLSERVER"
        /// (12 characters, any case) cut off. Example: "HOST::SRV\MSSQLSERVER" gives "SRV".
        /// </summary>
        public string SelectedServer
        {
            get
            {
                string server = iCmbServers.Text;
                if (server.Contains("::"))
                    server = server.Split(new string[] { "::" }, StringSplitOptions.None)[1];
                if (server.ToUpperInvariant().EndsWith("\\MSSQLSERVER"))
                    return server.Substring(0, server.Length - 12);
                return server;
            }
        }

        public string SelectedHostServerInstance
        {
            get { return iCmbServers.Text; }
        }

        /// <summary>
        /// Name in column 1 (DBName, after the icon column) of the first selected row; this expects
        /// a selection.
        /// </summary>
        public string SelectedDB
        {
            get { return (string)dgvDB.SelectedRows[0].Cells[1].Value; }
        }

        private void frmOpenDB_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Focuses the mode's input, then fills the server combo from the first start-up source
        /// that applies, in this order: ManuallyOnly, ThisServersOnly, AutoOpenSqlServerName with
        /// an instance, AutoOpenSqlServerName as a host, LastDbServer, and otherwise an automatic
        /// search.
        /// </summary>
        private void frmOpenDB_Shown(object sender, EventArgs e)
        {
            switch (runningAdminType)
            {
                case DbAdminTypes.Open:
                    dgvDB.Focus();
                    break;
                case DbAdminTypes.Create:
                case DbAdminTypes.SaveAs:
                    txtNewDatabase.Focus();
                    break;
                case DbAdminTypes.Admin:
                    break;
            }

            if (ManuallyOnly)
            {
                try
                {
                    searchMode = frmOpenDbSearchServer.SearchModes.Auto;
                    SqlBrowserClient.StartGetInstances();
                }
                catch (Exception ex)
                {
                    frmErrorBox.ShowDialog(this, ErrorNums.SqlBrowserStartGetInstances, Application.ProductName, ex);
                }
            }
            else if (ThisServersOnly != "")
            {
                foreach (string server in ThisServersOnly.Split(';'))
                {
                    ExistingServerInstances.Add(server);
                    iCmbServers.Items.Add(null, server, 0);
                }
                try
                {
                    // Selecting the first entry raises iCmbServers_SelectedIndexChanged, which
                    // connects to it at once.
                    iCmbServers.SelectedIndex = 0;
                }
                catch
                {
                }
                btnSearchServer.Enabled = false;
                btnSearchServer.Visible = false;
            }
            else if (AutoOpenSqlServerName.Contains("\\"))
            {
                ExistingServerInstances.Add(AutoOpenSqlServerName);
                iCmbServers.Items.Add(null, AutoOpenSqlServerName, 0);
                try
                {
                    iCmbServers.SelectedIndex = 0;
                }
                catch
                {
                }
                iCmbServers.Enabled = false;
                btnSearchServer.Enabled = false;
            }
            else if (AutoOpenSqlServerName != "")
            {
                try
                {
                    // A plain host name is searched for its instances; HostName mode lets
                    // SqlBrowserClient_SqlInstance select a lone answer.
                    searchMode = frmOpenDbSearchServer.SearchModes.HostName;
                    SqlBrowserClient.StartGetInstances(AutoOpenSqlServerName);
                }
                catch (Exception ex)
                {
                    frmErrorBox.ShowDialog(this, ErrorNums.SqlBrowserStartGetInstances, Application.ProductName, ex);
                }
            }
            else if (LastDbServer != "")
            {
                ExistingServerInstances.Add(LastDbServer);
                iCmbServers.Items.Add(null, LastDbServer, 0);
                try
                {
                    iCmbServers.SelectedIndex = 0;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    searchMode = frmOpenDbSearchServer.SearchModes.Auto;
                    SqlBrowserClient.StartGetInstances();
                }
                catch (Exception ex)
                {
                    frmErrorBox.ShowDialog(this, ErrorNums.SqlBrowserStartGetInstances, Application.ProductName, ex);
                }
            }

            // Rows added later are sorted again in GetDatabaseNamesCallback.
            dgvDB.Sort(DBName, ListSortDirection.Ascending);
        }

        /// <summary>
        /// Adds each newly reported instance to the combo and to an open search dialog, skipping
        /// known ones. A lone answer to an IP or host search is selected and closes the search
        /// dialog. Otherwise an instance is selected only while nothing is selected and it equals
        /// LastDbServer or LastDbServer is empty, so the first match to arrive wins.
        /// </summary>
        private void SqlBrowserClient_SqlInstance(object sender, MekmSqlBrowserClientEventArgs e)
        {
            lock (dgvDB)
            {
                bool added = false;
                foreach (string instance in e.Instances)
                {
                    if (ExistingServerInstances.Contains(instance))
                        continue;

                    added = true;
                    if (SearchSelect != null)
                        SearchSelect.AddServer(instance);

                    ExistingServerInstances.Add(instance);
                    RwImageComboItem item = iCmbServers.Items.Add(null, instance, 0);
                    try
                    {
                        if ((searchMode == frmOpenDbSearchServer.SearchModes.IP || searchMode == frmOpenDbSearchServer.SearchModes.HostName) && e.Instances.Length == 1)
                        {
                            iCmbServers.SelectedItem = item;
                            if (SearchSelect != null)
                                SearchSelect.Close();
                        }
                        else if ((LastDbServer == "" || LastDbServer == instance) && iCmbServers.SelectedIndex == -1)
                        {
                            iCmbServers.SelectedItem = item;
                        }
                    }
                    catch
                    {
                    }
                }

                // Closing and reopening an open drop-down during an automatic search lets the list
                // show the items just added.
                if (searchMode == frmOpenDbSearchServer.SearchModes.Auto && added && iCmbServers.DroppedDown)
                {
                    iCmbServers.DroppedDown = false;
                    iCmbServers.DroppedDown = true;
                }
            }
        }

        /// <summary>
        /// Resets the grid and starts loading the chosen server: it shows the connecting panel,
        /// settles the login, resets the version and free-space state, then queues GetDatabaseNames
        /// and starts the version timer. Rename and delete call it with null arguments to reload
        /// the list.
        /// </summary>
        private void iCmbServers_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = false;
            dgvDB.Rows.Clear();
            ExistingDatabaseNames.Clear();

            // Index -1 comes from clearing the combo or from SelectServerFromSearch's reset;
            // nothing is loaded then.
            if (iCmbServers.SelectedIndex == -1)
                return;

            panelError.Visible = false;
            // Centers the panel over the grid. Example: a grid at left 3 with width 483 and a
            // panel 201 wide gives left 3 + 141 = 144.
            panelConnect.Left = dgvDB.Left + (dgvDB.Width - panelConnect.Width) / 2;
            panelConnect.Top = dgvDB.Top + (dgvDB.Height - panelConnect.Height) / 2;
            panelConnect.Visible = true;
            // Refresh paints the panel immediately, before the dialogs and the queued work below.
            panelConnect.Refresh();
            Cursor = Cursors.AppStarting;

            // Saved so the callback can restore the preset name after the list reloads.
            oldPresetDbName = presetDatabaseName;
            if (runningAdminType == DbAdminTypes.Create || runningAdminType == DbAdminTypes.SaveAs)
            {
                lblNewDatabaseName.Enabled = false;
                txtNewDatabase.Enabled = false;
            }

            autoSqlAuth = true;
            // Shift+Ctrl while selecting forces the login dialog: OK switches to SQL login and
            // cancel to Windows login, and in both cases automatic switching is off for this load.
            if ((ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control))
            {
                using (frmSqlAuthentification auth = new frmSqlAuthentification())
                {
                    MekmSqlSettings.SqlSettings.UseSqlAuthentification = auth.ShowDialog(this) == DialogResult.OK;
                    autoSqlAuth = false;
                }
            }
            else
            {
                // Without AllowSqlAuth, Windows login is enforced. With it, a stored SQL-login
                // setting asks for credentials unless fixed ones were given; cancelling falls back
                // to Windows login and turns off automatic switching.
                if (!AllowSqlAuth)
                    MekmSqlSettings.SqlSettings.UseSqlAuthentification = false;

                if (MekmSqlSettings.SqlSettings.IsSqlAuthentification && !UseFixedAuth)
                {
                    using (frmSqlAuthentification auth = new frmSqlAuthentification())
                    {
                        if (auth.ShowDialog(this) != DialogResult.OK)
                        {
                            MekmSqlSettings.SqlSettings.UseSqlAuthentification = false;
                            autoSqlAuth = false;
                        }
                    }
                }
            }

            // Null means the worker has not reported yet, which the version timer shows as moving
            // dots; free space starts empty, meaning nothing to show.
            SqlServerVersionName = null;
            SqlServerFreeSpace = "";
            tmrSqlServerFreeSpace.Stop();
            lblSqlServerVersionName.Text = "";
            lblSqlServerFreeSpace.Text = "";
            RunningSqlServerVersionName_SelectedServer = SelectedServer;
            // The host is left empty for "host::server" entries.
            RunningSqlServerVersionName_SelectedHost = SelectedHostServerInstance.Contains("::") ? "" : SelectedHost;
            IsOldServer = false;

            // The server name is the work item's state; it comes back with the result so stale
            // answers can be recognized.
            ThreadPool.QueueUserWorkItem(GetDatabaseNames, SelectedServer);
            tmrSqlServerVersionName.Start();
        }

        /// <summary>
        /// Shrinks an auto-sized error panel that is wider than the grid minus 20 pixels and sets
        /// its height to both labels plus 20, then centers it over the grid. Example: a grid 483
        /// wide and a panel 520 wide give a panel width of 463.
        /// </summary>
        private void ShowErrorPanel()
        {
            if (panelError.Width > dgvDB.Width - 20)
            {
                panelError.AutoSize = false;
                panelError.Width = dgvDB.Width - 20;
                panelError.Height = lblExceptionMessage.Height + lblError.Height + 20;
            }
            panelError.Left = dgvDB.Left + (dgvDB.Width - panelError.Width) / 2;
            panelError.Top = dgvDB.Top + (dgvDB.Height - panelError.Height) / 2;
            panelError.Visible = true;
        }

        /// <summary>
        /// Runs on the UI thread with the worker's result: a list fills the grid, a "GetSqlAuth"
        /// text asks for a SQL login and retries, and any other text goes to the error panel. A
        /// result for a server that is no longer selected is dropped before anything changes, so
        /// the connecting panel stays up for the newer request.
        /// </summary>
        private void GetDatabaseNamesCallback(object state, object result)
        {
            if (state.ToString() != SelectedServer)
                return;

            if (result is List<string>)
            {
                foreach (string name in (List<string>)result)
                {
                    dgvDB.Rows.Add(DBIcon, name);
                    // Stored upper-cased so that EnableBtnOK and SetPresetDatabaseName can compare
                    // their upper-cased names against it.
                    ExistingDatabaseNames.Add(name.ToUpper());
                }
                dgvDB.Sort(DBName, ListSortDirection.Ascending);

                // Create and save modes suggest a free name from the saved preset and re-enable
                // the name box; open mode selects the preset database and moves focus to the list
                // through a timer.
                if (runningAdminType == DbAdminTypes.Create || runningAdminType == DbAdminTypes.SaveAs)
                {
                    SetPresetDatabaseName(oldPresetDbName);
                    lblNewDatabaseName.Enabled = true;
                    txtNewDatabase.Enabled = true;
                }
                else if (runningAdminType == DbAdminTypes.Open)
                {
                    SelectDatabase(oldPresetDbName);
                    tmrFocusDatabaseList.Start();
                }
                EnableBtnOK();
            }
            else if (result.ToString().StartsWith("GetSqlAuth"))
            {
                using (frmSqlAuthentification auth = new frmSqlAuthentification())
                {
                    if (auth.ShowDialog(this) == DialogResult.OK)
                    {
                        MekmSqlSettings.SqlSettings.UseSqlAuthentification = true;
                        // The same server is queued again with SQL login on, and its result comes
                        // back through this method.
                        ThreadPool.QueueUserWorkItem(GetDatabaseNames, state.ToString());
                    }
                    else
                    {
                        panelError.AutoSize = true;
                        // Substring(10) skips the 10-letter "GetSqlAuth" marker and Trim drops the
                        // newline, leaving the SQL error message.
                        lblExceptionMessage.Text = result.ToString().Substring(10).Trim();
                        btnConnectionHelp.Visible = false;
                        ShowErrorPanel();
                    }
                }
            }
            else
            {
                panelError.AutoSize = true;
                lblExceptionMessage.Text = result.ToString();
                ShowErrorPanel();
            }

            panelConnect.Visible = false;
            Cursor = Cursors.Default;
        }

        private void btnConnectionHelp_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs every 250 ms. Once a version name is there, it shows it, shows the free space or
        /// starts polling for it, colors OK red for an old server and stops. Until then the label
        /// cycles through dots and goes back to one dot after it grows past 8 characters.
        /// </summary>
        private void tmrSqlServerVersionName_Tick(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(SqlServerVersionName))
            {
                lblSqlServerVersionName.Text = SqlServerVersionName;
                if (!string.IsNullOrEmpty(SqlServerFreeSpace))
                    lblSqlServerFreeSpace.Text = "(" + string.Format(CommonTranslations.Free, SqlServerFreeSpace) + ")";
                else if (SqlServerFreeSpace == null)
                    tmrSqlServerFreeSpace.Start();

                btnOK.ForeColor = IsOldServer ? Color.Red : SystemColors.ControlText;
                tmrSqlServerVersionName.Stop();
            }
            else if (lblSqlServerVersionName.Text.Length > 8)
            {
                lblSqlServerVersionName.Text = ".";
            }
            else
            {
                lblSqlServerVersionName.Text += ".";
            }
        }

        /// <summary>
        /// Runs every 250 ms. It shows the free space once both values are set, clears the label
        /// for an empty value, and stops unless the value is still null, in which case the dots
        /// cycle from one to three.
        /// </summary>
        private void tmrSqlServerFreeSpace_Tick(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(SqlServerVersionName) && !string.IsNullOrEmpty(SqlServerFreeSpace))
                lblSqlServerFreeSpace.Text = "(" + string.Format(CommonTranslations.Free, SqlServerFreeSpace) + ")";

            if (SqlServerFreeSpace == "")
                lblSqlServerFreeSpace.Text = "";

            if (SqlServerFreeSpace == null)
            {
                if (lblSqlServerFreeSpace.Text.Length >= 3)
                    lblSqlServerFreeSpace.Text = ".";
                else
                    lblSqlServerFreeSpace.Text += ".";
            }
            else
            {
                tmrSqlServerFreeSpace.Stop();
            }
        }

        /// <summary>
        /// Hands a worker result to the UI thread unless the form is closed; BeginInvoke does not
        /// wait, and any failure it raises, such as when the window handle is gone, is ignored.
        /// </summary>
        private void PostDatabaseNamesResult(object state, object result)
        {
            if (IsClosed)
                return;
            try
            {
                BeginInvoke(new GetDatabaseNamesCallbackDelegate(GetDatabaseNamesCallback), state, result);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on a pool thread for one server. It first reads version and edition through
        /// LannezoSmo into the shared volatile fields, unless another server was selected
        /// meanwhile, and then reads the database list. With AllowSqlAuth, a SqlException of class
        /// 14 while automatic switching is on makes it try the other login: Windows login when SQL
        /// login was set, SQL login when fixed credentials exist, and otherwise a request to the UI
        /// for credentials.
        /// </summary>
        private void GetDatabaseNames(object state)
        {
            string serverName = state.ToString();

            try
            {
                using (LannezoSmo smo = new LannezoSmo(serverName))
                {
                    string versionName = smo.SqlServerVersionName + (smo.IsExpressEdition ? " EXPRESS" : "");
                    if (serverName != RunningSqlServerVersionName_SelectedServer)
                        return;

                    SqlServerVersionName = versionName;
                    // A major version of 9 or lower counts as old, and btnOK_Click then refuses
                    // create and save.
                    IsOldServer = smo.SqlServerVersion.Major <= 9;
                }
            }
            catch (Exception)
            {
                if (serverName != RunningSqlServerVersionName_SelectedServer)
                    return;

                // A failed read leaves empty strings, which the version timer treats as not yet
                // known.
                SqlServerVersionName = "";
                SqlServerFreeSpace = "";
                IsOldServer = false;
            }

            List<string> databaseNames = new List<string>();
            try
            {
                if (!AllowSqlAuth)
                {
                    try
                    {
                        databaseNames = ReadDatabaseNames(MekmSqlSettings.GetSqlConnectionString(serverName));
                    }
                    catch
                    {
                        databaseNames = ReadDatabaseNames(MekmSqlSettings.GetSqlConnectionString(serverName));
                    }
                }
                else
                {
                    try
                    {
                        databaseNames = ReadDatabaseNames(MekmSqlSettings.GetSqlConnectionString(serverName));
                    }
                    catch
                    {
                        try
                        {
                            databaseNames = ReadDatabaseNames(MekmSqlSettings.GetSqlConnectionString(serverName));
                        }
                        catch (SqlException ex)
                        {
                            // Any other error class, or a login the user chose by hand, goes on to
                            // the outer catch, which reports its message.
                            if (ex.Class != 14 || !autoSqlAuth)
                                throw;

                            if (MekmSqlSettings.SqlSettings.IsSqlAuthentification)
                            {
                                try
                                {
                                    databaseNames = ReadDatabaseNames(MekmSqlSettings.GetSqlConnectionString_WinAuth(serverName));
                                    // The setting is switched only after the Windows-login read
                                    // succeeds; if that read fails, the original SQL error is
                                    // thrown again.
                                    MekmSqlSettings.SqlSettings.UseSqlAuthentification = false;
                                }
                                catch
                                {
                                    throw ex;
                                }
                            }
                            else if (UseFixedAuth)
                            {
                                databaseNames = ReadDatabaseNames(MekmSqlSettings.GetSqlConnectionString_SqlAuth(serverName));
                                MekmSqlSettings.SqlSettings.UseSqlAuthentification = true;
                            }
                            else
                            {
                                // The list is read again once the SQL login is answered.
                                PostDatabaseNamesResult(state, "GetSqlAuth\n" + ex.Message);
                                return;
                            }
                        }
                    }
                }

                PostDatabaseNamesResult(state, databaseNames);
            }
            catch (Exception ex)
            {
                // Error text goes back as a plain string, and GetDatabaseNamesCallback shows it in
                // the error panel.
                PostDatabaseNamesResult(state, ex.Message);
            }
        }

        /// <summary>
        /// Lists every database from master..sysdatabases and keeps those whose name begins with
        /// "mekm" (case-sensitive), with that 4-character prefix removed. Example: "mekmPlant" is
        /// listed as "Plant", and "master" is skipped. If the form closed meanwhile, it returns an
        /// empty list without connecting.
        /// </summary>
        private List<string> ReadDatabaseNames(string SqlConnectionString)
        {
            List<string> names = new List<string>();
            string query = "SELECT name FROM master..sysdatabases";

            using (SqlConnection connection = LannezoSmo.NewSqlConnection(SqlConnectionString))
            using (SqlCommand command = new SqlCommand(query, connection))
            {
                if (IsClosed)
                    return names;

                connection.Open();
                try
                {
                    SqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        string name = (string)reader["name"];
                        if (name.StartsWith("mekm"))
                            names.Add(name.Substring(4));
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return names;
        }

        private void tmrSearch_Tick(object sender, EventArgs e)
        {
            tmrSearch.Enabled = false;
        }

        /// <summary>
        /// Selects the first row whose name matches without regard to case and scrolls it into view
        /// if it is hidden; with no match the selection stays as it is.
        /// </summary>
        private void SelectDatabase(string dbName)
        {
            string upperName = dbName.ToUpperInvariant();
            foreach (DataGridViewRow row in dgvDB.Rows)
            {
                if (row.Cells[DBName.Index].Value.ToString().ToUpperInvariant() != upperName)
                    continue;

                if (!row.Selected)
                {
                    dgvDB.ClearSelection();
                    row.Selected = true;
                    if (!row.Displayed)
                    {
                        try
                        {
                            // A row above the view becomes the first visible row, and a row below
                            // is placed second-to-last. Example: with 10 rows visible, row 25
                            // makes row 17 the first visible. Smaller indexes fall back to index -
                            // displayed + 1 and then to 0.
                            int displayed = dgvDB.DisplayedRowCount(false);
                            if (row.Index < dgvDB.FirstDisplayedScrollingRowIndex)
                                dgvDB.FirstDisplayedScrollingRowIndex = row.Index;
                            else if (row.Index - displayed + 2 >= 0)
                                dgvDB.FirstDisplayedScrollingRowIndex = row.Index - displayed + 2;
                            else if (row.Index - displayed + 1 >= 0)
                                dgvDB.FirstDisplayedScrollingRowIndex = row.Index - displayed + 1;
                            else
                                dgvDB.FirstDisplayedScrollingRowIndex = 0;
                        }
                        catch
                        {
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Turns a file-like suggestion into a new database name and puts it in the box. An empty
        /// name becomes the translated word for database, then ".lt", ".mekmdb" and a version-like
        /// suffix are removed, a leading timestamp is moved to the end, and that end timestamp is
        /// dropped if the box is checked. Finally ".1", ".2" and so on are appended until the name
        /// is not in ExistingDatabaseNames.
        /// </summary>
        private void SetPresetDatabaseName(string dbName)
        {
            string name = dbName;
            if (name == "")
                name = Translate("Database", "Datenbank");

            if (name.ToLowerInvariant().EndsWith(".lt"))
                name = name.Substring(0, name.Length - 3);

            string extension = Path.GetExtension(name);
            if (extension.ToLowerInvariant() == ".mekmdb")
            {
                name = Path.GetFileNameWithoutExtension(name);
                extension = Path.GetExtension(name);
            }

            string lowerName = name.ToLowerInvariant();
            // Example: "Plant.sql20xx" loses its extension and becomes "Plant", while
            // "Plant.sql13.0" has ".0" as its extension and loses its last 8 characters instead.
            if (extension.ToLowerInvariant().StartsWith(".sql20"))
                name = Path.GetFileNameWithoutExtension(name);
            else if (lowerName.EndsWith(".sql14.0") || lowerName.EndsWith(".sql13.0") || lowerName.EndsWith(".sql12.0"))
                name = name.Substring(0, name.Length - 8);

            // A leading "yyyy-MM-dd_HH-mm-ss_" timestamp is moved to the end as "_yyyy-MM-dd_HH-mm".
            if (name.Length > 20
                && char.IsDigit(name[0]) && char.IsDigit(name[1]) && char.IsDigit(name[2]) && char.IsDigit(name[3]) && name[4] == '-'
                && char.IsDigit(name[5]) && char.IsDigit(name[6]) && name[7] == '-'
                && char.IsDigit(name[8]) && char.IsDigit(name[9]) && name[10] == '_'
                && char.IsDigit(name[11]) && char.IsDigit(name[12]) && name[13] == '-'
                && char.IsDigit(name[14]) && char.IsDigit(name[15]) && name[16] == '-'
                && char.IsDigit(name[17]) && char.IsDigit(name[18]) && name[19] == '_')
            {
                // Requiring more than 20 characters leaves at least one character after the
                // prefix; the seconds are not kept.
                name = name.Substring(20) + "_" + name.Substring(0, 16);
            }

            // Drops a 17-character "_yyyy-MM-dd_HH-mm" tail, which is the form the previous step
            // produces, so a leading timestamp also disappears when the box is checked. Example:
            // "Plant_yyyy-MM-dd_HH-mm" becomes "Plant".
            if (chkRemoveTimeStamp.Checked && name.Length > 17)
            {
                int n = name.Length;
                if (name[n - 17] == '_'
                    && char.IsDigit(name[n - 16]) && char.IsDigit(name[n - 15]) && char.IsDigit(name[n - 14]) && char.IsDigit(name[n - 13]) && name[n - 12] == '-'
                    && char.IsDigit(name[n - 11]) && char.IsDigit(name[n - 10]) && name[n - 9] == '-'
                    && char.IsDigit(name[n - 8]) && char.IsDigit(name[n - 7]) && name[n - 6] == '_'
                    && char.IsDigit(name[n - 5]) && char.IsDigit(name[n - 4]) && name[n - 3] == '-'
                    && char.IsDigit(name[n - 2]) && char.IsDigit(name[n - 1]))
                {
                    name = name.Substring(0, n - 17);
                }
            }

            int counter = 0;
            // Brackets in the first candidate become '-', and numbered candidates are built from
            // name. Example: with PLANT and PLANT.1 listed, "Plant" ends up as "Plant.2".
            string newName = name.Replace("[", "-").Replace("]", "-");
            while (ExistingDatabaseNames.Contains(newName.ToUpper()))
            {
                counter++;
                newName = name + "." + counter.ToString();
            }

            txtNewDatabase.Text = newName;
            dgvDB.ClearSelection();
            // Setting the text already raised TextChanged, which stored the processed name; this
            // line puts back the raw input so a later reload starts from it again, and the timer
            // then focuses and selects the text.
            presetDatabaseName = dbName;
            tmrFocusNewDatabaseName.Start();
        }

        /// <summary>
        /// Rebuilds the suggestion from the original name, but only while the checkbox is visible,
        /// that is in save mode.
        /// </summary>
        private void chkRemoveTimeStamp_CheckedChanged(object sender, EventArgs e)
        {
            if (chkRemoveTimeStamp.Visible)
                SetPresetDatabaseName(originalRestoreFilename);
        }

        /// <summary>
        /// Focus moves in a timer tick so that it happens after the current event has finished; the
        /// tick stops its timer, so it runs once.
        /// </summary>
        private void tmrFocusDatabaseList_Tick(object sender, EventArgs e)
        {
            tmrFocusDatabaseList.Stop();
            dgvDB.Focus();
        }

        /// <summary>
        /// Same one-shot pattern as the list focus timer, and it also selects the whole name so
        /// typing replaces it.
        /// </summary>
        private void tmrFocusNewDatabaseName_Tick(object sender, EventArgs e)
        {
            tmrFocusNewDatabaseName.Stop();
            txtNewDatabase.Focus();
            txtNewDatabase.SelectAll();
        }

        /// <summary>
        /// In open mode OK follows the selection. In create and save modes, picking a row copies
        /// its name into the box and keeps OK disabled, since that name exists. Delete and rename
        /// need a selected row in every mode.
        /// </summary>
        private void dgvDB_SelectionChanged(object sender, EventArgs e)
        {
            switch (runningAdminType)
            {
                case DbAdminTypes.Open:
                    btnOK.Enabled = iCmbServers.SelectedItem != null && dgvDB.SelectedRows.Count > 0;
                    break;

                case DbAdminTypes.Create:
                case DbAdminTypes.SaveAs:
                    if (dgvDB.SelectedRows.Count > 0)
                    {
                        txtNewDatabase.Text = (string)dgvDB.SelectedRows[0].Cells[1].Value;
                        btnOK.Enabled = false;
                        txtNewDatabase.SelectAll();
                    }
                    if (iCmbServers.SelectedItem != null)
                        btnOK.Enabled = false;
                    break;

                case DbAdminTypes.Admin:
                    break;
            }

            btnDelete.Enabled = dgvDB.SelectedRows.Count > 0;
            btnRename.Enabled = dgvDB.SelectedRows.Count > 0;
        }

        /// <summary>
        /// Double-clicking a data row opens it directly in open mode; e.RowIndex is -1 for a header
        /// click.
        /// </summary>
        private void dgvDB_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && dgvDB.SelectedRows.Count > 0 && runningAdminType == DbAdminTypes.Open)
            {
                LastDbServer = iCmbServers.SelectedText;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Selects the combo entry that equals the server chosen in the search dialog, ignoring
        /// case. Resetting to -1 first makes a re-pick of the current entry still count as a
        /// change, so its list reloads.
        /// </summary>
        private void SelectServerFromSearch()
        {
            try
            {
                lock (iCmbServers)
                {
                    iCmbServers.SelectedIndex = -1;
                    string selected = SearchSelect.SelectedServer.ToLowerInvariant();
                    for (int i = 0; i < iCmbServers.Items.Count; i++)
                    {
                        if (iCmbServers.Items[i].Text.ToLowerInvariant() == selected)
                        {
                            iCmbServers.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets the user choose how to search, then clears servers and databases and starts the
        /// matching search. SearchSelect is created before StartGetInstances so instances that
        /// arrive at once are listed in it, and it is set back to null in finally so later arrivals
        /// no longer go there.
        /// </summary>
        private void btnSearchServer_Click(object sender, EventArgs e)
        {
            using (frmOpenDbSearchServer searchServer = new frmOpenDbSearchServer())
            {
                if (searchServer.ShowDialog(this) != DialogResult.OK)
                    return;

                lock (iCmbServers)
                {
                    ExistingServerInstances.Clear();
                    iCmbServers.Items.Clear();
                }
                dgvDB.Rows.Clear();
                ExistingDatabaseNames.Clear();
                dgvDB.Refresh();

                switch (searchServer.SeachMode)
                {
                    case frmOpenDbSearchServer.SearchModes.IP:
                        SearchSelect = new frmOpenDbSearchSelect();
                        try
                        {
                            searchMode = frmOpenDbSearchServer.SearchModes.IP;
                            SqlBrowserClient.StartGetInstances(searchServer.IPAddress);
                            using (SearchSelect)
                            {
                                if (SearchSelect.ShowDialog(this) == DialogResult.OK)
                                    SelectServerFromSearch();
                            }
                        }
                        catch (Exception ex)
                        {
                            frmErrorBox.ShowDialog(this, ErrorNums.SqlServerSearch, "Mobile Obdario Manager", ex);
                        }
                        finally
                        {
                            SearchSelect = null;
                        }
                        break;

                    case frmOpenDbSearchServer.SearchModes.Manual:
                        // A name with a backslash is added and selected as given; a name without
                        // one is looked up as a host in IP mode, so a single reported instance is
                        // selected automatically.
                        if (searchServer.ServerName.Contains("\\"))
                        {
                            searchMode = frmOpenDbSearchServer.SearchModes.Manual;
                            if (!ExistingServerInstances.Contains(searchServer.ServerName))
                            {
                                ExistingServerInstances.Add(searchServer.ServerName);
                                RwImageComboItem item = iCmbServers.Items.Add(null, searchServer.ServerName, 0);
                                try
                                {
                                    lock (iCmbServers)
                                    {
                                        iCmbServers.SelectedItem = item;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            SearchSelect = new frmOpenDbSearchSelect();
                            try
                            {
                                searchMode = frmOpenDbSearchServer.SearchModes.IP;
                                SqlBrowserClient.StartGetInstances(searchServer.ServerName);
                                using (SearchSelect)
                                {
                                    if (SearchSelect.ShowDialog(this) == DialogResult.OK)
                                        SelectServerFromSearch();
                                }
                            }
                            catch (Exception ex)
                            {
                                frmErrorBox.ShowDialog(this, ErrorNums.SqlServerSearch, "Mobile Obdario Manager", ex);
                            }
                            finally
                            {
                                SearchSelect = null;
                            }
                        }
                        break;

                    case frmOpenDbSearchServer.SearchModes.Auto:
                    default:
                        searchMode = frmOpenDbSearchServer.SearchModes.Auto;
                        SearchSelect = new frmOpenDbSearchSelect();
                        try
                        {
                            SqlBrowserClient.StartGetInstances();
                            using (SearchSelect)
                            {
                                if (SearchSelect.ShowDialog(this) == DialogResult.OK)
                                    SelectServerFromSearch();
                            }
                        }
                        catch (Exception ex)
                        {
                            frmErrorBox.ShowDialog(this, ErrorNums.SqlBrowserStartGetInstances, Application.ProductName, ex);
                        }
                        finally
                        {
                            SearchSelect = null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Open mode needs a server and a selected row. Other modes need a server name and a
        /// non-empty name that is not among the existing ones, compared upper-cased. Example: with
        /// PLANT listed, typing "plant" keeps OK disabled, while "plant2" enables it.
        /// </summary>
        private void EnableBtnOK()
        {
            if (runningAdminType == DbAdminTypes.Open)
            {
                btnOK.Enabled = iCmbServers.SelectedItem != null && dgvDB.SelectedRows.Count > 0;
            }
            else if (SelectedServer.Length > 0 && txtNewDatabase.Text.Length > 0 && !ExistingDatabaseNames.Contains(txtNewDatabase.Text.ToUpper()))
            {
                btnOK.Enabled = iCmbServers.SelectedItem != null;
            }
            else
            {
                btnOK.Enabled = false;
            }
        }

        /// <summary>
        /// presetDatabaseName follows the typed text so it survives a reload of the list.
        /// </summary>
        private void txtNewDatabase_TextChanged(object sender, EventArgs e)
        {
            EnableBtnOK();
            presetDatabaseName = txtNewDatabase.Text;
        }

        /// <summary>
        /// Rejects the listed characters and any invalid file name character with a beep; control
        /// characters below space, such as backspace, pass unchecked.
        /// </summary>
        private void txtNewDatabase_KeyPress(object sender, KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                case '"':
                case '\'':
                case '/':
                case ':':
                case ';':
                case '[':
                case '\\':
                case ']':
                    e.Handled = true;
                    SystemSounds.Beep.Play();
                    break;

                default:
                    if (e.KeyChar < ' ')
                        return;
                    foreach (char invalidChar in Path.GetInvalidFileNameChars())
                    {
                        if (invalidChar == e.KeyChar)
                        {
                            e.Handled = true;
                            SystemSounds.Beep.Play();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// After a successful rename, the list is reloaded by rerunning the selection handler.
        /// </summary>
        private void btnRename_Click(object sender, EventArgs e)
        {
            using (frmOpenDBRename rename = new frmOpenDBRename(iCmbServers.SelectedText, (string)dgvDB.SelectedRows[0].Cells[DBName.Index].Value))
            {
                if (rename.ShowDialog(this) == DialogResult.OK)
                    iCmbServers_SelectedIndexChanged(null, null);
            }
        }

        /// <summary>
        /// After a successful delete, the list is reloaded in the same way.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            using (frmOpenDBDelete delete = new frmOpenDBDelete(iCmbServers.SelectedText, (string)dgvDB.SelectedRows[0].Cells[DBName.Index].Value))
            {
                if (delete.ShowDialog(this) == DialogResult.OK)
                    iCmbServers_SelectedIndexChanged(null, null);
            }
        }

        /// <summary>
        /// Refuses create and save on an old server with a message built from the version name or a
        /// generic label. Otherwise it stores the server, treats Shift+Ctrl as a forced backup and
        /// closes with OK.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (IsOldServer && (runningAdminType == DbAdminTypes.Create || runningAdminType == DbAdminTypes.SaveAs))
            {
                frmErrorBox.ShowDialog(this, ErrorNums.IncompatibleSqlServer, Text,
                    string.Format(Translate("IncompatibleSqlServer", "Der vorliegende {0} ist nicht kompatibel!"), SqlServerVersionName ?? "Sql Server")
                    + "\r\n" + Translate("NeededSqlServer", "Benötigt wird mindestens die Version Microsoft SQL Server 2008.")
                    + "\r\n" + Translate("RecommendSqlServer", "Empfohlen wird Microsoft SQL Server 2014 oder neuer."));
                return;
            }

            LastDbServer = iCmbServers.SelectedText;
            if ((ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control))
                forceBackup = true;

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Saves the size the same way the constructor restored it; errors while saving are ignored
        /// so that closing goes on.
        /// </summary>
        private void frmOpenDB_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (Application.ExecutablePath.ToLowerInvariant().EndsWith("mekmserviceconfig.exe"))
                    MekmSqlSettings.SqlSettings.OpenDbSize = Size;
                else
                    MekmUserSettings.UserSettings.SaveWindowPosition(this);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opening the list starts an automatic search and pumps messages for about 200 ms (10
        /// times 20 ms) so that early answers can be added before the list shows.
        /// </summary>
        private void iCmbServers_DropDown(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                searchMode = frmOpenDbSearchServer.SearchModes.Auto;
                if (SqlBrowserClient != null)
                {
                    SqlBrowserClient.StartGetInstances();
                    for (int i = 0; i < 10; i++)
                    {
                        Thread.Sleep(20);
                        Application.DoEvents();
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Disposing the component container also disposes the timers created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires their events. The grid's columns are the
        /// icon at index 0 and DBName at index 1, which SelectedDB and dgvDB_SelectionChanged read
        /// by index; both status timers tick every 250 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmOpenDB));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanelButtonsRight = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panelCreate = new System.Windows.Forms.Panel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.lblNewDatabaseName = new System.Windows.Forms.Label();
            this.txtNewDatabase = new System.Windows.Forms.TextBox();
            this.chkRemoveTimeStamp = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.btnSearchServer = new System.Windows.Forms.Button();
            this.iCmbServers = new IxleRia.RwImageCombos.RwImageCombo();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblSqlServerVersionName = new System.Windows.Forms.Label();
            this.lblSqlServerFreeSpace = new System.Windows.Forms.Label();
            this.panelError = new System.Windows.Forms.Panel();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.lblError = new System.Windows.Forms.Label();
            this.lblExceptionMessage = new System.Windows.Forms.Label();
            this.btnConnectionHelp = new System.Windows.Forms.Button();
            this.panelConnect = new System.Windows.Forms.Panel();
            this.lblConnect = new System.Windows.Forms.Label();
            this.tmrSearch = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanelButtonsLeft = new System.Windows.Forms.TableLayoutPanel();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnRename = new System.Windows.Forms.Button();
            this.tmrFocusNewDatabaseName = new System.Windows.Forms.Timer(this.components);
            this.tmrFocusDatabaseList = new System.Windows.Forms.Timer(this.components);
            this.tmrSqlServerVersionName = new System.Windows.Forms.Timer(this.components);
            this.tmrSqlServerFreeSpace = new System.Windows.Forms.Timer(this.components);
            this.dgvDB = new RENVATIX.DataGridViewEnter();
            this.colImage = new System.Windows.Forms.DataGridViewImageColumn();
            this.DBName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tableLayoutPanelButtonsRight.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panelCreate.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.panelError.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.panelConnect.SuspendLayout();
            this.tableLayoutPanelButtonsLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDB)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.AutoSize = true;
            this.btnOK.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnOK.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(3, 3);
            this.btnOK.Name = "btnOK";
            this.btnOK.Padding = new System.Windows.Forms.Padding(2);
            this.btnOK.Size = new System.Drawing.Size(73, 27);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "Öffnen";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.AutoSize = true;
            this.btnCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnCancel.Location = new System.Drawing.Point(82, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Padding = new System.Windows.Forms.Padding(2);
            this.btnCancel.Size = new System.Drawing.Size(73, 27);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanelButtonsRight
            // 
            this.tableLayoutPanelButtonsRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanelButtonsRight.AutoSize = true;
            this.tableLayoutPanelButtonsRight.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelButtonsRight.ColumnCount = 2;
            this.tableLayoutPanelButtonsRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelButtonsRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelButtonsRight.Controls.Add(this.btnOK, 0, 0);
            this.tableLayoutPanelButtonsRight.Controls.Add(this.btnCancel, 1, 0);
            this.tableLayoutPanelButtonsRight.Location = new System.Drawing.Point(334, 449);
            this.tableLayoutPanelButtonsRight.Name = "tableLayoutPanelButtonsRight";
            this.tableLayoutPanelButtonsRight.RowCount = 1;
            this.tableLayoutPanelButtonsRight.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelButtonsRight.Size = new System.Drawing.Size(158, 33);
            this.tableLayoutPanelButtonsRight.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(250)))), ((int)(((byte)(250)))));
            this.panel1.Controls.Add(this.tableLayoutPanel1);
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(3);
            this.panel1.Size = new System.Drawing.Size(495, 433);
            this.panel1.TabIndex = 2;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panelCreate, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.dgvDB, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(489, 427);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panelCreate
            // 
            this.panelCreate.AutoSize = true;
            this.panelCreate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelCreate.Controls.Add(this.tableLayoutPanel3);
            this.panelCreate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCreate.Location = new System.Drawing.Point(3, 381);
            this.panelCreate.Name = "panelCreate";
            this.panelCreate.Size = new System.Drawing.Size(483, 43);
            this.panelCreate.TabIndex = 4;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.lblNewDatabaseName, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.txtNewDatabase, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.chkRemoveTimeStamp, 0, 1);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(483, 43);
            this.tableLayoutPanel3.TabIndex = 0;
            // 
            // lblNewDatabaseName
            // 
            this.lblNewDatabaseName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblNewDatabaseName.AutoSize = true;
            this.lblNewDatabaseName.Location = new System.Drawing.Point(2, 5);
            this.lblNewDatabaseName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblNewDatabaseName.Name = "lblNewDatabaseName";
            this.lblNewDatabaseName.Size = new System.Drawing.Size(92, 13);
            this.lblNewDatabaseName.TabIndex = 0;
            this.lblNewDatabaseName.Text = "Neue Datenbank:";
            // 
            // txtNewDatabase
            // 
            this.txtNewDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtNewDatabase.Location = new System.Drawing.Point(98, 2);
            this.txtNewDatabase.Margin = new System.Windows.Forms.Padding(2);
            this.txtNewDatabase.MaxLength = 110;
            this.txtNewDatabase.Name = "txtNewDatabase";
            this.txtNewDatabase.Size = new System.Drawing.Size(383, 20);
            this.txtNewDatabase.TabIndex = 1;
            this.txtNewDatabase.TextChanged += new System.EventHandler(this.txtNewDatabase_TextChanged);
            this.txtNewDatabase.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtNewDatabase_KeyPress);
            // 
            // chkRemoveTimeStamp
            // 
            this.chkRemoveTimeStamp.AutoSize = true;
            this.tableLayoutPanel3.SetColumnSpan(this.chkRemoveTimeStamp, 2);
            this.chkRemoveTimeStamp.Location = new System.Drawing.Point(5, 25);
            this.chkRemoveTimeStamp.Margin = new System.Windows.Forms.Padding(5, 1, 3, 1);
            this.chkRemoveTimeStamp.Name = "chkRemoveTimeStamp";
            this.chkRemoveTimeStamp.Size = new System.Drawing.Size(220, 17);
            this.chkRemoveTimeStamp.TabIndex = 2;
            this.chkRemoveTimeStamp.Text = "Datumsangabe aus Dateiname entfernen";
            this.chkRemoveTimeStamp.UseVisualStyleBackColor = true;
            this.chkRemoveTimeStamp.Visible = false;
            this.chkRemoveTimeStamp.CheckedChanged += new System.EventHandler(this.chkRemoveTimeStamp_CheckedChanged);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.btnSearchServer, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.iCmbServers, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(489, 29);
            this.tableLayoutPanel2.TabIndex = 6;
            // 
            // btnSearchServer
            // 
            this.btnSearchServer.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btnSearchServer.AutoSize = true;
            this.btnSearchServer.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnSearchServer.Location = new System.Drawing.Point(391, 3);
            this.btnSearchServer.Name = "btnSearchServer";
            this.btnSearchServer.Size = new System.Drawing.Size(95, 23);
            this.btnSearchServer.TabIndex = 1;
            this.btnSearchServer.Text = "Server suchen...";
            this.btnSearchServer.UseVisualStyleBackColor = true;
            this.btnSearchServer.Click += new System.EventHandler(this.btnSearchServer_Click);
            // 
            // iCmbServers
            // 
            this.iCmbServers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.iCmbServers.AutoFitImages = false;
            this.iCmbServers.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.iCmbServers.DropDownHeight = 500;
            this.iCmbServers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.iCmbServers.FormattingEnabled = true;
            this.iCmbServers.ImageIndexMember = "";
            this.iCmbServers.ImageList = null;
            this.iCmbServers.ImagePadding = 1;
            this.iCmbServers.IndexMode = false;
            this.iCmbServers.IntegralHeight = false;
            this.iCmbServers.ItemHeight = 18;
            this.iCmbServers.KeyPrefix = "";
            this.iCmbServers.KeyPrefixMember = "";
            this.iCmbServers.KeyPrefixNot = "";
            this.iCmbServers.KeySuffix = "";
            this.iCmbServers.KeySuffixMember = "";
            this.iCmbServers.KeySuffixNot = "";
            this.iCmbServers.Location = new System.Drawing.Point(3, 5);
            this.iCmbServers.Name = "iCmbServers";
            this.iCmbServers.RowMargin = 1;
            this.iCmbServers.Size = new System.Drawing.Size(382, 24);
            this.iCmbServers.TabIndex = 3;
            this.iCmbServers.TextMargin = 1;
            this.iCmbServers.DropDown += new System.EventHandler(this.iCmbServers_DropDown);
            this.iCmbServers.SelectedIndexChanged += new System.EventHandler(this.iCmbServers_SelectedIndexChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.lblSqlServerVersionName);
            this.flowLayoutPanel1.Controls.Add(this.lblSqlServerFreeSpace);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 29);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(212, 12);
            this.flowLayoutPanel1.TabIndex = 8;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // lblSqlServerVersionName
            // 
            this.lblSqlServerVersionName.AutoSize = true;
            this.lblSqlServerVersionName.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSqlServerVersionName.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblSqlServerVersionName.Location = new System.Drawing.Point(3, 0);
            this.lblSqlServerVersionName.Name = "lblSqlServerVersionName";
            this.lblSqlServerVersionName.Size = new System.Drawing.Size(83, 12);
            this.lblSqlServerVersionName.TabIndex = 7;
            this.lblSqlServerVersionName.Text = "~SqlServerVersion";
            // 
            // lblSqlServerFreeSpace
            // 
            this.lblSqlServerFreeSpace.AutoSize = true;
            this.lblSqlServerFreeSpace.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSqlServerFreeSpace.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblSqlServerFreeSpace.Location = new System.Drawing.Point(104, 0);
            this.lblSqlServerFreeSpace.Margin = new System.Windows.Forms.Padding(15, 0, 3, 0);
            this.lblSqlServerFreeSpace.Name = "lblSqlServerFreeSpace";
            this.lblSqlServerFreeSpace.Size = new System.Drawing.Size(105, 12);
            this.lblSqlServerFreeSpace.TabIndex = 8;
            this.lblSqlServerFreeSpace.Text = "~lblSqlServerFreeSpace";
            // 
            // panelError
            // 
            this.panelError.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.panelError.AutoSize = true;
            this.panelError.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelError.BackColor = System.Drawing.Color.Red;
            this.panelError.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelError.Controls.Add(this.tableLayoutPanel5);
            this.panelError.Location = new System.Drawing.Point(196, 391);
            this.panelError.Name = "panelError";
            this.panelError.Size = new System.Drawing.Size(265, 99);
            this.panelError.TabIndex = 3;
            this.panelError.Visible = false;
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.AutoSize = true;
            this.tableLayoutPanel5.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel5.ColumnCount = 1;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel5.Controls.Add(this.lblError, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.lblExceptionMessage, 0, 1);
            this.tableLayoutPanel5.Controls.Add(this.btnConnectionHelp, 0, 2);
            this.tableLayoutPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel5.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 3;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.Size = new System.Drawing.Size(261, 95);
            this.tableLayoutPanel5.TabIndex = 1;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.764706F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError.Location = new System.Drawing.Point(3, 3);
            this.lblError.Margin = new System.Windows.Forms.Padding(3);
            this.lblError.Name = "lblError";
            this.lblError.Padding = new System.Windows.Forms.Padding(6, 10, 6, 10);
            this.lblError.Size = new System.Drawing.Size(255, 33);
            this.lblError.TabIndex = 0;
            this.lblError.Text = "SQL-Server oder Instanz nicht erreichbar!";
            // 
            // lblExceptionMessage
            // 
            this.lblExceptionMessage.AutoSize = true;
            this.lblExceptionMessage.Location = new System.Drawing.Point(3, 39);
            this.lblExceptionMessage.Name = "lblExceptionMessage";
            this.lblExceptionMessage.Padding = new System.Windows.Forms.Padding(6, 0, 6, 10);
            this.lblExceptionMessage.Size = new System.Drawing.Size(54, 23);
            this.lblExceptionMessage.TabIndex = 1;
            this.lblExceptionMessage.Text = "~label1";
            // 
            // btnConnectionHelp
            // 
            this.btnConnectionHelp.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnConnectionHelp.AutoSize = true;
            this.btnConnectionHelp.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnConnectionHelp.Location = new System.Drawing.Point(80, 65);
            this.btnConnectionHelp.MinimumSize = new System.Drawing.Size(100, 0);
            this.btnConnectionHelp.Name = "btnConnectionHelp";
            this.btnConnectionHelp.Padding = new System.Windows.Forms.Padding(2);
            this.btnConnectionHelp.Size = new System.Drawing.Size(100, 27);
            this.btnConnectionHelp.TabIndex = 2;
            this.btnConnectionHelp.Text = "Hilfe...";
            this.btnConnectionHelp.UseVisualStyleBackColor = true;
            this.btnConnectionHelp.Visible = false;
            this.btnConnectionHelp.Click += new System.EventHandler(this.btnConnectionHelp_Click);
            // 
            // panelConnect
            // 
            this.panelConnect.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.panelConnect.AutoSize = true;
            this.panelConnect.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panelConnect.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))));
            this.panelConnect.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelConnect.Controls.Add(this.lblConnect);
            this.panelConnect.Location = new System.Drawing.Point(158, 361);
            this.panelConnect.Name = "panelConnect";
            this.panelConnect.Size = new System.Drawing.Size(201, 45);
            this.panelConnect.TabIndex = 4;
            this.panelConnect.Visible = false;
            // 
            // lblConnect
            // 
            this.lblConnect.AutoSize = true;
            this.lblConnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.764706F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConnect.Location = new System.Drawing.Point(3, 5);
            this.lblConnect.Margin = new System.Windows.Forms.Padding(3);
            this.lblConnect.Name = "lblConnect";
            this.lblConnect.Padding = new System.Windows.Forms.Padding(10);
            this.lblConnect.Size = new System.Drawing.Size(191, 33);
            this.lblConnect.TabIndex = 0;
            this.lblConnect.Text = "Verbindung wird aufgebaut...";
            // 
            // tmrSearch
            // 
            this.tmrSearch.Interval = 10;
            this.tmrSearch.Tick += new System.EventHandler(this.tmrSearch_Tick);
            // 
            // tableLayoutPanelButtonsLeft
            // 
            this.tableLayoutPanelButtonsLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tableLayoutPanelButtonsLeft.AutoSize = true;
            this.tableLayoutPanelButtonsLeft.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelButtonsLeft.ColumnCount = 2;
            this.tableLayoutPanelButtonsLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelButtonsLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelButtonsLeft.Controls.Add(this.btnDelete, 0, 0);
            this.tableLayoutPanelButtonsLeft.Controls.Add(this.btnRename, 1, 0);
            this.tableLayoutPanelButtonsLeft.Location = new System.Drawing.Point(8, 449);
            this.tableLayoutPanelButtonsLeft.Name = "tableLayoutPanelButtonsLeft";
            this.tableLayoutPanelButtonsLeft.RowCount = 1;
            this.tableLayoutPanelButtonsLeft.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelButtonsLeft.Size = new System.Drawing.Size(182, 33);
            this.tableLayoutPanelButtonsLeft.TabIndex = 5;
            // 
            // btnDelete
            // 
            this.btnDelete.AutoSize = true;
            this.btnDelete.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnDelete.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnDelete.Enabled = false;
            this.btnDelete.Location = new System.Drawing.Point(3, 3);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Padding = new System.Windows.Forms.Padding(2);
            this.btnDelete.Size = new System.Drawing.Size(85, 27);
            this.btnDelete.TabIndex = 1;
            this.btnDelete.Text = "Löschen";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnRename
            // 
            this.btnRename.AutoSize = true;
            this.btnRename.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.btnRename.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnRename.Enabled = false;
            this.btnRename.Location = new System.Drawing.Point(94, 3);
            this.btnRename.Name = "btnRename";
            this.btnRename.Padding = new System.Windows.Forms.Padding(2);
            this.btnRename.Size = new System.Drawing.Size(85, 27);
            this.btnRename.TabIndex = 0;
            this.btnRename.Text = "Umbenennen";
            this.btnRename.UseVisualStyleBackColor = true;
            this.btnRename.Click += new System.EventHandler(this.btnRename_Click);
            // 
            // tmrFocusNewDatabaseName
            // 
            this.tmrFocusNewDatabaseName.Tick += new System.EventHandler(this.tmrFocusNewDatabaseName_Tick);
            // 
            // tmrFocusDatabaseList
            // 
            this.tmrFocusDatabaseList.Tick += new System.EventHandler(this.tmrFocusDatabaseList_Tick);
            // 
            // tmrSqlServerVersionName
            // 
            this.tmrSqlServerVersionName.Interval = 250;
            this.tmrSqlServerVersionName.Tick += new System.EventHandler(this.tmrSqlServerVersionName_Tick);
            // 
            // tmrSqlServerFreeSpace
            // 
            this.tmrSqlServerFreeSpace.Interval = 250;
            this.tmrSqlServerFreeSpace.Tick += new System.EventHandler(this.tmrSqlServerFreeSpace_Tick);
            // 
            // dgvDB
            // 
            this.dgvDB.AllowUserToAddRows = false;
            this.dgvDB.AllowUserToDeleteRows = false;
            this.dgvDB.AllowUserToResizeColumns = false;
            this.dgvDB.AllowUserToResizeRows = false;
            this.dgvDB.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgvDB.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgvDB.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvDB.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvDB.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgvDB.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDB.ColumnHeadersVisible = false;
            this.dgvDB.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colImage,
            this.DBName});
            this.dgvDB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDB.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dgvDB.Location = new System.Drawing.Point(3, 42);
            this.dgvDB.Margin = new System.Windows.Forms.Padding(3, 1, 3, 3);
            this.dgvDB.MultiSelect = false;
            this.dgvDB.Name = "dgvDB";
            this.dgvDB.ReadOnly = true;
            this.dgvDB.RowHeadersVisible = false;
            this.dgvDB.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvDB.Size = new System.Drawing.Size(483, 333);
            this.dgvDB.TabIndex = 5;
            this.dgvDB.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvDB_CellDoubleClick);
            this.dgvDB.SelectionChanged += new System.EventHandler(this.dgvDB_SelectionChanged);
            // 
            // colImage
            // 
            this.colImage.HeaderText = "Icon";
            this.colImage.Name = "colImage";
            this.colImage.ReadOnly = true;
            this.colImage.Width = 5;
            // 
            // DBName
            // 
            this.DBName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.DBName.HeaderText = "DBName";
            this.DBName.Name = "DBName";
            this.DBName.ReadOnly = true;
            // 
            // frmOpenDB
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(501, 489);
            this.Controls.Add(this.panelError);
            this.Controls.Add(this.tableLayoutPanelButtonsLeft);
            this.Controls.Add(this.panelConnect);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tableLayoutPanelButtonsRight);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "frmOpenDB";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SQL Datenbank öffnen";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmOpenDB_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmOpenDB_FormClosed);
            this.Load += new System.EventHandler(this.frmOpenDB_Load);
            this.Shown += new System.EventHandler(this.frmOpenDB_Shown);
            this.tableLayoutPanelButtonsRight.ResumeLayout(false);
            this.tableLayoutPanelButtonsRight.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panelCreate.ResumeLayout(false);
            this.panelCreate.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.panelError.ResumeLayout(false);
            this.panelError.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.panelConnect.ResumeLayout(false);
            this.panelConnect.PerformLayout();
            this.tableLayoutPanelButtonsLeft.ResumeLayout(false);
            this.tableLayoutPanelButtonsLeft.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDB)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
