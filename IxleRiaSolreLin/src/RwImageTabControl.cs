/*
 * A tab control that owner-draws each tab as a centred image and fills the page area with its own
 * panel colour. Each colour property keeps a matching SolidBrush: the setter disposes the old
 * brush and makes a new one, and Dispose releases them all. Mouse events track the hovered tab.
 * When both a preferred and a minimum item size are set, OnResize picks an ItemSize between them
 * to fit the strip. OnPaint fills the panel, then passes each tab to DrawTabHorizontal or
 * DrawTabVertical, which take the selected tab's image from ImageListSelected, shift images 2
 * pixels by state, and draw unselected images in grey when there is no selected list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

#pragma warning disable CA1416
namespace IxleRia.SolreLin
{
    public class RwImageTabControl : RwTabControl
    {
        private Color panelBackColor = Color.Empty;
        private Color tabOutsideBackColor = Color.Empty;
        private Color tabBackColorSelected = Color.Empty;
        private Color tabBackColor = Color.Empty;
        /// <summary>
        /// True when LicenseManager reports design-time use at the moment the control is
        /// constructed.
        /// </summary>
        private bool designMode;
        /// <summary>
        /// Index of the tab under the mouse, or -1 for none. OnMouseMove sets it, OnMouseLeave
        /// clears it, and painting reads it to choose the hover offset.
        /// </summary>
        int hoverTab = -1;
        /// <summary>
        /// Optional second image list for the selected tab. While it is set, unselected tabs are
        /// drawn in colour instead of grey.
        /// </summary>
        private ImageList imageListSelected;
        /// <summary>
        /// Each brush mirrors its colour field and is owned by this control. tabOutsideBackBrush is
        /// null while TabOutsideBackColor is Empty, and OnPaintBackground treats null as "use the
        /// base background".
        /// </summary>
        private Brush panelBackBrush;
        private Brush tabOutsideBackBrush;
        private Brush tabBackBrushSelected;
        private Brush tabBackBrush;

        /// <summary>
        /// Both stay null until assigned; OnResize only resizes tabs when both have values.
        /// </summary>
        private Size? minItemSize = null;
        private Size? preferedItemSize = null;
        /// <summary>
        /// Set while OnResize changes ItemSize, so a resize raised inside that change does not
        /// start the calculation again.
        /// </summary>
        private bool reentrance = false;

        public RwImageTabControl()
        {
            // Owner draw with fixed sizing gives every tab the same ItemSize and leaves the
            // drawing to OnPaint; 32 by 32 is the starting size.
            DrawMode = TabDrawMode.OwnerDrawFixed;
            SizeMode = TabSizeMode.Fixed;
            ItemSize = new Size(32, 32);

            // Assigned to the fields; their brushes are made below, before the first paint.
            tabBackColorSelected = Color.White;
            tabBackColor = Color.LightGray;

            // The outside colour field is still Empty at this point, so the brush starts as null
            // and the base background is painted until a colour is set.
            if (tabOutsideBackColor != Color.Empty)
            {
                tabOutsideBackBrush = new SolidBrush(tabOutsideBackColor);
            }
            else
            {
                tabOutsideBackBrush = null;
            }

            tabBackBrushSelected = new SolidBrush(TabBackColorSelected);
            tabBackBrush = new SolidBrush(TabBackColor);
            // PanelBackColor has not been assigned yet, so this brush uses Color.Empty until the
            // property is set.
            panelBackBrush = new SolidBrush(PanelBackColor);

            // UserPaint routes all drawing through OnPaint and OnPaintBackground. DoubleBuffer
            // with AllPaintingInWmPaint paints off-screen in a single pass, and ResizeRedraw
            // repaints the whole control when its size changes.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            designMode = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
        }

        protected override void Dispose(bool disposing)
        {
            // Each brush is nulled after disposal, so a second Dispose call skips it.
            base.Dispose(disposing);
            if (tabOutsideBackBrush != null)
            {
                tabOutsideBackBrush.Dispose();
                tabOutsideBackBrush = null;
            }
            if (tabBackBrush != null)
            {
                tabBackBrush.Dispose();
                tabBackBrush = null;
            }
            if (tabBackBrushSelected != null)
            {
                tabBackBrushSelected.Dispose();
                tabBackBrushSelected = null;
            }
            if (panelBackBrush != null)
            {
                panelBackBrush.Dispose();
                panelBackBrush = null;
            }
        }

        public ImageList ImageListSelected
        {
            get { return imageListSelected; }
            set { imageListSelected = value; }
        }

        public Color TabOutsideBackColor
        {
            get { return tabOutsideBackColor; }
            set
            {
                tabOutsideBackColor = value;

                // The old brush is released before the field is replaced, so each colour change
                // leaves only one live brush.
                if (tabOutsideBackBrush != null) tabOutsideBackBrush.Dispose();

                // Setting Empty removes the brush, which returns background painting to the base
                // class.
                if (tabOutsideBackColor != Color.Empty)
                {
                    tabOutsideBackBrush = new SolidBrush(tabOutsideBackColor);
                }
                else
                {
                    tabOutsideBackBrush = null;
                }
            }
        }

        public Color TabBackColorSelected
        {
            get { return tabBackColorSelected; }
            set
            {
                tabBackColorSelected = value;

                if (tabBackBrushSelected != null) tabBackBrushSelected.Dispose();

                // Unlike the outside colour, Empty still produces a brush here, so this field is
                // never null after construction.
                tabBackBrushSelected = new SolidBrush(tabBackColorSelected);
            }
        }

        public Color TabBackColor
        {
            get { return tabBackColor; }
            set
            {
                tabBackColor = value;

                if (tabBackBrush != null) tabBackBrush.Dispose();

                tabBackBrush = new SolidBrush(tabBackColor);
            }
        }

        public Color PanelBackColor
        {
            get { return panelBackColor; }
            set
            {
                panelBackColor = value;

                if (panelBackBrush != null) panelBackBrush.Dispose();

                panelBackBrush = new SolidBrush(panelBackColor);
            }
        }

        public Size PreferedItemSize
        {
            // When unset, this reports the current ItemSize and leaves OnResize inactive.
            get { return preferedItemSize ?? ItemSize; }
            set { preferedItemSize = value; }
        }

        public Size MinItemSize
        {
            get { return minItemSize ?? ItemSize; }
            set { minItemSize = value; }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // A repaint happens only if a tab was highlighted, so leaving an empty area does not
            // redraw.
            if (hoverTab != -1)
            {
                hoverTab = -1;
                Invalidate();
            }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int previousHoverTab = hoverTab;
            hoverTab = -1;
            // The first tab whose rectangle holds the pointer becomes the hover tab. A repaint
            // follows only when that tab changes, so moving within one tab draws nothing.
            for (int i = 0; i < TabCount; i++)
            {
                if (GetTabRect(i).Contains(e.Location))
                {
                    hoverTab = i;
                    break;
                }
            }
            if (previousHoverTab != hoverTab) Invalidate();
            base.OnMouseMove(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // Tabs are resized only when both sizes are set and no resize is already in progress.
            if (preferedItemSize != null && minItemSize != null && !reentrance)
            {
                reentrance = true;
                try
                {
                    // The strip length is shared among one more than the tab count. For example,
                    // with Width 400, 3 tabs, preferred width 120 and minimum 60: count is 4, 410
                    // < 480 and 390 > 240, so the width is 390 / 4 = 97 with the preferred height.
                    // With Width 500 the preferred size fits (510 ≥ 480); with Width 250 the
                    // minimum is used (240 ≤ 240).
                    int count = TabCount + 1;
                    Size idealTabSize;
                    switch (Alignment)
                    {
                        case TabAlignment.Left:
                        case TabAlignment.Right:
                            // Left and right tabs stack down the side, so Height is the length
                            // checked against the item width.
                            if (Height + 10 >= count * preferedItemSize.Value.Width)
                            {
                                idealTabSize = preferedItemSize.Value;
                            }
                            else if (Height - 10 <= count * minItemSize.Value.Width)
                            {
                                idealTabSize = minItemSize.Value;
                            }
                            else
                            {
                                idealTabSize = new Size((Height - 10) / count, preferedItemSize.Value.Height);
                            }
                            break;
                        default:
                            if (Width + 10 >= count * preferedItemSize.Value.Width)
                            {
                                idealTabSize = preferedItemSize.Value;
                            }
                            else if (Width - 10 <= count * minItemSize.Value.Width)
                            {
                                idealTabSize = minItemSize.Value;
                            }
                            else
                            {
                                idealTabSize = new Size((Width - 10) / count, preferedItemSize.Value.Height);
                            }
                            break;
                    }
                    // ItemSize is assigned only when the size changes, which avoids a layout pass
                    // when nothing changed.
                    if (ItemSize.Width != idealTabSize.Width || ItemSize.Height != idealTabSize.Height)
                    {
                        ItemSize = idealTabSize;
                    }
                }
                finally
                {
                    // The flag is cleared even if setting ItemSize throws, so later resizes still
                    // work.
                    reentrance = false;
                }
            }
            base.OnResize(e);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // A set outside colour fills only the clip area being repainted, instead of calling
            // the base background.
            if (tabOutsideBackBrush != null)
            {
                pevent.Graphics.FillRectangle(tabOutsideBackBrush, pevent.ClipRectangle);
            }
            else
            {
                base.OnPaintBackground(pevent);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Base painting runs first, so the panel and tabs are drawn over it.
            base.OnPaint(e);

            Graphics g = e.Graphics;

            if (TabPages.Count > 0)
            {
                Rectangle r;
                // If reading the selected page or its bounds throws, the first page's bounds are
                // used instead.
                try
                {
                    if (SelectedIndex >= 0 && SelectedIndex < TabPages.Count)
                    {
                        r = TabPages[SelectedIndex].Bounds;
                    }
                    else
                    {
                        r = TabPages[0].Bounds;
                    }
                }
                catch
                {
                    r = TabPages[0].Bounds;
                }

                // Page bounds more than 2 pixels from the left and top edges are grown toward the
                // tab strip. For example, a Top page at (4, 36, 200, 100) is inflated to (0, 34,
                // 208, 104), and its height then becomes 107.
                if (r.Left > 2 && r.Top > 2)
                {
                    switch (Alignment)
                    {
                        case TabAlignment.Left:
                            r.Inflate(2, 4);
                            r.X += 2;
                            break;
                        case TabAlignment.Right:
                            r.Inflate(2, 4);
                            r.X -= 2;
                            break;
                        case TabAlignment.Top:
                            r.Inflate(4, 2);
                            r.Height += 3;
                            break;
                        case TabAlignment.Bottom:
                            r.Inflate(4, 2);
                            r.Y -= 2;
                            break;
                    }
                }

                // The panel is filled before the tabs so the tab backgrounds and images are drawn
                // on top of it.
                g.FillRectangle(panelBackBrush, r);

                for (int i = 0; i <= TabCount - 1; i++)
                {
                    TabPage tabPage = TabPages[i];
                    Rectangle bounds = GetTabRect(i);

                    switch (Alignment)
                    {
                        case TabAlignment.Left:
                        case TabAlignment.Right:
                            DrawTabVertical(g, tabPage, bounds, i, i == SelectedIndex, i == hoverTab);
                            break;
                        default:
                            DrawTabHorizontal(g, tabPage, bounds, i, i == SelectedIndex, i == hoverTab);
                            break;
                    }
                }
            }
            else
            {
                // With no pages, the display area is filled with the selected-tab colour.
                g.FillRectangle(tabBackBrushSelected, DisplayRectangle);
            }
        }

        private void DrawTabHorizontal(Graphics g, TabPage tabPage, Rectangle bounds, int index, bool selected, bool hover)
        {
            // Only the selected tab gets its own background; other tabs show whatever was painted
            // beneath them.
            if (selected) g.FillRectangle(tabBackBrushSelected, bounds);

            if (ImageList != null)
            {
                Image image = null;

                // For the selected tab, a non-empty ImageKey replaces any image found by index. A
                // key or index that ImageListSelected lacks falls back to ImageList.
                if (selected && imageListSelected != null)
                {
                    if (tabPage.ImageIndex != -1)
                    {
                        // An index beyond the selected list's count gives null, so the main list's
                        // image at that index is used.
                        image = (tabPage.ImageIndex < ImageListSelected.Images.Count ? ImageListSelected.Images[tabPage.ImageIndex] : null) ?? ImageList.Images[tabPage.ImageIndex];
                    }

                    if (!string.IsNullOrEmpty(tabPage.ImageKey))
                    {
                        image = ImageListSelected.Images[tabPage.ImageKey] ?? ImageList.Images[tabPage.ImageKey];
                    }
                }
                else
                {
                    if (tabPage.ImageIndex != -1)
                    {
                        image = ImageList.Images[tabPage.ImageIndex];
                    }

                    if (!string.IsNullOrEmpty(tabPage.ImageKey))
                    {
                        image = ImageList.Images[tabPage.ImageKey];
                    }
                }

                if (image != null)
                {
                    // The image is centred in the tab rectangle, then moved 2 pixels down for Top
                    // alignment.
                    var ix = bounds.X + (bounds.Width - image.Width) / 2;
                    var iy = bounds.Y + (bounds.Height - image.Height) / 2;
                    switch (Alignment)
                    {
                        case TabAlignment.Top:
                            iy += 2;
                            break;
                        case TabAlignment.Left:
                            ix += 2;
                            break;
                    }
#pragma warning disable CA1416
                    // dy is 2 for Top and -2 for Bottom; the Top and Bottom cases below apply it
                    // with opposite signs.
                    var dy = 0;
                    if (Alignment == TabAlignment.Top)
                    {
                        dy = 2;
                    }
                    else
                    {
                        dy = -2;
                    }
                    // The colour path covers the selected tab and every tab once a selected list
                    // exists. dy flips only for a tab that is neither selected nor hovered. Traced
                    // through: Top selected gives iy + 2, Top idle gives iy - 2; Bottom selected
                    // gives iy - (-2) = iy + 2, Bottom idle gives iy - 2. So on both sides,
                    // selected or hovered images sit 2 pixels lower and idle ones 2 pixels higher.
                    if (selected || imageListSelected != null)
                    {
                        if (!selected && !hover) dy *= -1;
                        switch (Alignment)
                        {
                            case TabAlignment.Top:
                                g.DrawImage(image, ix, iy + dy);
                                break;
                            case TabAlignment.Bottom:
                                g.DrawImage(image, ix, iy - dy);
                                break;
                        }
                    }
                    else
                    {
                        // The grey path covers only unselected tabs when no selected list is set.
                        // A hovered tab keeps dy, and an idle tab flips it.
                        if (!hover) dy *= -1;
                        // Each output red, green and blue is the same weighted sum of the input
                        // channels (0.299, 0.587, 0.114), which gives a grey image while alpha
                        // passes through unchanged.
                        var clr = new float[][]
                                {
                                new float[] {.299f, .299f, .299f, 0, 0},
                                new float[] {.587f, .587f, .587f, 0, 0},
                                new float[] {.114f, .114f, .114f, 0, 0},
                                new float[] {0,     0,     0,     1, 0},
                                new float[] {0,     0,     0,     0, 1},
                                };
#pragma warning restore CA1416

                        // The ImageAttributes instance holds the grey matrix and is disposed after
                        // this single draw.
                        using (ImageAttributes attr = new ImageAttributes())
                        {
                            attr.SetColorMatrix(new ColorMatrix(clr));
                            switch (Alignment)
                            {
                                case TabAlignment.Top:
                                    g.DrawImage(image, new Rectangle(ix, iy + dy, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attr);
                                    break;
                                case TabAlignment.Bottom:
                                    g.DrawImage(image, new Rectangle(ix, iy - dy, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attr);
                                    break;
                                default:
                                    g.DrawImage(image, new Rectangle(ix + dy, iy, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attr);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private void DrawTabVertical(Graphics g, TabPage tabPage, Rectangle bounds, int index, bool selected, bool hover)
        {
            if (selected) g.FillRectangle(tabBackBrushSelected, bounds);

            if (ImageList != null)
            {
                Image image = null;

                if (selected && imageListSelected != null)
                {
                    if (tabPage.ImageIndex != -1)
                    {
                        // The selected-tab lookup matches the horizontal case: the key overrides
                        // the index, and a missing entry falls back to ImageList.
                        image = (tabPage.ImageIndex < ImageListSelected.Images.Count ? ImageListSelected.Images[tabPage.ImageIndex] : null) ?? ImageList.Images[tabPage.ImageIndex];
                    }

                    if (!string.IsNullOrEmpty(tabPage.ImageKey))
                    {
                        image = ImageListSelected.Images[tabPage.ImageKey] ?? ImageList.Images[tabPage.ImageKey];
                    }
                }
                else
                {
                    if (tabPage.ImageIndex != -1)
                    {
                        image = ImageList.Images[tabPage.ImageIndex];
                    }

                    if (!string.IsNullOrEmpty(tabPage.ImageKey))
                    {
                        image = ImageList.Images[tabPage.ImageKey];
                    }
                }

                if (image != null)
                {
                    var ix = bounds.X + (bounds.Width - image.Width) / 2;
                    var iy = bounds.Y + (bounds.Height - image.Height) / 2;
                    switch (Alignment)
                    {
                        case TabAlignment.Top:
                            iy += 2;
                            break;
                        case TabAlignment.Left:
                            ix += 2;
                            break;
                    }
                    // dx is 2 for Left and -2 for Right. Left adds it and Right subtracts it, so
                    // on either side selected or hovered images move 2 pixels right and idle ones
                    // 2 pixels left.
                    var dx = 0;
                    if (Alignment == TabAlignment.Left)
                    {
                        dx = 2;
                    }
                    else
                    {
                        dx = -2;
                    }
                    // As in the horizontal case, dx flips only for a tab that is neither selected
                    // nor hovered.
                    if (selected || imageListSelected != null)
                    {
                        if (!selected && !hover) dx *= -1;
                        switch (Alignment)
                        {
                            case TabAlignment.Left:
                                g.DrawImage(image, ix + dx, iy);
                                break;
                            case TabAlignment.Right:
                                g.DrawImage(image, ix - dx, iy);
                                break;
                        }
                    }
                    else
                    {
                        // In the grey path, a hovered tab keeps the offset and an idle tab flips
                        // it.
                        if (!hover) dx *= -1;

                        var clr = new float[][]
                                {
                                new float[] {.299f, .299f, .299f, 0, 0},
                                new float[] {.587f, .587f, .587f, 0, 0},
                                new float[] {.114f, .114f, .114f, 0, 0},
                                new float[] {0,     0,     0,     1, 0},
                                new float[] {0,     0,     0,     0, 1},
                                };

                        using (ImageAttributes attr = new ImageAttributes())
                        {
                            attr.SetColorMatrix(new ColorMatrix(clr));
                            switch (Alignment)
                            {
                                case TabAlignment.Right:
                                    g.DrawImage(image, new Rectangle(ix - dx, iy, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attr);
                                    break;
                                default:
                                    g.DrawImage(image, new Rectangle(ix + dx, iy, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attr);
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
#pragma warning restore CA1416
