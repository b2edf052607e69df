using System;
using System.Threading;
using System.Windows.Forms;
using RENVATIX;

namespace LannezoGlobalException
{
    /// <summary>
    /// Catches the exceptions that nothing else caught, on the UI thread and in the whole
    /// program, shows them with the exit text and ends the program.
    /// </summary>
    public class CatchGlobalException
    {
        private readonly string caption;
        private readonly string exitText;
        private readonly string exitButtonText;
        private readonly bool allowContinue;

        /// <summary>
        /// With AllowContinue the user may also go on after an error on the UI thread.
        /// </summary>
        public CatchGlobalException(string Title, string Version, string ExitText, string ExitButtonText, bool AllowContinue)
        {
            caption = Title + " " + Version;
            exitText = ExitText;
            exitButtonText = ExitButtonText;
            allowContinue = AllowContinue;
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Show(e.Exception, allowContinue);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Show(e.ExceptionObject as Exception, false);
        }

        private void Show(Exception ex, bool canContinue)
        {
            using (frmErrorBox box = new frmErrorBox(ex))
            {
                box.AcceptButton = box.AddButton(null, exitButtonText, DialogResult.Abort);
                if (canContinue)
                {
                    box.CancelButton = box.AddButton("btnContinue", "Weiter", DialogResult.Ignore);
                }
                if (box.ShowBox(null, caption, exitText + "\n\n" + (ex == null ? "" : ex.Message)) == DialogResult.Ignore)
                {
                    return;
                }
            }
            Application.Exit();
        }
    }
}
