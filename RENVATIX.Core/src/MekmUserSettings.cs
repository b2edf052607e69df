using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RENVATIX
{
    /// <summary>
    /// Window sizes and positions of this user, kept across runs in the program's application
    /// folder, one form a line: name, x, y, width and height separated by tabs.
    /// </summary>
    public class MekmUserSettings
    {
        private static MekmUserSettings userSettings = null;
        private readonly Dictionary<string, Rectangle> windows = new Dictionary<string, Rectangle>();

        /// <summary>
        /// Loaded from the file on first use and shared afterwards.
        /// </summary>
        public static MekmUserSettings UserSettings
        {
            get
            {
                if (userSettings == null)
                {
                    userSettings = new MekmUserSettings();
                }
                return userSettings;
            }
        }

        private static string FileName => Branding.GetApplicationFolder() + "\\UserSettings.dat";

        public MekmUserSettings()
        {
            if (!File.Exists(FileName)) return;
            foreach (string line in File.ReadAllLines(FileName))
            {
                string[] v = line.Split('\t');
                // Lines without exactly five fields are skipped; a non-numeric field makes
                // int.Parse throw.
                if (v.Length == 5)
                {
                    windows[v[0]] = new Rectangle(int.Parse(v[1]), int.Parse(v[2]), int.Parse(v[3]), int.Parse(v[4]));
                }
            }
        }

        public void RestoreWindowSize(Form form)
        {
            Rectangle bounds;
            if (windows.TryGetValue(form.Name, out bounds))
            {
                // Only the size is restored; the stored position is ignored.
                form.Size = bounds.Size;
            }
        }

        public void SaveWindowPosition(Form form)
        {
            // A maximized or minimized form stores its normal bounds, so it doesn't reopen at
            // full-screen size.
            windows[form.Name] = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, Rectangle> w in windows)
            {
                lines.Add(String.Join("\t", w.Key, w.Value.X, w.Value.Y, w.Value.Width, w.Value.Height));
            }
            // The whole list is rewritten each time, after creating the folder if it is missing.
            Directory.CreateDirectory(Branding.GetApplicationFolder());
            File.WriteAllLines(FileName, lines);
        }
    }
}
