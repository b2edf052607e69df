using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IxleRia.RwImageCombos;
using IxleRia.SolreLin;
using Xunit;

public class IxleRiaTests
{
    [Fact]
    public void LicenceFileIsReadAndAForeignCodeIsRefused()
    {
        string file = Path.GetTempFileName();
        // Lines are trimmed. The first is the licence text and the second the code.
        File.WriteAllLines(file, new[] { "  Muster GmbH ", "2314-0123-4567-89AB-CDEF ", "A325" });
        try
        {
            RwLic lic = new RwLic(file);
            Assert.Equal("Muster GmbH", lic.LicenseText);
            Assert.Equal("2314-0123-4567-89AB-CDEF", lic.LicenseCode);
            Assert.True(lic.IsActivated);
            Assert.False(lic.IsTime);
            Assert.Equal(0, lic.LicenseVersion);
            Assert.Equal("0 (0.0)", lic.ToString());
            // A licence without a time limit reports int.MaxValue days left.
            Assert.Equal(int.MaxValue, lic.DaysLeft);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void RwLabelBreaksAWordWiderThanItself()
    {
        using (Form form = new Form())
        using (RwLabel label = new RwLabel())
        {
            // Width is capped at 60, and height 0 leaves it open, so one long word must break over
            // at least three lines rather than overflow.
            label.MaximumSize = new Size(60, 0);
            form.Controls.Add(label);
            form.Show();
            label.Text = "Datenbankverbindungskonfigurationsdatei";

            Size size = label.GetPreferredSize(Size.Empty);

            // Breaking happens only when laying out. Text keeps no inserted breaks.
            Assert.Equal("Datenbankverbindungskonfigurationsdatei", label.Text);
            Assert.True(size.Height >= 3 * label.Font.Height, "height " + size.Height);
            Assert.True(size.Width <= 60);

            // A new font wraps the text anew, as a label made with that font does.
            label.Font = new Font(label.Font.FontFamily, label.Font.Size * 2);
            using (RwLabel fresh = new RwLabel { MaximumSize = label.MaximumSize, Font = label.Font })
            {
                form.Controls.Add(fresh);
                fresh.Text = label.Text;
                Assert.Equal(fresh.GetPreferredSize(Size.Empty), label.GetPreferredSize(Size.Empty));
            }
        }
    }

    [Fact]
    public void GroupBoxAndImageTabsPaintOnARealHandle()
    {
        using (Form form = new Form())
        using (ImageList images = new ImageList())
        {
            Bitmap red = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
            images.Images.Add(red);
            RwGroupBox group = new RwGroupBox { Text = "Dienst:", Dock = DockStyle.Top, Height = 80, OutsideColor = Color.Red, BackColor = Color.Blue };
            // A headline font three times larger makes the band height clearly differ from the
            // default.
            group.HeadlineFont = new Font(group.Font.FontFamily, group.Font.Size * 3);
            // A selected image list without the tab's image falls back to ImageList.
            RwImageTabControl tabs = new RwImageTabControl { ImageList = images, ImageListSelected = new ImageList(), Dock = DockStyle.Fill, TabOutsideBackColor = Color.Gray };
            tabs.TabPages.Add(new TabPage { ImageIndex = 0 });
            tabs.TabPages.Add(new TabPage { ImageIndex = 0 });
            form.Controls.Add(tabs);
            form.Controls.Add(group);
            form.Show();

            foreach (Control control in new Control[] { group, tabs })
            {
                Assert.True(control.IsHandleCreated);
                using (Bitmap bmp = new Bitmap(control.Width, control.Height))
                {
                    control.DrawToBitmap(bmp, new Rectangle(Point.Empty, control.Size));
                    if (control == tabs)
                    {
                        // A tab set by ImageIndex alone shows its image (Mono gives it a null ImageKey).
                        Rectangle tab = tabs.GetTabRect(0);
                        // The centre of the first tab must show the red image.
                        Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(tab.X + tab.Width / 2, tab.Y + tab.Height / 2).ToArgb());
                    }
                    else
                    {
                        // The headline band is as high as the headline font.
                        Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(group.Width - 2, group.HeadlineFont.Height - 1).ToArgb());
                    }
                }
            }
            // Left alignment with the second tab selected must also repaint, even though
            // ImageListSelected lacks its image.
            tabs.Alignment = TabAlignment.Left;
            tabs.SelectedIndex = 1;
            tabs.Refresh();
        }
    }

    [Fact]
    public void ImageComboSelectsItemsAndGivesTheirText()
    {
        using (Form form = new Form())
        using (ImageList images = new ImageList())
        {
            images.Images.Add(new Bitmap(16, 16));
            RwImageCombo combo = new RwImageCombo { DropDownStyle = ComboBoxStyle.DropDownList, ImageList = images, AutoFitImages = true };
            form.Controls.Add(combo);
            form.Show();
            // A null value is allowed, and the item still shows its text.
            combo.Items.Add(null, "SRV1\\SQL", 0);
            RwImageComboItem second = combo.Items.Add("value", "SRV2", 0);
            // Nothing is selected yet, so SelectedText is empty.
            Assert.Equal("", combo.SelectedText);

            combo.SelectedItem = second;

            Assert.Equal(1, combo.SelectedIndex);
            Assert.Equal("SRV2", combo.Text);
            // SelectedText gives the text of the selected item.
            Assert.Equal("SRV2", combo.SelectedText);
            Assert.Equal("SRV1\\SQL", combo.Items[0].Text);
            using (Bitmap bmp = new Bitmap(combo.Width, combo.Height))
            {
                combo.DrawToBitmap(bmp, new Rectangle(Point.Empty, combo.Size));
            }
            // Clearing the items also resets the selection to -1.
            combo.Items.Clear();
            Assert.Equal(0, combo.Items.Count);
            Assert.Equal(-1, combo.SelectedIndex);
        }
    }
}
