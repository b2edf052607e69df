using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LannezoGlobalException;
using IxleRia.RwImageCombos;
using RENVATIX;
using RENVATIX.Remote.Client;
using RENVATIX.Remote.Server;
using TorroZo;
using Xunit;
using static FormDriver;

/// <summary>
/// Each test needs the products "mekm" databases plus "fremd", which has no prefix and must never
/// be listed.
/// </summary>
public class OpenDbTests : IDisposable
{
    public OpenDbTests()
    {
        // The key filter's beeps hold pool threads for seconds under Mono; the dialog reads the
        // server on the pool too.
        System.Threading.ThreadPool.SetMinThreads(32, 32);
        SqlStandIn.UseSqlLogin();
        using (LannezoSmo smo = new LannezoSmo(SqlStandIn.Named))
        {
            // Only missing databases are created, so the constructor is safe to run before every
            // test.
            foreach (string name in new[] { "mekmLager", "mekmKunden", "mekmArchiv", "fremd" })
            {
                if (SqlStandIn.State.FindDatabase(name) == null) smo.CreateDatabase(name);
            }
        }
    }

    public void Dispose()
    {
        // Puts back the SQL login after a test that switched to Windows authentication.
        SqlStandIn.UseSqlLogin();
    }

    /// <summary>
    /// Column 1 shows the names without the "mekm" prefix.
    /// </summary>
    static string[] Listed(frmOpenDB form)
    {
        return Get<DataGridView>(form, "dgvDB").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).ToArray();
    }

    /// <summary>
    /// An unreachable server fails only when the client's connect timeout (15 s) is over.
    /// </summary>
    static frmOpenDB Shown(frmOpenDB form)
    {
        form.Show();
        // The 40-second limit lies above the 15-second connect timeout, so the error panel can
        // appear before the pump gives up.
        Pump(() => Listed(form).Length > 0 || Get<Panel>(form, "panelError").Visible, 40000);
        return form;
    }

    [Fact]
    public void ListsTheProductDatabasesOfTheFirstServerAndOpensTheChosenOne()
    {
        // Servers are separated by ';'. Only the first is read, and the second is never reached.
        using (frmOpenDB form = new frmOpenDB(SqlStandIn.Named + ";OTHER\\SQL", true, "sa", SqlStandIn.Password))
        {
            // ShowDialog blocks, so the handler is registered before it and runs once the dialog
            // is shown.
            WhenOpen<frmOpenDB>(shown =>
            {
                Pump(() => Listed(form).Length > 0);
                // Names are listed sorted and without the prefix.
                Assert.Equal(new[] { "Archiv", "Kunden", "Lager" }, Listed(form).Where(n => n == "Archiv" || n == "Kunden" || n == "Lager"));
                Assert.DoesNotContain("fremd", Listed(form));
                // The version label adds "EXPRESS" for an Express edition.
                Pump(() => Get<Label>(form, "lblSqlServerVersionName").Text == "Microsoft SQL Server 2019 EXPRESS");

                Button ok = Get<Button>(form, "btnOK");
                DataGridView grid = Get<DataGridView>(form, "dgvDB");
                grid.ClearSelection();
                // OK stays disabled while no row is selected.
                Assert.False(ok.Enabled);
                grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == "Kunden").Selected = true;
                Assert.True(ok.Enabled);
                ok.PerformClick();
            });

            Assert.Equal(DialogResult.OK, form.ShowDialog());
            Assert.Equal(SqlStandIn.Named, form.SelectedHostServerInstance);
            Assert.Equal("Kunden", form.SelectedDB);
            // The chosen server is remembered as LastDbServer.
            Assert.Equal(SqlStandIn.Named, form.LastDbServer);
        }
    }

    [Fact]
    public void UnreachableServerShowsTheErrorPanel()
    {
        using (frmOpenDB form = Shown(new frmOpenDB(SqlStandIn.Host + "\\NOSUCH", true, "sa", SqlStandIn.Password)))
        {
            Assert.True(Get<Panel>(form, "panelError").Visible);
            Assert.NotEqual("", Get<Label>(form, "lblExceptionMessage").Text);
            Assert.Empty(Listed(form));
        }
    }

    [Fact]
    public void RefusedWindowsLoginAsksForSqlCredentials()
    {
        string users = Path.GetTempFileName();
        File.WriteAllText(users, "WORKGROUP:tester:secret\n");
        Environment.SetEnvironmentVariable("NTLM_USER_FILE", users);
        MekmSqlSettings.SqlSettings.UseSqlAuthentification = false;
        // With no stored user, "sa" can only come from the authentication dialog.
        MekmSqlSettings.SqlSettings.SqlUserName = "";
        WhenOpen<frmSqlAuthentification>(auth =>
        {
            // Each child control gives its plain text box and then its password box. fields[0] is
            // the user and fields[1] the password.
            TextBox[] fields = auth.Controls.Cast<Control>().SelectMany(c => new[] { Find<TextBox>(c, t => !t.UseSystemPasswordChar), Find<TextBox>(c, t => t.UseSystemPasswordChar) }).ToArray();
            fields[0].Text = "sa";
            fields[1].Text = SqlStandIn.Password;
            Click(auth, "OK");
        });
        using (frmOpenDB form = new frmOpenDB(SqlStandIn.Named, true, null, null))
        {
            form.Show();
            Pump(() => Listed(form).Contains("Kunden"));
            // After the dialog, the settings switch to SQL authentication and keep the user.
            Assert.True(MekmSqlSettings.SqlSettings.IsSqlAuthentification);
            Assert.Equal("sa", MekmSqlSettings.SqlSettings.SqlUserName);
        }
        File.Delete(users);
    }

    [Fact]
    public void RenameAndDeleteChangeTheServersDatabases()
    {
        using (LannezoSmo smo = new LannezoSmo(SqlStandIn.Named))
        {
            smo.CreateDatabase("mekmAlt");
        }
        using (frmOpenDB form = Shown(new frmOpenDB(SqlStandIn.Named, true, "sa", SqlStandIn.Password)))
        {
            DataGridView grid = Get<DataGridView>(form, "dgvDB");
            grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == "Alt").Selected = true;
            // The name is typed without the prefix. On the server it becomes mekmNeu.
            WhenOpen<frmOpenDBRename>(rename =>
            {
                Find<TextBox>(rename, t => true).Text = "Neu";
                Click(rename, "Umbenennen");
            });
            Click(form, "Umbenennen");
            Pump(() => Listed(form).Contains("Neu"));
            Assert.DoesNotContain("Alt", Listed(form));
            Assert.NotNull(SqlStandIn.State.FindDatabase("mekmNeu"));

            grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == "Neu").Selected = true;
            WhenOpen<frmOpenDBDelete>(delete => Click(delete, "Löschen"));
            Click(form, "Löschen");
            // Waits for Kunden as well, so a list still empty during reload does not count as the
            // deletion.
            Pump(() => Listed(form).Contains("Kunden") && !Listed(form).Contains("Neu"));
            Assert.Null(SqlStandIn.State.FindDatabase("mekmNeu"));
        }
    }

    [Fact]
    public void CreateProposesAFreeNameAndRefusesOneInUse()
    {
        // "Kunden.lt" loses its ending. Kunden is taken, so ".1" is added.
        using (frmOpenDB form = Shown(new frmOpenDB(false, true, "sa", SqlStandIn.Password, SqlStandIn.Named, "", frmOpenDB.DbAdminTypes.Create, null, "Kunden.lt")))
        {
            Button ok = Get<Button>(form, "btnOK");
            Pump(() => form.txtNewDatabase.Text == "Kunden.1");
            Assert.True(ok.Enabled);
            // A name in use is refused without regard to case. A name with a space is accepted.
            form.txtNewDatabase.Text = "KUNDEN";
            Assert.False(ok.Enabled);
            form.txtNewDatabase.Text = "Kunden 2025";
            Assert.True(ok.Enabled);

            // '[', ':' and '"' are swallowed by the key filter, and a letter passes.
            foreach (char c in "[:\"")
            {
                KeyPressEventArgs key = new KeyPressEventArgs(c);
                Call(form, "txtNewDatabase_KeyPress", form.txtNewDatabase, key);
                Assert.True(key.Handled, c.ToString());
            }
            KeyPressEventArgs letter = new KeyPressEventArgs('a');
            Call(form, "txtNewDatabase_KeyPress", form.txtNewDatabase, letter);
            Assert.False(letter.Handled);
        }
    }

    [Fact]
    public void PresetNameDropsEndingsAndMovesTheTimestamp()
    {
        using (frmOpenDB form = Shown(new frmOpenDB(false, true, "sa", SqlStandIn.Password, SqlStandIn.Named, "", frmOpenDB.DbAdminTypes.SaveAs, null, "2024-05-01_10-20-30_Lager.sql2019.mekmdb")))
        {
            // "2024-05-01_10-20-30_Lager.sql2019.mekmdb" loses its endings. The leading timestamp
            // moves behind the name without seconds: "Lager_2024-05-01_10-20". StripTimestamp
            // leaves "Lager", which is taken, so it becomes "Lager.1".
            Pump(() => form.txtNewDatabase.Text == "Lager_2024-05-01_10-20");
            form.StripTimestamp = true;
            Assert.Equal("Lager.1", form.txtNewDatabase.Text);
            Call(form, "SetPresetDatabaseName", "Archiv.sql14.0.mekmdb");
            Assert.Equal("Archiv.1", form.txtNewDatabase.Text);
            // An empty preset falls back to "Datenbank".
            Call(form, "SetPresetDatabaseName", "");
            Assert.Equal("Datenbank", form.txtNewDatabase.Text);
        }
    }

    [Fact]
    public void SearchFillsTheServerListThroughTheBrowserClient()
    {
        // Service and client use the same port, 19072.
        ServiceConfig.Write(SqlStandIn.Named, "", 19072, "");
        ServiceConfig.PointClientAt(19072);
        MekmSqlBrowserServer service = new MekmSqlBrowserServer(19072);
        try
        {
            // The product's client raises its events on the thread of the window it is given.
            using (Form main = new Form())
            using (MekmSqlBrowserClient client = new MekmSqlBrowserClient(main))
            {
                main.Show();
                using (frmOpenDB form = Shown(new frmOpenDB(false, true, "sa", SqlStandIn.Password, "", "", frmOpenDB.DbAdminTypes.Open, client, "")))
                {
                    // Without a server in the call, the dialog takes the one the service is
                    // configured with.
                    Assert.Equal(SqlStandIn.Named, form.SelectedHostServerInstance);
                    RwImageCombo servers = Get<RwImageCombo>(form, "iCmbServers");

                    WhenOpen<frmOpenDbSearchServer>(search =>
                    {
                        Find<RadioButton>(search, r => r.Text.Contains("IP-Adresse")).Checked = true;
                        Find<TextBox>(search, t => true).Text = "127.0.0.1";
                        Click(search, "Suchen");
                    });
                    Click(form, "Server suchen...");
                    Pump(() => servers.SelectedText == SqlStandIn.Named);

                    // A search without input lists the servers found, and the first one is chosen.
                    WhenOpen<frmOpenDbSearchServer>(search => Click(search, "Suchen"));
                    WhenOpen<frmOpenDbSearchSelect>(select =>
                    {
                        ListBox found = Find<ListBox>(select, l => true);
                        Pump(() => found.Items.Count > 0);
                        found.SelectedIndex = 0;
                        Click(select, "OK");
                    });
                    Click(form, "Server suchen...");
                    Assert.Equal(SqlStandIn.Named, servers.SelectedText);

                    WhenOpen<frmOpenDbSearchServer>(search =>
                    {
                        Find<RadioButton>(search, r => r.Text.Contains("Namen")).Checked = true;
                        int box = 0;
                        // Picks the second text box, the one for the name.
                        Find<TextBox>(search, t => box++ == 1).Text = "OTHER\\SQL";
                        Click(search, "Suchen");
                    });
                    Click(form, "Server suchen...");
                    Assert.Equal("OTHER\\SQL", servers.SelectedText);
                }
            }
        }
        finally
        {
            service.Close();
            // Runs even when the test fails, so the key does not reach later tests.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\MEKM Server", false);
        }
    }
}

