using System;
using System.Windows.Forms;
using TorroZo;

namespace RENVATIX
{
    /// <summary>
    /// Renames a product database (on the server "mekm" + the name shown) and ends with OK when
    /// the server has done it.
    /// </summary>
    public class frmOpenDBRename : frmInfoBox
    {
        private readonly string server;
        private readonly string dbName;
        private readonly TextBox txtNewName = new TextBox();

        public frmOpenDBRename(string Server, string DbName)
            : base(null)
        {
            server = Server;
            dbName = DbName;
            Text = Translate("Caption", "Datenbank umbenennen");
            lblText.Text = string.Format(Translate("NewName", "Neuer Name der Datenbank '{0}':"), DbName);
            txtNewName.Width = 300;
            txtNewName.MaxLength = 110;
            txtNewName.Text = DbName;
            content.Controls.Add(txtNewName);
            CancelButton = AddButton("btnCancel", "Abbrechen", DialogResult.Cancel);
            Button ok = AddButton("btnOK", "Umbenennen", DialogResult.None);
            ok.Click += btnOK_Click;
            AcceptButton = ok;
        }

        /// <summary>
        /// A server that a database service offers for another computer reads "HOST::SERVER";
        /// the SQL Server is the part after "::".
        /// </summary>
        internal static string SqlServerOf(string hostServerInstance)
        {
            int pos = hostServerInstance.IndexOf("::", StringComparison.Ordinal);
            return pos < 0 ? hostServerInstance : hostServerInstance.Substring(pos + 2);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string newName = txtNewName.Text.Trim();
            if (newName == "" || newName == dbName)
            {
                return;
            }
            try
            {
                using (LannezoSmo smo = new LannezoSmo(SqlServerOf(server)))
                {
                    smo.RenameDatabase("mekm" + dbName, "mekm" + newName);
                }
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                ShowDialog(this, Text, ex.Message, InfoIcons.Error);
            }
        }
    }
}
