using System;
using System.Drawing;
using System.Windows.Forms;
using TorroZo;

namespace RENVATIX
{
    /// <summary>
    /// Asks before a product database (on the server "mekm" + the name shown) is dropped, and
    /// ends with OK when the server has dropped it.
    /// </summary>
    public class frmOpenDBDelete : frmInfoBox
    {
        private readonly string server;
        private readonly string dbName;

        public frmOpenDBDelete(string Server, string DbName)
            : base(SystemIcons.Warning)
        {
            server = Server;
            dbName = DbName;
            Text = Translate("Caption", "Datenbank löschen");
            lblText.Text = string.Format(Translate("Question", "Soll die Datenbank '{0}' mit allen Daten endgültig gelöscht werden?"), DbName);
            CancelButton = AddButton("btnCancel", "Abbrechen", DialogResult.Cancel);
            AddButton("btnDelete", "Löschen", DialogResult.None).Click += btnDelete_Click;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                using (LannezoSmo smo = new LannezoSmo(frmOpenDBRename.SqlServerOf(server)))
                {
                    smo.DropDatabase("mekm" + dbName);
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
