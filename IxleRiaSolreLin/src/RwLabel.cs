/*
 * A Label that does its own word wrapping. The Text setter splits the text into words.
 * GetFormattedText joins them into lines that fit a pixel width, breaks single words wider than
 * that width, and caches the result for the last width. OnPaint and GetPreferredSize both compute
 * the wrapped text first. During OnPaint, the Text getter returns the wrapped text, so the base
 * Label draws it. Changing the text or the font clears the cache.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace IxleRia.SolreLin
{
    public class RwLabel : Label
    {
        /// <summary>
        /// True only while base.OnPaint runs, so the base draws the wrapped text while every other
        /// caller of Text gets the raw text.
        /// </summary>
        private bool painting;

        /// <summary>
        /// Holds the raw text after a Text assignment and the wrapped text once painting or sizing
        /// has run.
        /// </summary>
        private string FormattedText = "";
        private string[] Words = new string[] { "" };
        
        public RwLabel()
        {
        }

        public override string Text
        {
            get { return painting ? FormattedText : base.Text; }
            set
            {
                FormattedText = value;
                lastFormattedWidth = -1;
                // Line breaks are normalised: CRLF and the two-character sequence backslash-n
                // become newlines, one space before a newline is dropped, and a space is then put
                // before each newline. Splitting on spaces therefore starts each new line's first
                // word with the newline. For example, "a b\r\nc" gives the words "a", "b" and
                // "\nc".
                Words = value.Replace("\r\n", "\n").Replace("\\n", "\n").Replace(" \n", "\n").Replace("\n", " \n").Split(' ');
                base.Text = value;
            }
        }

        protected override void OnFontChanged(System.EventArgs e)
        {
            // The wrapping was measured with the old font, so the width cache is cleared.
            lastFormattedWidth = -1;
            base.OnFontChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Wrapping uses the client width minus the horizontal padding.
            FormattedText = GetFormattedText(ClientRectangle.Width - Padding.Horizontal);
            painting = true;
            try
            {
                base.OnPaint(e);
            }
            finally
            {
                painting = false;
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            int maxWidth;
            // The width limit comes from MaximumSize when set, from the label's own client width
            // when it has no parent or sits in a TableLayoutPanel, and otherwise from the parent's
            // width minus both paddings.
            if (MaximumSize.Width > 0)
            {
                maxWidth = MaximumSize.Width - Padding.Horizontal;
            }
            else if (Parent == null || Parent is TableLayoutPanel)
            {
                maxWidth = ClientRectangle.Width - Padding.Horizontal;
            }
            else
            {
                maxWidth = Parent.Width - Parent.Padding.Horizontal - Padding.Horizontal;
            }
            FormattedText = GetFormattedText(maxWidth);

            Size textSize = TextRenderer.MeasureText(FormattedText, Font);

            // When asked with a proposed width of 1 or less, a visible label with a MinimumSize
            // width that is not docked top, bottom or fill reports that minimum width and the text
            // height.
            if (Visible && proposedSize.Width <= 1 && MinimumSize.Width > 1 && Dock != DockStyle.Bottom && Dock != DockStyle.Top && Dock != DockStyle.Fill)
            {
                return new Size(MinimumSize.Width, textSize.Height);
            }
            // One extra pixel of width and two of height are added to the measured size.
            textSize = new Size(textSize.Width + 1, textSize.Height + 2);

            // The width is capped at the limit; an invisible label then reports zero text height.
            if (textSize.Width > maxWidth)
            {
                textSize = new Size(maxWidth, this.Visible ? textSize.Height : 0);
            }
            return textSize + Padding.Size;
        }

        int lastFormattedWidth = -1;
        string lastFormattedText = "";
        private string GetFormattedText(int wrapWidth)
        {

            // A non-positive width returns the current FormattedText unchanged, which is the raw
            // text or the last wrap.
            if (wrapWidth <= 0) return FormattedText;
            // The cache is keyed on width alone; the Text setter and OnFontChanged set
            // lastFormattedWidth to -1 to force a new wrap.
            if (wrapWidth == lastFormattedWidth) return lastFormattedText;
            StringBuilder result = new StringBuilder();
            StringBuilder line = new StringBuilder();
            StringBuilder linetest = new StringBuilder();
            
            using (Graphics g = this.CreateGraphics())
            {
                int extraLines = 0;

                foreach (var word in Words)
                {
                    string w = word;

                    if (linetest.Length > 0) linetest.Append(' ');
                    linetest.Append(w);

                    // The candidate line with this word is measured. If it overflows, the line
                    // built so far is emitted and the word starts a new line.
                    Size s = TextRenderer.MeasureText(g, linetest.ToString(), Font);
                    if (s.Width > wrapWidth)
                    {
                        if (result.Length > 0) result.AppendLine();
                        result.Append(line.ToString());
                        // A word still wider than the limit loses characters from its end until
                        // its prefix fits or one character is left. That prefix is emitted as its
                        // own line, and the loop continues on the rest of the word.
                        while (w.Length > 1)
                        {
                            s = TextRenderer.MeasureText(g, w, Font);
                            if (s.Width <= wrapWidth) break;

                            string shorten = w;
                            do
                            {
                                if (shorten.Length <= 1) break;
                                shorten = shorten.Substring(0, shorten.Length - 1);
                                s = TextRenderer.MeasureText(g, shorten, Font);
                            }
                            while (s.Width > wrapWidth);

                            if (result.Length > 0) result.AppendLine();
                            result.Append(shorten);

                            w = w.Substring(shorten.Length);
                        }
                        // The remaining part of the word starts both the visible line and the line
                        // used for measuring.
                        line.Length = 0;
                        line.Append(w);
                        linetest.Length = 0;
                        linetest.Append(w);
                    }
                    else
                    {
                        if (line.Length > 0) line.Append(' ');
                        line.Append(w);
                    }
                }
                if (line.Length > 0)
                {
                    if (result.Length > 0) result.AppendLine();
                    // One blank line is added for each full wrap width that the last line overflows.
                    // For example, a line 250 pixels wide in a width of 100 gives (249) / 100 = 2
                    // extra lines.
                    extraLines += (TextRenderer.MeasureText(g, line.ToString(), Font).Width - 1) / wrapWidth;
                    result.Append(line.ToString());
                }
                // The blank lines go after the text, so they raise only the measured height.
                for(int i = 0; i < extraLines; i++)
                {
                    result.AppendLine();
                }
            }
            lastFormattedText = result.ToString();
            lastFormattedWidth = wrapWidth;
            return lastFormattedText;
        }
    }
}
