/*
 * A GroupBox that paints itself: a band in OutsideColor above the body, the body in BackColor, the
 * caption on an optional headline background, and, when BorderVisible is on, a frame whose top
 * line breaks around the caption. Unset values fall back in a chain: OutsideColor to the parent's
 * BackColor, HeadlineBackColor to OutsideColor, and HeadlineFont to the control's Font. Each
 * setter calls Invalidate, so the next OnPaint uses the new value. The ShouldSerialize and Reset
 * pairs follow the WinForms designer convention, so unset values are left out of generated code.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IxleRia.SolreLin
{
    public class RwGroupBox : GroupBox
    {
        private Font headlineFont;
        private bool borderVisible;
        private Color headlineBackColor = Color.Empty;
        private Color borderColor = Color.Empty;
        private float borderWidth = 1;

        private Color outsideColor = Color.Empty;
        private Color insideColor = Color.Empty;
        
        public RwGroupBox()
        {
        }

        public Color OutsideColor
        {
            // Color.Empty marks the colour as unset; the parent's BackColor is then used, or
            // Color.Empty when the control has no parent.
            get { return outsideColor == Color.Empty ? Parent?.BackColor ?? Color.Empty : outsideColor; }
            set
            {
                outsideColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The designer writes the colour only when one was set explicitly, because the getter
        /// never returns the raw Empty while a parent exists.
        /// </summary>
        private bool ShouldSerializeOutsideColor()
        {
            return outsideColor != Color.Empty;
        }

        public void ResetOutsideColor()
        {
            outsideColor = Color.Empty;
        }

        public Color HeadlineBackColor
        {
            // With nothing set, this resolves to OutsideColor and then to the parent's back
            // colour, so the caption band blends into the parent.
            get { return headlineBackColor == Color.Empty ? OutsideColor : headlineBackColor; }
            set
            {
                headlineBackColor = value;
                Invalidate();
            }
        }

        private bool ShouldSerializeHeadlineBackColor()
        {
            return headlineBackColor != Color.Empty;
        }

        private void ResetHeadlineBackColor()
        {
            headlineBackColor = Color.Empty;
        }

        public Font HeadlineFont
        {
            // A null field means unset, so the caption follows any later change to Font.
            get { return headlineFont ?? Font; }
            set
            {
                headlineFont = value;
                Invalidate();
            }
        }

        private bool ShouldSerializeHeadlineFont()
        {
            return headlineFont != null;
        }

        private void ResetHeadlineFont()
        {
            headlineFont = null;
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                Invalidate();
            }
        }

        public float BorderWidth
        {
            get { return borderWidth; }
            set
            {
                borderWidth = value;
                Invalidate();
            }
        }

        public bool BorderVisible
        {
            get { return borderVisible; }
            set
            {
                borderVisible = value;
                Invalidate();
            }
        }

        protected override void OnParentBackColorChanged(System.EventArgs e)
        {
            base.OnParentBackColorChanged(e);
            // Only a colour that follows the parent can change here; an explicitly set outside
            // colour needs no repaint.
            if (outsideColor == Color.Empty) Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The caption width sets both the caption background width and the gap left in the top
            // border line.
            int headlineWidth = System.Windows.Forms.TextRenderer.MeasureText(g, Text, HeadlineFont).Width;
            const int HeadlineIndent = 6;
            // Vertical centre of the headline text, where the top border line runs. For example,
            // a headline font 15 pixels high gives Middle 8, a border line at y 7 and a headline
            // band 18 pixels high (Middle * 2 + 2).
            int Middle = HeadlineFont.Height / 2 + 1;
            // With a border, the outside colour covers only the strip above the top line (height
            // Middle). Without one, it covers the whole headline band (Middle * 2 + 2), and the
            // body starts below that band.
            if (BorderVisible)
            {
                using (Brush br = new SolidBrush(OutsideColor))
                {
                    g.FillRectangle(br, 0, 0, Width, Middle);
                }
                using (Brush br = new SolidBrush(BackColor))
                {
                    g.FillRectangle(br, 0, Middle, Width, Height - Middle);
                }
            }
            else
            {
                using (Brush br = new SolidBrush(OutsideColor))
                {
                    g.FillRectangle(br, 0, 0, Width, Middle * 2 + 2);
                }
                using (Brush br = new SolidBrush(BackColor))
                {
                    g.FillRectangle(br, 0, Middle * 2 + 2, Width, Height - (Middle * 2 + 2));
                }
            }
            // This is Empty only when the headline colour and outside colour are unset and no
            // parent supplies a colour, or the parent's own colour is Empty.
            if (HeadlineBackColor != Color.Empty)
            {
                using (Brush br = new SolidBrush(HeadlineBackColor))
                {
                    // Text is indented by HeadlineIndent when the border is shown, so it interrupts
                    // the top line rather than touching the corner.
                    if (BorderVisible)
                    {
                        g.FillRectangle(br, HeadlineIndent, 0, headlineWidth, Middle * 2 + 2);
                    }
                    else
                    {
                        g.FillRectangle(br, 0, 0, headlineWidth, Middle * 2 + 2);
                    }
                }
            }

            if (BorderVisible)
            {
                System.Windows.Forms.TextRenderer.DrawText(g, Text, HeadlineFont, new Point(HeadlineIndent, 0), ForeColor);
            }
            else
            {
                System.Windows.Forms.TextRenderer.DrawText(g, Text, HeadlineFont, new Point(0, 0), ForeColor);
            }

            if (BorderVisible)
            {
                // An unset border colour draws in light grey (220, 220, 220).
                using (Pen pen = new Pen(BorderColor == Color.Empty ? Color.FromArgb(220, 220, 220) : BorderColor))
                {
                    pen.Width = BorderWidth;
                    g.DrawLine(pen, 0, Middle - 1, 0, Height - 1);
                    g.DrawLine(pen, 0, Height - 1, Width - 1, Height - 1);
                    g.DrawLine(pen, 0, Middle - 1, HeadlineIndent - 1, Middle - 1);
                    // The top line resumes after the caption. For example, with Middle 8, indent 6
                    // and a caption 40 pixels wide, the left piece runs from x 0 to 5 and this
                    // piece from x 46 to Width - 2, both at y 7.
                    g.DrawLine(pen, HeadlineIndent + headlineWidth, Middle - 1, Width - 2, Middle - 1);
                    g.DrawLine(pen, Width - 1, Middle - 1, Width - 1, Height - 1);
                }
            }
        }
    }
}
