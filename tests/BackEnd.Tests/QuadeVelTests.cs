using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Microsoft.Win32;
using QuadeVel;
using RENVATIX;
using RENVATIX.Remote.Server;
using Xunit;
using static FormDriver;

/// <summary>
/// Every test calls Open, because Dispose expects form to be set.
/// </summary>
public class QuadeVelTests : IDisposable
{
    /// <summary>
    /// Local instances appear in upper case, so expected names use the upper-case machine name.
    /// </summary>
    static readonly string Host = Environment.MachineName.ToUpperInvariant();
    frmDatabaseConfigMain form;

    public QuadeVelTests()
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SqlStandIn.InstancesKey))
        {
            // Registers a local instance so that "auto" and the add dialog have something to list.
            key.SetValue("CFGTEST", "MSSQL15.CFGTEST");
        }
        // No service listens on 19070 until a test starts one.
        ServiceConfig.PointClientAt(19070);
    }

    public void Dispose()
    {
        // The form holds a remoting single-instance object and a global exception catcher. Both
        // are released so the next test's form can set them up again.
        MarshalByRefObject single = Get<MarshalByRefObject>(form, "singleInstance");
        RemotingServices.Disconnect(single);
        ((IDisposable)single).Dispose();
        DetachGlobalHandlers(Get<object>(form, "catchGlobalException"));
        form.Dispose();
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SqlStandIn.InstancesKey))
        {
            key.DeleteValue("CFGTEST");
        }
        Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\MEKM Server", false);
    }

    frmDatabaseConfigMain Open(string sqlInstance, string sqlDatabase)
    {
        ServiceConfig.Write(sqlInstance, sqlDatabase, 19070, "");
        form = new frmDatabaseConfigMain();
        form.Show();
        // Lets the Load and Shown handlers run before the test reads the controls.
        Application.DoEvents();
        return form;
    }

    string[] Servers()
    {
        return Get<DataGridView>(form, "dgvSQL").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
    }

    [Fact]
    public void WindowShowsTheServersOfConfigXmlWithAutoResolved()
    {
        // "srv1\sql" and "SRV1\SQL" collapse into one upper-case entry, and "auto" adds the local
        // instance. The stored "server|database" is shown as "server\database".
        Open("srv1\\sql;auto;SRV1\\SQL", "SRV1\\SQL|Kunden");

        Assert.Equal("Dienst nicht gefunden!", Get<Label>(form, "lblServiceState").Text);
        Assert.Equal(1, Servers().Count(s => s == "SRV1\\SQL"));
        Assert.Contains(Host + "\\CFGTEST", Servers());
        Assert.True(Get<Button>(form, "btnOK").Enabled);
        Assert.Equal("SRV1\\SQL\\Kunden", Get<TextBox>(form, "txtDatabaseName").Text);
    }

    [Fact]
    public void AddedAndRemovedServersAreSavedWithOk()
    {
        Open("SRV1\\SQL;" + Host + "\\CFGTEST", "");

        WhenOpen<frmAddSqlServer>(add =>
        {
            ComboBox servers = Find<ComboBox>(add, c => true);
            // Servers already in the list are not offered again.
            Assert.DoesNotContain(Host + "\\CFGTEST", servers.Items.Cast<string>());
            servers.Text = "NEU\\SQL";
            Click(add, "OK");
        });
        Get<ToolStripButton>(form, "btnAdd").PerformClick();
        Assert.Equal(new[] { "SRV1\\SQL", Host + "\\CFGTEST", "NEU\\SQL" }, Servers());

        DataGridView grid = Get<DataGridView>(form, "dgvSQL");
        grid.CurrentCell = grid.Rows[2].Cells[0];
        Get<ToolStripButton>(form, "btnRemove").PerformClick();
        Get<CheckBox>(form, "chkAllowZipTransfer").Checked = false;

        WhenOpen<frmInfoBox>(box => Click(box, "OK"));
        // With no reachable service, the settings are saved after the info box but the window
        // stays open.
        Get<Button>(form, "btnOK").PerformClick();
        Assert.True(form.Visible);

        // Rereads the saved settings, so the assertions see what OK wrote.
        MekmDatabaseSettings.ResetSettings();
        Assert.Equal("SRV1\\SQL;" + Host + "\\CFGTEST", MekmDatabaseSettings.Settings.SqlInstance);
        Assert.False(MekmDatabaseSettings.Settings.ZippedTransfer);

        MekmSqlBrowserServer service = new MekmSqlBrowserServer(19070);
        try
        {
            // Once the service answers, OK closes the window.
            Get<Button>(form, "btnOK").PerformClick();
            Assert.False(form.Visible);
        }
        finally
        {
            service.Close();
        }
    }

    [Fact]
    public void ClosingWithChangesAsksToSave()
    {
        Open("SRV1\\SQL", "");
        Get<CheckBox>(form, "chkAllowZipTransfer").Checked = false;
        Get<Button>(form, "btnNoDatabaseName").PerformClick();

        // Closing the question without an answer cancels closing. "Nein" closes without saving.
        WhenOpen<frmQuestionBox>(question => question.Close());
        form.Close();
        Assert.True(form.Visible);

        WhenOpen<frmQuestionBox>(question => Click(question, "Nein"));
        form.Close();
        Assert.False(form.Visible);
        MekmDatabaseSettings.ResetSettings();
        Assert.True(MekmDatabaseSettings.Settings.ZippedTransfer);
    }

    [Fact]
    public void ClosingAndSavingWritesConfigXml()
    {
        Open("SRV1\\SQL", "");
        Get<CheckBox>(form, "chkAllowZipTransfer").Checked = false;
        Get<Button>(form, "btnNoDatabaseName").PerformClick();

        WhenOpen<frmQuestionBox>(question =>
        {
            // The info box opens only after "Ja", so its handler is registered inside.
            WhenOpen<frmInfoBox>(box => Click(box, "OK"));
            Click(question, "Ja");
        });
        form.Close();
        Assert.False(form.Visible);
        MekmDatabaseSettings.ResetSettings();
        Assert.False(MekmDatabaseSettings.Settings.ZippedTransfer);
    }

    [Fact]
    public void AutoOpenDatabaseIsChosenOnTheListedServersAndCleared()
    {
        SqlStandIn.UseSqlLogin();
        Open("", "");
        WhenOpen<frmInfoBox>(box => Click(box, "OK"));
        Get<DataGridView>(form, "dgvSQL").Rows.Clear();
        Get<Button>(form, "btnSelectDatabaseName").PerformClick();
        // An empty server list leaves "keine".
        Assert.Equal("keine", Get<TextBox>(form, "txtDatabaseName").Text);

        Get<DataGridView>(form, "dgvSQL").Rows.Add(SqlStandIn.Named);
        using (TorroZo.LannezoSmo smo = new TorroZo.LannezoSmo(SqlStandIn.Named))
        {
            if (SqlStandIn.State.FindDatabase("mekmKunden") == null) smo.CreateDatabase("mekmKunden");
        }
        WhenOpen<frmSqlAuthentification>(auth =>
        {
            Find<TextBox>(auth, t => t.UseSystemPasswordChar).Text = SqlStandIn.Password;
            Click(auth, "OK");
        });
        WhenOpen<frmOpenDB>(open =>
        {
            DataGridView grid = Get<DataGridView>(open, "dgvDB");
            Pump(() => grid.Rows.Cast<DataGridViewRow>().Any(r => (string)r.Cells[1].Value == "Kunden"));
            grid.ClearSelection();
            grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == "Kunden").Selected = true;
            Get<Button>(open, "btnOK").PerformClick();
        });
        Get<Button>(form, "btnSelectDatabaseName").PerformClick();
        Assert.Equal(SqlStandIn.Named + "\\Kunden", Get<TextBox>(form, "txtDatabaseName").Text);
        // The database is kept as "server|database" and shown as "server\database".
        Assert.Equal(SqlStandIn.Named + "|Kunden", Get<string>(form, "autoOpenDatabaseName"));

        Get<Button>(form, "btnNoDatabaseName").PerformClick();
        Assert.Equal("keine", Get<TextBox>(form, "txtDatabaseName").Text);
        // Clearing the choice shows "keine" and stores the empty string.
        Assert.Equal("", Get<string>(form, "autoOpenDatabaseName"));
    }
}

public class SingleInstanceTests
{
    [Fact]
    public void SecondCopyThatCannotReachTheFirstShowsTheErrorOnce()
    {
        // The name of the mutex that a first copy holds.
        string name = Application.ExecutablePath.ToLower().Replace(@"\", "_").Replace("/", "_").Replace(":", "_") + "_" + Environment.UserName;
        using (System.Threading.Mutex first = new System.Threading.Mutex(false, name))
        using (Form main = new Form { Text = "Konfigurator" })
        {
            int errors = 0;
            WhenOpen<frmErrorBox>(box => { errors++; box.Close(); });
            Type type = typeof(frmDatabaseConfigMain).Assembly.GetType("SingleInstances.SingleInstance");
            // Built while another holder owns the mutex, the second copy must show exactly one
            // error.
            using ((IDisposable)Activator.CreateInstance(type, main))
            {
                Assert.Equal(1, errors);
            }
        }
        // Mono names the client channel as the server channel that a later first copy registers.
        foreach (var channel in System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels.OfType<System.Runtime.Remoting.Channels.Ipc.IpcClientChannel>())
        {
            System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(channel);
        }
    }
}