public class CommonDialogTests
{
    class EnterGrid : DataGridViewEnter
    {
        /// <summary>
        /// Exposes the protected key handler to the test.
        /// </summary>
        public bool Key(Keys key) { return ProcessDataGridViewKey(new KeyEventArgs(key)); }
    }

    [Fact]
    public void EnterInTheGridClicksTheAcceptButton()
    {
        using (Form form = new Form())
        {
            int clicks = 0;
            Button accept = new Button();
            accept.Click += (s, e) => clicks++;
            EnterGrid grid = new EnterGrid();
            grid.Columns.Add("Name", "Name");
            grid.Rows.Add("a");
            grid.Rows.Add("b");
            form.Controls.Add(grid);
            form.Controls.Add(accept);
            form.AcceptButton = accept;
            form.Show();

            // Enter is handled by clicking AcceptButton. The current row stays at 0 instead of
            // moving on.
            Assert.True(grid.Key(Keys.Enter));
            Assert.Equal(1, clicks);
            Assert.Equal(0, grid.CurrentCell.RowIndex);
        }
    }

    [Fact]
    public void ErrorOnTheUiThreadShowsTheExitTextAndEndsTheProgram()
    {
        string caption = null, text = null;
        bool ended = false;
        // Application.Run gets its own STA thread, so ending the program ends only this message
        // loop and not the test runner.
        Thread ui = new Thread(() =>
        {
            CatchGlobalException catcher = new CatchGlobalException("Mobile Obdario Database VI.2", "6.2", "Das Programm muss beendet werden:", "Programm beenden", false);
            try
            {
                using (Form form = new Form())
                {
                    bool thrown = false;
                    // Throws only on the first paint, so repainting behind the error box does not
                    // throw again.
                    form.Paint += (s, e) => { if (!thrown) { thrown = true; throw new InvalidOperationException("kaputt"); } };
                    WhenOpen<frmErrorBox>(box =>
                    {
                        caption = box.Text;
                        text = Find<Label>(box, l => l.Text.Contains("kaputt")).Text;
                        Click(box, "Programm beenden");
                    });
                    Application.Run(form);
                    ended = true;
                }
            }
            finally
            {
                // Detached in finally so this handler does not catch errors of later tests.
                DetachGlobalHandlers(catcher);
            }
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();

        // The timeout keeps a stuck message loop from hanging the run.
        Assert.True(ui.Join(30000));
        Assert.True(ended);
        // The caption is the product name, a space and the version. The text is the exit text, a
        // blank line and the exception message.
        Assert.Equal("Mobile Obdario Database VI.2 6.2", caption);
        Assert.Equal("Das Programm muss beendet werden:\n\nkaputt", text);
    }
}
