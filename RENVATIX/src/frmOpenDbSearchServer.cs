using System;
using System.Windows.Forms;

namespace RENVATIX
{
    /// <summary>
    /// Asks how to search for SQL Servers: in the whole network, at one IP address, or by the
    /// name of a computer or SQL Server.
    /// </summary>
    public class frmOpenDbSearchServer : frmInfoBox
    {
        /// <summary>
        /// SeachMode never returns HostName. A name search is reported as Manual.
        /// </summary>
        public enum SearchModes
        {
            Manual,
            Auto,
            IP,
            HostName,
        }

        private readonly RadioButton optAuto = new RadioButton();
        private readonly RadioButton optIP = new RadioButton();
        private readonly RadioButton optManual = new RadioButton();
        private readonly TextBox txtIP = new TextBox();
        private readonly TextBox txtServerName = new TextBox();
        private readonly Button btnOK;

        public frmOpenDbSearchServer()
            : base(null)
        {
            Text = Translate("Caption", "SQL Server suchen");
            lblText.Text = Translate("Info", "Wo soll nach SQL Servern gesucht werden?");
            Add(optAuto, Translate("optAuto", "Im ganzen Netzwerk"), null);
            Add(optIP, Translate("optIP", "Auf dem Computer mit der IP-Adresse:"), txtIP);
            Add(optManual, Translate("optManual", "Auf dem Computer oder SQL Server mit dem Namen:"), txtServerName);
            CancelButton = AddButton("btnCancel", "Abbrechen", DialogResult.Cancel);
            btnOK = AddButton("btnOK", "Suchen", DialogResult.OK);
            AcceptButton = btnOK;
            // This must come after btnOK is assigned, because checking raises Changed, which reads
            // btnOK.
            optAuto.Checked = true;
        }

        private void Add(RadioButton option, string text, TextBox input)
        {
            option.AutoSize = true;
            option.Text = text;
            option.CheckedChanged += Changed;
            content.Controls.Add(option);
            if (input != null)
            {
                input.Width = 300;
                input.Margin = new Padding(20, 0, 3, 6);
                input.TextChanged += Changed;
                // Entering a text box selects its option, so typed input always belongs to the
                // chosen search.
                input.Enter += (sender, e) => option.Checked = true;
                content.Controls.Add(input);
            }
        }

        /// <summary>
        /// OK needs the address or name that the chosen search asks for.
        /// </summary>
        private void Changed(object sender, EventArgs e)
        {
            // Both values are trimmed. For example, an IP search with "  " gives "", which keeps
            // OK disabled. Auto needs no input.
            btnOK.Enabled = optAuto.Checked || (optIP.Checked ? IPAddress : ServerName) != "";
        }

        public SearchModes SeachMode
        {
            // If no option is checked, the result falls back to Auto.
            get { return optIP.Checked ? SearchModes.IP : optManual.Checked ? SearchModes.Manual : SearchModes.Auto; }
        }

        public string IPAddress
        {
            get { return txtIP.Text.Trim(); }
        }

        public string ServerName
        {
            get { return txtServerName.Text.Trim(); }
        }
    }
}
