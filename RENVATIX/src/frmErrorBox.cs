using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENVATIX
{
    /// <summary>
    /// Where an error was met; the number is shown to the user for support.
    /// </summary>
    public enum ErrorNums
    {
        SqlBrowserThreadException = 1,
        SqlBrowserStartGetInstances = 2,
        SqlServerSearch = 3,
        IncompatibleSqlServer = 4,
        InterProzessCommunicationError = 5,
        InterProzessDataConnectionError = 6,
    }

    /// <summary>
    /// An error message with its number and, when there is one, the exception's details.
    /// </summary>
    public class frmErrorBox : frmInfoBox
    {
        internal frmErrorBox(Exception ex)
            : base(SystemIcons.Error)
        {
            // Without an exception, only the message and the number are shown.
            if (ex != null)
            {
                TextBox details = new TextBox();
                details.Multiline = true;
                details.ReadOnly = true;
                details.ScrollBars = ScrollBars.Vertical;
                details.Size = new Size(420, 120);
                // ToString includes the exception type, message, stack trace and inner exceptions.
                details.Text = ex.ToString();
                content.Controls.Add(details);
            }
        }

        public static DialogResult ShowDialog(IWin32Window owner, ErrorNums errorNum, string caption, Exception ex)
        {
            // ex must not be null here, because its Message is read before the box is built.
            return ShowDialog(owner, errorNum, caption, ex.Message, ex);
        }

        public static DialogResult ShowDialog(IWin32Window owner, ErrorNums errorNum, string caption, string text)
        {
            return ShowDialog(owner, errorNum, caption, text, null);
        }

        public static DialogResult ShowDialog(IWin32Window owner, ErrorNums errorNum, string caption, string text, Exception ex)
        {
            using (frmErrorBox box = new frmErrorBox(ex))
            {
                // The single button answers both Enter and Escape.
                box.AcceptButton = box.CancelButton = box.AddButton("btnOK", "OK", DialogResult.OK);
                // Example: text "Fehler" with SqlServerSearch gives "Fehler", a blank line, then
                // "Fehlernummer: 3", untranslated.
                return box.ShowBox(owner, caption, text + "\n\n" + string.Format(box.Translate("ErrorNum", "Fehlernummer: {0}"), (int)errorNum));
            }
        }
    }
}
