using System.Drawing;
using System.Windows.Forms;
using MekmTranslator;

namespace RENVATIX
{
    /// <summary>
    /// The product's message box: a picture, the text with room for fields below it, and the
    /// buttons. The other dialogs of this library are built on it.
    /// </summary>
    public class frmInfoBox : TransForm
    {
        public enum InfoIcons
        {
            Information,
            Warning,
            Error,
        }

        protected readonly FlowLayoutPanel content = new FlowLayoutPanel();
        protected readonly Label lblText = new Label();
        private readonly FlowLayoutPanel buttons = new FlowLayoutPanel();

        protected frmInfoBox(Icon picture)
        {
            // The form is named after its concrete type, so derived boxes can be told apart by
            // name.
            Name = GetType().Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // The form grows and shrinks to fit the layout, so there is no fixed size to keep.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel layout = new TableLayoutPanel();
            layout.AutoSize = true;
            layout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Column 0 holds the picture; column 1 holds the text and added fields, with the
            // buttons beneath.
            layout.ColumnCount = 2;
            layout.RowCount = 2;
            layout.Location = new Point(9, 9);
            layout.Margin = new Padding(9);
            // With a null icon the picture cell stays empty, and the text still sits in column 1.
            if (picture != null)
            {
                layout.Controls.Add(new PictureBox { Image = picture.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(3, 3, 12, 3) }, 0, 0);
            }
            content.AutoSize = true;
            content.FlowDirection = FlowDirection.TopDown;
            content.WrapContents = false;
            lblText.AutoSize = true;
            // Width is capped at 420 and height is left open, so long text wraps onto more lines
            // instead of widening the box.
            lblText.MaximumSize = new Size(420, 0);
            lblText.Margin = new Padding(3, 3, 3, 9);
            content.Controls.Add(lblText);
            layout.Controls.Add(content, 1, 0);
            buttons.AutoSize = true;
            // RightToLeft puts the first button added at the far right.
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.WrapContents = false;
            buttons.Anchor = AnchorStyles.Right;
            layout.Controls.Add(buttons, 1, 1);
            Controls.Add(layout);
        }

        /// <summary>
        /// Buttons line up from the right. A named button's text is translated, a button without
        /// a name shows the text as given.
        /// </summary>
        protected internal Button AddButton(string name, string text, DialogResult result)
        {
            Button button = new Button();
            button.AutoSize = true;
            button.MinimumSize = new Size(80, 0);
            button.Text = name == null ? text : Translate(name, text);
            button.DialogResult = result;
            buttons.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Caption and text come translated from the caller.
        /// </summary>
        protected internal DialogResult ShowBox(IWin32Window owner, string caption, string text)
        {
            Text = caption;
            lblText.Text = text;
            return ShowDialog(owner);
        }

        public static DialogResult ShowDialog(IWin32Window owner, string caption, string text, InfoIcons icon)
        {
            // Any value other than Error or Warning shows the information icon.
            using (frmInfoBox box = new frmInfoBox(icon == InfoIcons.Error ? SystemIcons.Error : icon == InfoIcons.Warning ? SystemIcons.Warning : SystemIcons.Information))
            {
                box.AcceptButton = box.CancelButton = box.AddButton("btnOK", "OK", DialogResult.OK);
                return box.ShowBox(owner, caption, text);
            }
        }

        public static DialogResult ShowDialog(IWin32Window owner, string caption, string text)
        {
            return ShowDialog(owner, caption, text, InfoIcons.Information);
        }
    }
}
