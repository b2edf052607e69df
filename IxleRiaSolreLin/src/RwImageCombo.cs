using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace IxleRia.RwImageCombos
{
    /// <summary>
    /// One entry of a RwImageCombo: a value, the text shown and the index of its image.
    /// </summary>
    public class RwImageComboItem
    {
        public object Value;
        public string Text;
        public int ImageIndex;

        public RwImageComboItem(object value, string text, int imageIndex)
        {
            Value = value;
            Text = text;
            ImageIndex = imageIndex;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class RwImageComboItemCollection : IEnumerable
    {
        private readonly ComboBox.ObjectCollection items;

        internal RwImageComboItemCollection(ComboBox.ObjectCollection items)
        {
            this.items = items;
        }

        public RwImageComboItem this[int index]
        {
            get { return (RwImageComboItem)items[index]; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public RwImageComboItem Add(object value, string text, int imageIndex)
        {
            RwImageComboItem item = new RwImageComboItem(value, text, imageIndex);
            items.Add(item);
            return item;
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// Owner-drawn combo box whose items show an image from ImageList before their text.
    /// </summary>
    public class RwImageCombo : ComboBox
    {
        private readonly RwImageComboItemCollection items;

        public RwImageCombo()
        {
            DrawMode = DrawMode.OwnerDrawVariable;
            items = new RwImageComboItemCollection(base.Items);
        }

        public new RwImageComboItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// The text of the selected item; the list is not editable, so there is no selected part
        /// of an edit text.
        /// </summary>
        public new string SelectedText
        {
            get { return SelectedIndex >= 0 ? items[SelectedIndex].Text : ""; }
        }

        public ImageList ImageList { get; set; }

        /// <summary>
        /// Scales each image to the height of its row instead of drawing it at its own size.
        /// </summary>
        public bool AutoFitImages { get; set; }

        /// <summary>
        /// Pixels around the image, between the image and the text, and above and below a row.
        /// </summary>
        public int ImagePadding { get; set; } = 1;
        public int TextMargin { get; set; } = 1;
        public int RowMargin { get; set; } = 1;

        // Set by the designer for data-bound lists; the items that callers add here do not use them.
        public bool IndexMode { get; set; }
        public string ImageIndexMember { get; set; } = "";
        public string KeyPrefix { get; set; } = "";
        public string KeyPrefixMember { get; set; } = "";
        public string KeyPrefixNot { get; set; } = "";
        public string KeySuffix { get; set; } = "";
        public string KeySuffixMember { get; set; } = "";
        public string KeySuffixNot { get; set; } = "";

        private int ImageHeight
        {
            get { return ImageList == null ? 0 : ImageList.ImageSize.Height; }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            e.ItemHeight = Math.Max(ImageHeight + 2 * ImagePadding, Font.Height) + 2 * RowMargin;
            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < items.Count)
            {
                RwImageComboItem item = items[e.Index];
                Rectangle row = Rectangle.Inflate(e.Bounds, 0, -RowMargin);
                int x = row.Left + ImagePadding;
                if (ImageList != null && item.ImageIndex >= 0 && item.ImageIndex < ImageList.Images.Count)
                {
                    Size size = AutoFitImages ? new Size(row.Height - 2 * ImagePadding, row.Height - 2 * ImagePadding) : ImageList.ImageSize;
                    e.Graphics.DrawImage(ImageList.Images[item.ImageIndex], new Rectangle(x, row.Top + (row.Height - size.Height) / 2, size.Width, size.Height));
                    x += size.Width + ImagePadding;
                }
                Rectangle text = new Rectangle(x + TextMargin, row.Top, Math.Max(0, row.Right - x - TextMargin), row.Height);
                TextRenderer.DrawText(e.Graphics, item.Text, e.Font, text, e.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
