/*
 * Edits three stored database settings: the list of SQL Server instances, the database to open
 * automatically and the zipped backup transfer flag. The constructor loads the language data,
 * stops early in any second instance, then fills the grid, text box and check box from
 * MekmDatabaseSettings.Settings and shows the state of the local Windows service. The edit
 * handlers set the shared changed flag and enable OK. btnOK_Click writes all three values, saves
 * them and polls MekmSqlBrowserClient for an answer. FormClosing asks to save while changed is set
 * and sends Yes back into btnOK_Click, which clears changed before it closes.
 */
using RENVATIX;
using RENVATIX.Remote.Client;
using RENVATIX.Remote.Server;
using LannezoGlobalException;
using MekmTranslator;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using static RENVATIX.frmInfoBox;
using static RENVATIX.frmQuestionBox;
using static MekmTranslator.MekmLanguages;
using static MekmTranslator.TransForm;
using static MekmTranslator.TransObject;
using static MekmTranslator.TransUserControl;

namespace QuadeVel
{
    public class frmDatabaseConfigMain : TransForm
    {
        private CatchGlobalException catchGlobalException;
        /// <summary>
        /// Created first in the constructor, and its IsFirstInstance decides whether the form gets
        /// any controls or settings at all.
        /// </summary>
        private readonly SingleInstances.SingleInstance singleInstance;
        /// <summary>
        /// Holds the stored form of the auto-open database, "server|database", or empty for none.
        /// OK saves this value, not the text box.
        /// </summary>
        private string autoOpenDatabaseName = "";
        /// <summary>
        /// Set by each edit handler. FormClosing asks to save only while it is true, and OK and
        /// Cancel both clear it before they close the form.
        /// </summary>
        private bool changed = false;
        /// <summary>
        /// Both fonts are built in the constructor from txtDatabaseName.Font and are swapped on the
        /// text box as the placeholder appears and goes.
        /// </summary>
        private Font fontKursiv;
        private Font fontRegular;
        private MekmDatabaseSettings settings;

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private GroupBox groupService;
        private TableLayoutPanel tableLayoutPanel2;
        private PictureBox picServiceState;
        private Label lblServiceState;
        private Label lblVersion;
        private GroupBox groupSQLServer;
        private TableLayoutPanel tableLayoutPanel3;
        private ToolStrip toolStrip1;
        private ToolStripButton btnAdd;
        private ToolStripButton btnRemove;
        private DataGridView dgvSQL;
        private DataGridViewTextBoxColumn colSqlName;
        private TableLayoutPanel tableLayoutOkCancel;
        private Button btnCancel;
        private Button btnOK;
        private Panel panelSql;
        private Panel panel2;
        private GroupBox groupAutoOpenDatabaseName;
        private TableLayoutPanel tableLayoutPanel4;
        private Button btnSelectDatabaseName;
        private Button btnNoDatabaseName;
        private TextBox txtDatabaseName;
        private GroupBox groupBoxBackupRestore;
        private CheckBox chkAllowZipTransfer;

        public frmDatabaseConfigMain()
        {
            // The program name is the executable's file name without its extension, so "X.exe"
            // gives "X".
            MekmTranslator.MekmLanguages.Programname = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            // Translator-Blöcke erzeugen
            if (Debugger.IsAttached)
            {
                // When debugging from a build folder, the language file is taken from the main
                // project's output. Otherwise it sits next to the executable, with the embedded
                // resource passed as well.
                if (Application.StartupPath.EndsWith(@"\bin\Release") ||
                    Application.StartupPath.EndsWith(@"\bin\Release_Light") ||
                    Application.StartupPath.EndsWith(@"\bin\Debug"))
                {
                    // Going up three folders from the build folder, "C:\Work\App\bin\Debug"
                    // resolves to "C:\Work\__LannezoMain\bin\Release\lng.dat".
                    MekmLanguages.Load(Path.GetFullPath(Path.Combine(Application.StartupPath, @"..\..\..\__LannezoMain\bin\Release\lng.dat")));
                }
                else
                {
                    MekmLanguages.Load(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "lng.dat"), Properties.Resources.lng);
                }
            }
            else
            {
                // This is the same load as the second debugger branch, used for a normal start.
                MekmLanguages.Load(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "lng.dat"), Properties.Resources.lng);
            }

            // This must come before InitializeComponent. A later instance returns below before any
            // control, font or setting field is assigned.
            singleInstance = new SingleInstances.SingleInstance(this);
            // Every instance after the first returns here, so InitializeComponent, the exception
            // handler and all settings loading run only in the first instance.
            if (!singleInstance.IsFirstInstance)
            {
                return;
            }

