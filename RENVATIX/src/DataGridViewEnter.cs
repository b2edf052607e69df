using System.Windows.Forms;

namespace RENVATIX
{
    /// <summary>
    /// A grid in which Enter clicks the form's accept button instead of moving to the next row.
    /// </summary>
    public class DataGridViewEnter : DataGridView
    {
        protected override bool ProcessDialogKey(Keys keyData)
        {
            return (keyData & Keys.KeyCode) == Keys.Enter && Accept() || base.ProcessDialogKey(keyData);
        }

        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            return e.KeyCode == Keys.Enter && Accept() || base.ProcessDataGridViewKey(e);
        }

        private bool Accept()
        {
            Form form = FindForm();
            if (form == null || form.AcceptButton == null)
            {
                return false;
            }
            form.AcceptButton.PerformClick();
            return true;
        }
    }
}
