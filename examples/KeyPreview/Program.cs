using System;
using System.IO;
using System.Windows.Forms;
using MekmTranslator;

namespace Examples
{
    /// <summary>
    /// KeyPreview.exe [language]: a window whose TransUserControlKeyPreview lists each key it
    /// previews; digits are suppressed, so they don't reach the text box. Its texts come from
    /// lng.dat in the language given (German by default).
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            MekmLanguages.LanguageID = args.Length > 0 ? args[0] : "de";
            MekmLanguages.Load(Path.Combine(Application.StartupPath, "lng.dat"));
            Application.EnableVisualStyles();
            Application.ThreadException += (s, e) => Console.WriteLine(e.Exception.GetType().Name + ": " + e.Exception.Message);
            Application.Run(new frmKeyPreview());
        }
    }

    class frmKeyPreview : TransForm
    {
        public frmKeyPreview()
        {
            Text = "Tastenvorschau";
            ListBox lstKeys = new ListBox { Dock = DockStyle.Fill };
            TextBox txtInput = new TextBox { Name = "txtInput", Dock = DockStyle.Top };
            Label lblInfo = new Label { Name = "lblInfo", Text = "Ziffern werden nicht in das Textfeld übernommen.", Dock = DockStyle.Top };
            TransUserControlKeyPreview preview = new TransUserControlKeyPreview { Dock = DockStyle.Fill };
            preview.Controls.Add(lstKeys);
            preview.Controls.Add(txtInput);
            preview.Controls.Add(lblInfo);
            preview.KeyDownPreview += (s, e) =>
            {
                e.SuppressKeyPress = e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9;
                lstKeys.Items.Insert(0, string.Format(Translate("Key", "Taste {0}"), e.KeyData) + (e.SuppressKeyPress ? " " + Translate("Suppressed", "(unterdrückt)") : ""));
            };
            Controls.Add(preview);
            Translate();
        }
    }
}
