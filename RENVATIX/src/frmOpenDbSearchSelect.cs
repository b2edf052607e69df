using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENVATIX
{
    /// <summary>
    /// Lists the SQL Servers that a search finds while it runs; OK takes the selected one.
    /// </summary>
    public class frmOpenDbSearchSelect : frmInfoBox
    {
        private readonly ListBox lstServers = new ListBox();
        private readonly Button btnOK;

        public frmOpenDbSearchSelect()
            : base(null)
        {
            Text = Translate("Caption", "SQL Server auswählen");
            lblText.Text = Translate("Info", "Gefundene SQL Server:");
            lstServers.Size = new Size(300, 150);
            // OK stays disabled until an entry is selected and is disabled again whenever the
            // selection is cleared.
            lstServers.SelectedIndexChanged += (sender, e) => btnOK.Enabled = lstServers.SelectedIndex >= 0;
            // A double-click on empty space leaves no selection, so it closes the dialog only when
            // a server is selected.
            lstServers.DoubleClick += (sender, e) => { if (lstServers.SelectedIndex >= 0) DialogResult = DialogResult.OK; };
            content.Controls.Add(lstServers);
            CancelButton = AddButton("btnCancel", "Abbrechen", DialogResult.Cancel);
            btnOK = AddButton("btnOK", "OK", DialogResult.OK);
            btnOK.Enabled = false;
            AcceptButton = btnOK;
        }

        public void AddServer(string server)
        {
            // Adding a name that is already listed does nothing, so repeated reports show once.
            if (!lstServers.Items.Contains(server))
            {
                lstServers.Items.Add(server);
            }
        }

        public string SelectedServer
        {
            // Returns "" rather than null when nothing is selected.
            get { return lstServers.SelectedIndex >= 0 ? (string)lstServers.SelectedItem : ""; }
        }
    }
}
