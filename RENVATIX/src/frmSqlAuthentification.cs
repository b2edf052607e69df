using System.Drawing;
using System.Windows.Forms;

namespace RENVATIX
{
    /// <summary>
    /// Asks the SQL Server user name and password; OK keeps them in MekmSqlSettings.
    /// </summary>
    public class frmSqlAuthentification : frmInfoBox
    {
        private readonly TextBox txtUserName = new TextBox();
        private readonly TextBox txtPassword = new TextBox();

        public frmSqlAuthentification()
            : base(null)
        {
            Text = Translate("Caption", "SQL Server-Authentifizierung");
            lblText.Text = Translate("Info", "Anmeldung am SQL Server mit einem SQL Server-Benutzer:");
            content.Controls.Add(new Label { AutoSize = true, Text = Translate("UserName", "Benutzername:") });
            txtUserName.Width = 300;
            // The saved user name is prefilled, but the password never is.
            txtUserName.Text = MekmSqlSettings.SqlSettings.SqlUserName;
            content.Controls.Add(txtUserName);
            content.Controls.Add(new Label { AutoSize = true, Text = Translate("Password", "Kennwort:") });
            txtPassword.Width = 300;
            txtPassword.UseSystemPasswordChar = true;
            content.Controls.Add(txtPassword);

            CancelButton = AddButton("btnCancel", "Abbrechen", DialogResult.Cancel);
            Button ok = AddButton("btnOK", "OK", DialogResult.OK);
            // Settings change only when OK is clicked, so Cancel or closing keeps the old values.
            ok.Click += (sender, e) =>
            {
                MekmSqlSettings.SqlSettings.SqlUserName = txtUserName.Text.Trim();
                // The password is stored exactly as typed, without trimming, unlike the user name.
                MekmSqlSettings.SqlSettings.SqlPassword = txtPassword.Text;
            };
            AcceptButton = ok;
            // Focus goes to the password when a user name is already filled in.
            ActiveControl = txtUserName.Text == "" ? txtUserName : txtPassword;
        }
    }
}
