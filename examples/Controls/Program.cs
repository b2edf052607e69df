using System;
using System.Drawing;
using System.Windows.Forms;
using IxleRia.RwImageCombos;
using IxleRia.SolreLin;

namespace Examples
{
    /// <summary>
    /// Controls.exe: one window with the IxleRia controls. Controls.exe licence file: what RwLic
    /// reads from that licence file.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for its COM-based parts, such as the
        /// clipboard and common dialogs.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Only exactly two arguments with "licence" first print the licence. Any other
            // arguments open the window.
            if (args.Length == 2 && args[0] == "licence")
            {
                try
                {
                    RwLic lic = new RwLic(args[1]);
                    Console.WriteLine("Text: " + lic.LicenseText);
                    Console.WriteLine("Code: " + lic.LicenseCode);
                    Console.WriteLine("Reseller: " + lic.IsReseller + ", smart: " + lic.IsSmart + ", time: " + lic.IsTime + ", activated: " + lic.IsActivated);
                    // This program labels a licence version of 0 as refused.
                    Console.WriteLine("Version: " + lic.LicenseVersion + (lic.LicenseVersion == 0 ? " (refused)" : ""));
                    Console.WriteLine("Licence: " + lic + ", days left: " + lic.DaysLeft);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
                }
                return;
            }

            // Must run before the first control is created, or those controls keep the unstyled
            // look.
            Application.EnableVisualStyles();
            // The ImageList scales every image to ImageSize. Square draws 24 x 24, so the images
            // are not resized.
            ImageList images = new ImageList { ImageSize = new Size(24, 24) };
            images.Images.Add(Square(Color.SteelBlue));
            // The second tab finds this image by the key "db", and the second combo item finds it
            // by index 1.
            images.Images.Add("db", Square(Color.SeaGreen));

            // Height 0 in MaximumSize leaves the height free, so the text wraps at 150 px and the
            // label grows taller.
            RwLabel label = new RwLabel { Dock = DockStyle.Top, MaximumSize = new Size(150, 0), AutoSize = true };
            label.Text = "Datenbankverbindungskonfigurationsdatei wird gelesen";
            RwGroupBox group = new RwGroupBox { Text = "Dienst:", Dock = DockStyle.Top, Height = 110 };
            group.Controls.Add(label);

            RwImageCombo combo = new RwImageCombo { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, ImageList = images, AutoFitImages = true };
            combo.Items.Add(null, Environment.MachineName + "\\MEKMTEST", 0);
            combo.Items.Add(null, Environment.MachineName + "\\SQLEXPRESS", 1);
            combo.Items.Add(null, "SRV1::SQL", 0);
            combo.SelectedIndexChanged += (s, e) => group.Text = "Dienst: " + combo.SelectedText;

            RwImageTabControl tabs = new RwImageTabControl { Dock = DockStyle.Fill, ImageList = images };
            tabs.TabPages.Add(new TabPage { ImageIndex = 0, ToolTipText = "ImageIndex" });
            tabs.TabPages.Add(new TabPage { ImageKey = "db", ToolTipText = "ImageKey" });
            tabs.TabPages[0].Controls.Add(new Label { Text = "Seite 1", AutoSize = true });
            tabs.TabPages[1].Controls.Add(new Label { Text = "Seite 2", AutoSize = true });

            Form form = new Form { Text = "IxleRia", ClientSize = new Size(320, 300) };
            // Docking lays out the last-added control first. The group takes the top edge, the
            // combo goes below it, and the tabs, added first, fill what remains.
            form.Controls.Add(tabs);
            form.Controls.Add(combo);
            form.Controls.Add(group);
            Application.Run(form);
        }

        static Bitmap Square(Color color)
        {
            Bitmap bmp = new Bitmap(24, 24);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(color);
            }
            return bmp;
        }
    }
}
