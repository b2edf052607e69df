using System;
using System.Windows.Forms;
using RENVATIX;

namespace QuadeVel
{
  /// <summary>
  /// Asks for a SQL Server as SERVER or SERVER\INSTANCE; the local instances not yet in use are
  /// offered in the list.
  /// </summary>
  public class frmAddSqlServer : frmInfoBox
  {
    private readonly ComboBox cmbServer = new ComboBox();
    private readonly Button btnOK;

    public frmAddSqlServer()
      : base(null)
    {
      Text = Translate("Caption", "SQL Server hinzufügen");
      lblText.Text = Translate("Info", "SQL Server und Instanz (z. B. SERVER\\SQLEXPRESS):");
      cmbServer.Width = 300;
      cmbServer.TextChanged += (sender, e) => btnOK.Enabled = ServerAndInstance != "";
      content.Controls.Add(cmbServer);
      CancelButton = AddButton("btnCancel", "Abbrechen", DialogResult.Cancel);
      btnOK = AddButton("btnOK", "OK", DialogResult.OK);
      btnOK.Enabled = false;
      AcceptButton = btnOK;
    }

    public void AddLocalInstance(string instance)
    {
      cmbServer.Items.Add(instance);
      if (cmbServer.Items.Count == 1)
      {
        cmbServer.SelectedIndex = 0;
      }
    }

    public string ServerAndInstance
    {
      get { return cmbServer.Text.Trim(); }
    }
  }
}
