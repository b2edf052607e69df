using System.Drawing;
using System.Windows.Forms;

namespace RENVATIX
{
    public class frmQuestionBox : frmInfoBox
    {
        public enum QuestionPictures
        {
            Question,
            Warning,
        }

        /// <summary>
        /// Warning shows the warning icon, and any other value shows the question icon. The
        /// constructor is private, so callers use ShowYesNoDialog.
        /// </summary>
        private frmQuestionBox(QuestionPictures picture)
            : base(picture == QuestionPictures.Warning ? SystemIcons.Warning : SystemIcons.Question)
        {
        }

        /// <summary>
        /// Yes or No; closing the box without an answer gives Cancel.
        /// </summary>
        public static DialogResult ShowYesNoDialog(IWin32Window owner, string caption, string text, QuestionPictures picture)
        {
            using (frmQuestionBox box = new frmQuestionBox(picture))
            {
                box.AddButton("btnNo", "Nein", DialogResult.No);
                // Enter answers Yes. No CancelButton is set, so Esc does not answer No.
                box.AcceptButton = box.AddButton("btnYes", "Ja", DialogResult.Yes);
                return box.ShowBox(owner, caption, text);
            }
        }
    }
}
