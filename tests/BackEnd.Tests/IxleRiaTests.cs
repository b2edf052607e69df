using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IxleRia.SolreLin;
using Xunit;

public class IxleRiaTests
{
    [Fact]
    public void LicenceFileIsReadAndAForeignCodeIsRefused()
    {
        string file = Path.GetTempFileName();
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
            label.MaximumSize = new Size(60, 0);
            form.Controls.Add(label);
            form.Show();
            label.Text = "Datenbankverbindungskonfigurationsdatei";

            Size size = label.GetPreferredSize(Size.Empty);

            Assert.Equal("Datenbankverbindungskonfigurationsdatei", label.Text);
            Assert.True(size.Height >= 3 * label.Font.Height, "height " + size.Height);
            Assert.True(size.Width <= 60);
        }
    }

    [Fact]
    public void GroupBoxAndImageTabsPaintOnARealHandle()
    {
        using (Form form = new Form())
        using (ImageList images = new ImageList())
        {
            images.Images.Add(new Bitmap(16, 16));
            RwGroupBox group = new RwGroupBox { Text = "Dienst:", Dock = DockStyle.Top, Height = 80 };
            RwImageTabControl tabs = new RwImageTabControl { ImageList = images, Dock = DockStyle.Fill, TabOutsideBackColor = Color.Gray };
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
                }
            }
            tabs.Alignment = TabAlignment.Left;
            tabs.SelectedIndex = 1;
            tabs.Refresh();
        }
    }
}