            // Built after the language file is loaded, so the two message texts are looked up with
            // Translate at this point.
            catchGlobalException = new CatchGlobalException("Mobile Obdario Database VI.2", "6.2", Translate("ExitText", "Das Programm muss wegen des folgenden Fehlers beendet werden:"), Translate("ExitProg", "Programm beenden"), false);

            InitializeComponent();

            // Full pre-translation runs only under the debugger from a bin output folder with
            // PreTranslateAll set. In every other case only this form is translated.
            if (Debugger.IsAttached && PreTranslateAll &&
                (Application.StartupPath.EndsWith(@"\bin\Release") ||
                 Application.StartupPath.EndsWith(@"\bin\Release_Light") ||
                 Application.StartupPath.EndsWith(@"\bin\Debug")))
            {
                PreTranslateAllTransObjects();
                this.Translate();
                PreTranslate();
                PreTranslateAllTransUserControls();
                PreTranslateAllTransForms(typeof(frmDatabaseConfigMain));
            }
            else
            {
                this.Translate();
            }

            // Assigned after this.Translate(), so this fixed title replaces both the designer
            // title and anything translation set.
            this.Text = "Mobile Obdario Database VI.2";
            LoadImages();
            // The service state is read once here and is not refreshed while the form stays open.
            ShowServiceState();

            settings = MekmDatabaseSettings.Settings;

            List<string> all = new List<string>();

            bool all_auto = false;
            // SqlInstance is a ';'-separated list. "AUTO", "*" or an empty entry asks for the
            // local instances, and names are uppercased so duplicates are dropped regardless of
            // case. For example, "auto;Srv1\SQL;SRV1\sql" gives all_auto = true and the list
            // ["SRV1\SQL"]. An empty setting also counts as auto.
            foreach (string instance in MekmDatabaseSettings.Settings.SqlInstance.Split(';'))
            {
                string instanceupper = instance.Trim().ToUpper();
                if (instanceupper == "AUTO" || instanceupper == "*" || instanceupper == "")
                {
                    all_auto = true;
                }
                else
                {
                    if (!all.Contains(instanceupper))
                    {
                        all.Add(instanceupper);
                    }
                }
            }

            // The auto marker is resolved into concrete local instances. Marking the form changed
            // lets OK write them back as an explicit list, because SelectedServerInstances never
            // emits "AUTO" or "*".
            if (all_auto)
            {
                // Found instances are compared in the same uppercased form, so a listed "SRV1\SQL"
                // is not added twice. If nothing new turns up, changed stays false and closing
                // without edits keeps the auto marker stored.
                foreach (string instance in RENVATIX.Remote.Client.EnumInstances.GetDataSourcesInternal())
                {
                    string instanceupper = instance.Trim().ToUpper();
                    if (!all.Contains(instanceupper))
                    {
                        changed = true;
                        btnOK.Enabled = true;
                        all.Add(instanceupper);
                    }
                }
            }

            foreach (string instance in all)
            {
                // Rows hold the uppercased names: the stored entries in order, followed by any
                // newly discovered ones.
                dgvSQL.Rows.Add(instance);
            }

            // The italic font marks the translated "none" placeholder, and the regular font marks
            // a real database name.
            fontRegular = new Font(txtDatabaseName.Font, FontStyle.Regular);
            fontKursiv = new Font(txtDatabaseName.Font, FontStyle.Italic);

            autoOpenDatabaseName = MekmDatabaseSettings.Settings.SqlDatabase.Trim();
            if (autoOpenDatabaseName == "")
            {
                txtDatabaseName.Text = Translate("none", "keine");
                txtDatabaseName.Font = fontKursiv;
            }
            else
            {
                // The stored "server|database" form is turned back into the backslash form for
                // display.
                txtDatabaseName.Text = MekmDatabaseSettings.Settings.SqlDatabase.Replace('|', '\\');
                txtDatabaseName.Font = fontRegular;
            }

            // When the stored flag is true, this raises CheckedChanged. The handler then leaves
            // changed false but still enables OK.
            chkAllowZipTransfer.Checked = MekmDatabaseSettings.Settings.ZippedTransfer;
        }

        private void frmDatabaseConfigMain_Shown(object sender, EventArgs e)
        {
            // Adding rows in the constructor can leave a row selected. Clearing the selection here
            // keeps Remove disabled until the user picks a row.
            dgvSQL.ClearSelection();
        }

        /// <summary>
        /// Looks up each text that is otherwise requested only later, from handlers or
        /// ShowServiceState, and discards the results. Each key and default pair must match the
        /// later calls exactly.
        /// </summary>
        private void PreTranslate()
        {
            Translate("ServiceStopped", "Beendet");
            Translate("ServiceNotFound", "Dienst nicht gefunden!");
            Translate("NoResponse", "Keine Antwort vom Database.\n\nDie Änderungen werden erst übernommen,\nwenn der Database neu gestartet wird!");
            Translate("none", "keine");
            Translate("SaveNow", "Änderungen speichern?");
            Translate("NoServers", "Es sind keine SQL Server vorhanden!\nFügen Sie zuerst mindestens einen SQL Server hinzu.");
        }

        /// <summary>
        /// Joins the grid rows with ';' in row order, so rows A and B give "A;B". An empty grid
        /// gives "".
        /// </summary>
        private string SelectedServerInstances
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (DataGridViewRow row in dgvSQL.Rows)
                {
                    // colSqlName is the only column, so cell 0 holds the instance name.
                    sb.Append(row.Cells[0].Value.ToString());
                    sb.Append(";");
                }

                // TrimEnd drops the separator that follows the last row.
                return sb.ToString().TrimEnd(';');
            }
        }

        private void LoadImages()
        {
            // The scaling size is set before the icons are assigned, so the toolbar draws them at
            // DatabaseIcons.IconSize. These bitmaps replace the designer images.
            toolStrip1.ImageScalingSize = DatabaseIcons.IconSize;
            btnAdd.Image = DatabaseIcons.DbNew.ToBitmap();
            btnRemove.Image = DatabaseIcons.DbDelete.ToBitmap();
        }

        private void ShowServiceState()
        {
            const string ServiceNameDefault = "Mobile Obdario Database";
            try
            {
                // Only the service name is given, so this looks at the local machine. An unknown
                // service throws when Status is read, and the outer catch then shows "not found".
                ServiceController sc = new ServiceController(ServiceNameDefault);
                switch (sc.Status)
                {
                    // Every status other than Running, including the pending and paused states, is
                    // shown as stopped.
                    case ServiceControllerStatus.Running:
                        picServiceState.Image = DatabaseIcons.BackTaskRunning.ToBitmap();
                        lblServiceState.Text = sc.DisplayName;
                        break;

                    default:
                        picServiceState.Image = DatabaseIcons.BackTaskStopped.ToBitmap();
                        lblServiceState.Text = Translate("ServiceStopped", "Beendet");
                        break;
                }

                try
                {
                    // The version is read from the local registry and file system, so it can only
                    // be shown when the service runs on this machine.
                    if (sc.MachineName != "" && sc.MachineName != ".")
                    {
                        lblVersion.Text = ""; // Kann die Version auf einem anderen Computer nicht anzeigen!
                    }
                    else
                    {
                        const string KeyName = @"SYSTEM\CurrentControlSet\Services\" + ServiceNameDefault;
                        // A missing key, a missing ImagePath value or an unreadable file throws
                        // here or below, and the inner catch then leaves the version blank.
                        RegistryKey rk = Registry.LocalMachine.OpenSubKey(KeyName);
                        string exe = rk.GetValue("ImagePath").ToString();
                        rk.Close();
                        // ImagePath is often quoted when the path contains spaces. The quotes are
                        // removed so that GetVersionInfo gets a plain file path.
                        exe = exe.Trim('"');

                        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(exe);
                        // Only major.minor is shown, for example "6.2".
                        lblVersion.Text = fvi.ProductMajorPart.ToString() + "." + fvi.ProductMinorPart.ToString();
                    }
                }
                catch
                {
                    lblVersion.Text = "";
                }
            }
            catch
            {
                picServiceState.Image = DatabaseIcons.ServiceNotFound.ToBitmap();
                lblServiceState.Text = Translate("ServiceNotFound", "Dienst nicht gefunden!");
            }
        }

        private void optThisSql_CheckedChanged(object sender, EventArgs e)
        {
            btnRemove.Enabled = (dgvSQL.SelectedRows.Count > 0);
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The dialog offers only the local instances that are not already in the grid. Both
            // sides are uppercased, so the comparison ignores case.
            using (frmAddSqlServer frm = new frmAddSqlServer())
            {
                // local Instanzen vorhanden?
                foreach (string instance in EnumInstances.GetDataSourcesInternal())
                {
                    string instanceupper = instance.Trim().ToUpper();
                    foreach (DataGridViewRow row in dgvSQL.Rows)
                    {
                        if (row.Cells[0].Value.ToString().ToUpper() == instanceupper)
                        {
                            // Blanking the name marks it as already listed, so the check below
                            // skips it.
                            instanceupper = "";
                            break;
                        }
                    }

                    if (instanceupper != "")
                    {
                        frm.AddLocalInstance(instanceupper);
                    }
                }

                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    changed = true;
                    btnOK.Enabled = true;
                    // The dialog's value is added as returned, without the uppercasing or
                    // duplicate check that the constructor applies.
                    dgvSQL.Rows.Add(frm.ServerAndInstance);
                }
            }
        }

        private void dgvSQL_SelectionChanged(object sender, EventArgs e)
        {
            btnRemove.Enabled = (dgvSQL.SelectedRows.Count > 0);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one row can be selected.
            if (dgvSQL.SelectedRows.Count == 1)
            {
                changed = true;
                btnOK.Enabled = true;
                // autoOpenDatabaseName is left as it is, so a chosen database on the removed
                // server stays set.
                dgvSQL.Rows.Remove(dgvSQL.SelectedRows[0]);
            }
        }

        /// <summary>
        /// With the selection cleared on every mouse press, a click that hits no row leaves nothing
        /// selected, and that disables Remove.
        /// </summary>
        private void dgvSQL_MouseDown(object sender, MouseEventArgs e)
        {
            dgvSQL.ClearSelection();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // This is cleared first so that FormClosing does not ask to save what the user just
            // cancelled.
            changed = false;
            Close();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The wait cursor covers the save and the polling loop, which both run on the UI
            // thread.
            Cursor.Current = Cursors.WaitCursor;
            // All three values go into the shared settings object first, and SaveSettings then
            // writes them together.
            MekmDatabaseSettings.Settings.SqlInstance = SelectedServerInstances;
            MekmDatabaseSettings.Settings.SqlDatabase = autoOpenDatabaseName;
            MekmDatabaseSettings.Settings.ZippedTransfer = chkAllowZipTransfer.Checked;
            MekmDatabaseSettings.SaveSettings();

            // This is cleared before the response check so that the Close() calls below do not
            // make FormClosing ask to save again.
            changed = false;

            using (MekmSqlBrowserClient browser = new MekmSqlBrowserClient(this))
            {
                // This starts the check. Instances is polled in the loop below rather than read
                // once.
                browser.TestInstances();

                // This polls up to 10 times at 300 ms, about 3 seconds, and blocks the UI thread.
                // The first non-empty instance list closes the form. Otherwise the settings are
                // already saved, the message appears and the form stays open.
                for (int i = 0; i < 10; i++)
                {
                    if (browser.Instances.Count > 0)
                    {
                        Close();
                        return;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(300);
                    }
                }
            }

            // Reached only when all ten polls saw an empty list. changed is already false, so a
            // later close does not ask to save again.
            frmInfoBox.ShowDialog(this, Text, Translate("NoResponse", "Keine Antwort vom Database.\n\nDie Änderungen werden erst übernommen,\nwenn der Database neu gestartet wird!"), InfoIcons.Error);
        }

        private void btnNoDatabaseName_Click(object sender, EventArgs e)
        {
            // Clearing counts as a change even when no database was set before.
            changed = true;
            btnOK.Enabled = true;
            autoOpenDatabaseName = "";
            txtDatabaseName.Text = Translate("none", "keine");
            txtDatabaseName.Font = fontKursiv;
        }

        private void btnSelectDatabaseName_Click(object sender, EventArgs e)
        {
            // frmOpenDB browses the configured servers, so at least one row is required before a
            // database can be picked.
            if (SelectedServerInstances == "")
            {
                frmInfoBox.ShowDialog(this, btnSelectDatabaseName.Text,
                    Translate("NoServers", "Es sind keine SQL Server vorhanden!\nFügen Sie zuerst mindestens einen SQL Server hinzu."));
                return;
            }

            // The servers are passed as the same ';'-joined string that OK would save, so grid
            // edits not yet saved already apply here.
            using (frmOpenDB frm = new frmOpenDB(SelectedServerInstances, true, null, null))
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    changed = true;
                    btnOK.Enabled = true;
                    // The stored value uses '|' between server and database because the server
                    // part can itself contain '\'. Only the text box shows '\', so
                    // "SRV1\SQL|Kunden" is displayed as "SRV1\SQL\Kunden".
                    autoOpenDatabaseName = frm.SelectedHostServerInstance + "|" + frm.SelectedDB;
                    txtDatabaseName.Text = frm.SelectedHostServerInstance + @"\" + frm.SelectedDB;
                    txtDatabaseName.Font = fontRegular;
                }
            }
        }

        /// <summary>
        /// Cancel aborts the close. Yes runs the full OK path, including the save and the service
        /// check. Any other answer closes without saving.
        /// </summary>
        private void frmDatabaseConfigMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (changed)
            {
                // On Yes, if the service check finds no answer, btnOK_Click shows its message, but
                // e.Cancel stays false and the close goes on.
                DialogResult result = frmQuestionBox.ShowYesNoDialog(this, Text, Translate("SaveNow", "Änderungen speichern?"), QuestionPictures.Question);
                switch (result)
                {
                    case DialogResult.Cancel:
                        e.Cancel = true;
                        break;

                    case DialogResult.Yes:
                        btnOK_Click(null, null);
                        break;
                }
            }
            // Translation entries are written back only when running from a build output folder.
            if (Path.GetDirectoryName(Application.ExecutablePath).EndsWith(@"\bin\Release") ||
                Path.GetDirectoryName(Application.ExecutablePath).EndsWith(@"\bin\Release_Light") ||
                Path.GetDirectoryName(Application.ExecutablePath).EndsWith(@"\bin\Debug"))
            {
                // Runs on every close from such a folder, whatever the answer above, including a
                // close that was cancelled.
                MekmLanguages.Save();
            }
        }

        private void chkAllowZipTransfer_CheckedChanged(object sender, EventArgs e)
        {
            // Loading the stored value is no change.
            if (chkAllowZipTransfer.Checked != MekmDatabaseSettings.Settings.ZippedTransfer)
            {
                changed = true;
            }
            // OK is enabled on any toggle, even a toggle back to the stored value, and changed
            // keeps its earlier state.
            btnOK.Enabled = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a five-row layout in which only the SQL grid row stretches: service state, the
        /// grid with its toolbar, the auto-open database row, the zip check box, then OK and
        /// Cancel. OK and Remove start disabled. The grid is read-only and single-select with
        /// full-row selection, and it allows no user add or delete, so rows change only through the
        /// Add and Remove handlers. Cancel is the form's CancelButton and OK its AcceptButton, so
        /// Escape and Enter reach btnCancel_Click and btnOK_Click.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmDatabaseConfigMain));
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutOkCancel = new TableLayoutPanel();
            btnCancel = new Button();
            btnOK = new Button();
            groupService = new GroupBox();
            tableLayoutPanel2 = new TableLayoutPanel();
            picServiceState = new PictureBox();
            lblServiceState = new Label();
            lblVersion = new Label();
            groupSQLServer = new GroupBox();
            tableLayoutPanel3 = new TableLayoutPanel();
            panelSql = new Panel();
            dgvSQL = new DataGridView();
            colSqlName = new DataGridViewTextBoxColumn();
            panel2 = new Panel();
            toolStrip1 = new ToolStrip();
            btnAdd = new ToolStripButton();
            btnRemove = new ToolStripButton();
            groupAutoOpenDatabaseName = new GroupBox();
            tableLayoutPanel4 = new TableLayoutPanel();
            btnSelectDatabaseName = new Button();
            btnNoDatabaseName = new Button();
            txtDatabaseName = new TextBox();
            groupBoxBackupRestore = new GroupBox();
            chkAllowZipTransfer = new CheckBox();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutOkCancel.SuspendLayout();
            groupService.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            ((ISupportInitialize)picServiceState).BeginInit();
            groupSQLServer.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            panelSql.SuspendLayout();
            ((ISupportInitialize)dgvSQL).BeginInit();
            toolStrip1.SuspendLayout();
            groupAutoOpenDatabaseName.SuspendLayout();
            tableLayoutPanel4.SuspendLayout();
            groupBoxBackupRestore.SuspendLayout();
            SuspendLayout();
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Controls.Add(tableLayoutOkCancel, 0, 4);
            tableLayoutPanel1.Controls.Add(groupService, 0, 0);
            tableLayoutPanel1.Controls.Add(groupSQLServer, 0, 1);
            tableLayoutPanel1.Controls.Add(groupAutoOpenDatabaseName, 0, 2);
            tableLayoutPanel1.Controls.Add(groupBoxBackupRestore, 0, 3);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(6, 3);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.Size = new Size(648, 418);
            tableLayoutPanel1.TabIndex = 0;
            //
            // tableLayoutOkCancel
            //
            tableLayoutOkCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            tableLayoutOkCancel.AutoSize = true;
            tableLayoutOkCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutOkCancel.ColumnCount = 2;
            tableLayoutOkCancel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutOkCancel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutOkCancel.Controls.Add(btnCancel, 1, 0);
            tableLayoutOkCancel.Controls.Add(btnOK, 0, 0);
            tableLayoutOkCancel.Location = new Point(479, 385);
            tableLayoutOkCancel.Margin = new Padding(3, 3, 3, 0);
            tableLayoutOkCancel.Name = "tableLayoutOkCancel";
            tableLayoutOkCancel.RowCount = 1;
            tableLayoutOkCancel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutOkCancel.Size = new Size(166, 33);
            tableLayoutOkCancel.TabIndex = 7;
            //
            // btnCancel
            //
            btnCancel.AutoSize = true;
            btnCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Dock = DockStyle.Fill;
            btnCancel.Location = new Point(86, 3);
            btnCancel.Name = "btnCancel";
            btnCancel.Padding = new Padding(4, 2, 4, 2);
            btnCancel.Size = new Size(77, 27);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "Abbrechen";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            //
            // btnOK
            //
            btnOK.AutoSize = true;
            btnOK.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btnOK.Dock = DockStyle.Fill;
            btnOK.Enabled = false;
            btnOK.Location = new Point(3, 3);
            btnOK.Name = "btnOK";
            btnOK.Padding = new Padding(4, 2, 4, 2);
            btnOK.Size = new Size(77, 27);
            btnOK.TabIndex = 1;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            //
            // groupService
            //
            groupService.AutoSize = true;
            groupService.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            groupService.Controls.Add(tableLayoutPanel2);
            groupService.Dock = DockStyle.Top;
            groupService.Location = new Point(3, 3);
            groupService.Name = "groupService";
            groupService.Padding = new Padding(6, 3, 6, 6);
            groupService.Size = new Size(642, 52);
            groupService.TabIndex = 3;
            groupService.TabStop = false;
            groupService.Text = "Dienst:";
            //
            // tableLayoutPanel2
            //
            tableLayoutPanel2.AutoSize = true;
            tableLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel2.ColumnCount = 4;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.Controls.Add(picServiceState, 0, 0);
            tableLayoutPanel2.Controls.Add(lblServiceState, 1, 0);
            tableLayoutPanel2.Controls.Add(lblVersion, 3, 0);
            tableLayoutPanel2.Dock = DockStyle.Top;
            tableLayoutPanel2.Location = new Point(6, 16);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.Size = new Size(630, 30);
            tableLayoutPanel2.TabIndex = 0;
            //
            // picServiceState
            //
            picServiceState.Anchor = AnchorStyles.Left;
            picServiceState.Location = new Point(3, 3);
            picServiceState.Name = "picServiceState";
            picServiceState.Size = new Size(24, 24);
            picServiceState.TabIndex = 0;
            picServiceState.TabStop = false;
            //
            // lblServiceState
            //
            lblServiceState.Anchor = AnchorStyles.Left;
            lblServiceState.AutoSize = true;
            lblServiceState.Location = new Point(33, 8);
            lblServiceState.Name = "lblServiceState";
            lblServiceState.Size = new Size(75, 13);
            lblServiceState.TabIndex = 1;
            lblServiceState.Text = "~ServiceState";
            //
            // lblVersion
            //
            lblVersion.Anchor = AnchorStyles.Left;
            lblVersion.AutoSize = true;
            lblVersion.Location = new Point(579, 8);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new Size(48, 13);
            lblVersion.TabIndex = 2;
            lblVersion.Text = "~version";
            //
            // groupSQLServer
            //
            groupSQLServer.Controls.Add(tableLayoutPanel3);
            groupSQLServer.Dock = DockStyle.Fill;
            groupSQLServer.Location = new Point(3, 61);
            groupSQLServer.Name = "groupSQLServer";
            groupSQLServer.Padding = new Padding(6, 3, 6, 6);
            groupSQLServer.Size = new Size(642, 213);
            groupSQLServer.TabIndex = 4;
            groupSQLServer.TabStop = false;
            groupSQLServer.Text = "Verwendete SQL Server:";
            //
            // tableLayoutPanel3
            //
            tableLayoutPanel3.ColumnCount = 1;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel3.Controls.Add(panelSql, 0, 0);
            tableLayoutPanel3.Dock = DockStyle.Fill;
            tableLayoutPanel3.Location = new Point(6, 16);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel3.Size = new Size(630, 191);
            tableLayoutPanel3.TabIndex = 0;
            //
            // panelSql
            //
            panelSql.BorderStyle = BorderStyle.FixedSingle;
            panelSql.Controls.Add(dgvSQL);
            panelSql.Controls.Add(panel2);
            panelSql.Controls.Add(toolStrip1);
            panelSql.Dock = DockStyle.Fill;
            panelSql.Location = new Point(3, 3);
            panelSql.Name = "panelSql";
            panelSql.Size = new Size(624, 185);
            panelSql.TabIndex = 4;
            //
            // dgvSQL
            //
            dgvSQL.AllowUserToAddRows = false;
            dgvSQL.AllowUserToDeleteRows = false;
            dgvSQL.BackgroundColor = SystemColors.Control;
            dgvSQL.BorderStyle = BorderStyle.None;
            dgvSQL.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvSQL.ColumnHeadersVisible = false;
            dgvSQL.Columns.AddRange(new DataGridViewColumn[] { colSqlName });
            dgvSQL.Dock = DockStyle.Fill;
            dgvSQL.EditMode = DataGridViewEditMode.EditProgrammatically;
            dgvSQL.Location = new Point(0, 26);
            dgvSQL.Margin = new Padding(24, 0, 0, 0);
            dgvSQL.MultiSelect = false;
            dgvSQL.Name = "dgvSQL";
            dgvSQL.ReadOnly = true;
            dgvSQL.RowHeadersVisible = false;
            dgvSQL.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvSQL.Size = new Size(622, 157);
            dgvSQL.TabIndex = 3;
            dgvSQL.SelectionChanged += new EventHandler(dgvSQL_SelectionChanged);
            dgvSQL.MouseDown += new MouseEventHandler(dgvSQL_MouseDown);
            //
            // colSqlName
            //
            colSqlName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colSqlName.HeaderText = "SQL Server";
            colSqlName.Name = "colSqlName";
            colSqlName.ReadOnly = true;
            //
            // panel2
            //
            panel2.BorderStyle = BorderStyle.FixedSingle;
            panel2.Dock = DockStyle.Top;
            panel2.Location = new Point(0, 25);
            panel2.Name = "panel2";
            panel2.Size = new Size(622, 1);
            panel2.TabIndex = 3;
            //
            // toolStrip1
            //
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.Items.AddRange(new ToolStripItem[] { btnAdd, btnRemove });
            toolStrip1.Location = new Point(0, 0);
            toolStrip1.Margin = new Padding(24, 0, 0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.RenderMode = ToolStripRenderMode.System;
            toolStrip1.ShowItemToolTips = false;
            toolStrip1.Size = new Size(622, 25);
            toolStrip1.TabIndex = 2;
            toolStrip1.Text = "toolStrip1";
            //
            // btnAdd
            //
            btnAdd.Image = (Image)resources.GetObject("btnAdd.Image");
            btnAdd.ImageTransparentColor = Color.Magenta;
            btnAdd.Margin = new Padding(0, 1, 0, 0);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new Size(146, 24);
            btnAdd.Text = "SQL Server hinzufügen";
            btnAdd.Click += new EventHandler(btnAdd_Click);
            //
            // btnRemove
            //
            btnRemove.Enabled = false;
            btnRemove.Image = (Image)resources.GetObject("btnRemove.Image");
            btnRemove.ImageTransparentColor = Color.Magenta;
            btnRemove.Margin = new Padding(12, 1, 0, 0);
            btnRemove.Name = "btnRemove";
            btnRemove.Size = new Size(137, 24);
            btnRemove.Text = "SQL Server entfernen";
            btnRemove.Click += new EventHandler(btnRemove_Click);
            //
            // groupAutoOpenDatabaseName
            //
            groupAutoOpenDatabaseName.AutoSize = true;
            groupAutoOpenDatabaseName.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            groupAutoOpenDatabaseName.Controls.Add(tableLayoutPanel4);
            groupAutoOpenDatabaseName.Dock = DockStyle.Fill;
            groupAutoOpenDatabaseName.Location = new Point(3, 280);
            groupAutoOpenDatabaseName.Name = "groupAutoOpenDatabaseName";
            groupAutoOpenDatabaseName.Padding = new Padding(6, 3, 6, 6);
            groupAutoOpenDatabaseName.Size = new Size(642, 51);
            groupAutoOpenDatabaseName.TabIndex = 8;
            groupAutoOpenDatabaseName.TabStop = false;
            groupAutoOpenDatabaseName.Text = "Diese Datenbank automatisch öffnen:";
            //
            // tableLayoutPanel4
            //
            tableLayoutPanel4.AutoSize = true;
            tableLayoutPanel4.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableLayoutPanel4.ColumnCount = 3;
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.Controls.Add(btnSelectDatabaseName, 1, 0);
            tableLayoutPanel4.Controls.Add(btnNoDatabaseName, 2, 0);
            tableLayoutPanel4.Controls.Add(txtDatabaseName, 0, 0);
            tableLayoutPanel4.Dock = DockStyle.Fill;
            tableLayoutPanel4.Location = new Point(6, 16);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RowCount = 1;
            tableLayoutPanel4.RowStyles.Add(new RowStyle());
            tableLayoutPanel4.Size = new Size(630, 29);
            tableLayoutPanel4.TabIndex = 0;
            //
            // btnSelectDatabaseName
            //
            btnSelectDatabaseName.AutoSize = true;
            btnSelectDatabaseName.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btnSelectDatabaseName.Dock = DockStyle.Fill;
            btnSelectDatabaseName.Location = new Point(573, 3);
            btnSelectDatabaseName.Name = "btnSelectDatabaseName";
            btnSelectDatabaseName.Size = new Size(26, 23);
            btnSelectDatabaseName.TabIndex = 1;
            btnSelectDatabaseName.Text = "...";
            btnSelectDatabaseName.UseVisualStyleBackColor = true;
            btnSelectDatabaseName.Click += new EventHandler(btnSelectDatabaseName_Click);
            //
            // btnNoDatabaseName
            //
            btnNoDatabaseName.AutoSize = true;
            btnNoDatabaseName.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btnNoDatabaseName.Dock = DockStyle.Fill;
            btnNoDatabaseName.Image = Properties.Resources.Delete16;
            btnNoDatabaseName.Location = new Point(605, 3);
            btnNoDatabaseName.Name = "btnNoDatabaseName";
            btnNoDatabaseName.Size = new Size(22, 23);
            btnNoDatabaseName.TabIndex = 2;
            btnNoDatabaseName.UseVisualStyleBackColor = true;
            btnNoDatabaseName.Click += new EventHandler(btnNoDatabaseName_Click);
            //
            // txtDatabaseName
            //
            txtDatabaseName.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            txtDatabaseName.Location = new Point(3, 4);
            txtDatabaseName.Name = "txtDatabaseName";
            txtDatabaseName.ReadOnly = true;
            txtDatabaseName.Size = new Size(564, 20);
            txtDatabaseName.TabIndex = 3;
            //
            // groupBoxBackupRestore
            //
            groupBoxBackupRestore.AutoSize = true;
            groupBoxBackupRestore.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            groupBoxBackupRestore.Controls.Add(chkAllowZipTransfer);
            groupBoxBackupRestore.Dock = DockStyle.Fill;
            groupBoxBackupRestore.Location = new Point(3, 337);
            groupBoxBackupRestore.Name = "groupBoxBackupRestore";
            groupBoxBackupRestore.Padding = new Padding(12, 6, 6, 6);
            groupBoxBackupRestore.Size = new Size(642, 42);
            groupBoxBackupRestore.TabIndex = 9;
            groupBoxBackupRestore.TabStop = false;
            groupBoxBackupRestore.Text = "Backup / Restore:";
            //
            // chkAllowZipTransfer
            //
            chkAllowZipTransfer.AutoSize = true;
            chkAllowZipTransfer.Dock = DockStyle.Fill;
            chkAllowZipTransfer.Location = new Point(12, 19);
            chkAllowZipTransfer.Name = "chkAllowZipTransfer";
            chkAllowZipTransfer.Size = new Size(624, 17);
            chkAllowZipTransfer.TabIndex = 0;
            chkAllowZipTransfer.Text = "Backup-Daten gezippt übertragen (ab Version 2018)";
            chkAllowZipTransfer.UseVisualStyleBackColor = true;
            chkAllowZipTransfer.CheckedChanged += new EventHandler(chkAllowZipTransfer_CheckedChanged);
            //
            // frmDatabaseConfigMain
            //
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(660, 427);
            Controls.Add(tableLayoutPanel1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "frmDatabaseConfigMain";
            Padding = new Padding(6, 3, 6, 6);
            Text = "~Mobile Obdario Database Configurator 2014";
            FormClosing += new FormClosingEventHandler(frmDatabaseConfigMain_FormClosing);
            Shown += new EventHandler(frmDatabaseConfigMain_Shown);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tableLayoutOkCancel.ResumeLayout(false);
            tableLayoutOkCancel.PerformLayout();
            groupService.ResumeLayout(false);
            groupService.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ((ISupportInitialize)picServiceState).EndInit();
            groupSQLServer.ResumeLayout(false);
            tableLayoutPanel3.ResumeLayout(false);
            panelSql.ResumeLayout(false);
            panelSql.PerformLayout();
            ((ISupportInitialize)dgvSQL).EndInit();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            groupAutoOpenDatabaseName.ResumeLayout(false);
            groupAutoOpenDatabaseName.PerformLayout();
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            groupBoxBackupRestore.ResumeLayout(false);
            groupBoxBackupRestore.PerformLayout();
            ResumeLayout(false);
        }
    }
}
