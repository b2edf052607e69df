/*
 * Loads the .ico files embedded as manifest resources under the "RENVATIX.Icons." prefix and hands
 * them out at one shared square size, caching each Icon by its short name. GetIcon fills the cache
 * lazily, while setting IconHeight disposes every cached icon and reloads all matching resources
 * at the new size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RENVATIX
{
    public static class SqlFormIcons
    {
        static Dictionary<String, Icon> iconCache = new Dictionary<string, Icon>();
        const string iconPath = "RENVATIX.Icons.";
        /// <summary>
        /// Used as both width and height when an icon is loaded.
        /// </summary>
        static int iconHeight = 24;

        private static Icon GetIcon(string name)
        {
            // A cache hit returns the same Icon instance to every caller.
            if (iconCache.ContainsKey(name))
                return iconCache[name];
            else
            {
                Icon icon = new Icon(typeof(SqlFormIcons).Assembly.GetManifestResourceStream(iconPath + name + ".ico"), iconHeight, iconHeight);
                iconCache.Add(name, icon);
                return icon;
            }
        }

        private static void PreloadIcons()
        {
            iconCache.Clear();
            // The 4 is the length of ".ico". A resource named "RENVATIX.Icons.DB.ico" is 21 chars, so
            // n is 19 and Substring(15, 2) yields "DB".
            int n = iconPath.Length + 4;
            foreach (string iconId in typeof(SqlFormIcons).Assembly.GetManifestResourceNames())
            {
                // The strict comparison skips a resource that is only the prefix plus ".ico",
                // which would give an empty key.
                if (iconId.Length > n)
                {
                    if (iconId.StartsWith(iconPath) && iconId.EndsWith(".ICO", System.StringComparison.OrdinalIgnoreCase))
                    {
                        Icon icon = new Icon(typeof(SqlFormIcons).Assembly.GetManifestResourceStream(iconId), iconHeight, iconHeight);
                        // The key is the text between the prefix and the extension, whose length
                        // is iconId.Length - n.
                        iconCache.Add(iconId.Substring(iconPath.Length, iconId.Length - n), icon);
                    }
                }
            }
        }

        public static int IconHeight
        {
            get { return SqlFormIcons.iconHeight; }
            set
            {
                SqlFormIcons.iconHeight = value;
                // Disposing before clearing releases the icons loaded at the old size.
                foreach (Icon icon in iconCache.Values) icon.Dispose();
                iconCache.Clear();
                PreloadIcons();
            }
        }

        /// <summary>
        /// Each key must match a resource file name, since GetIcon builds the resource name from
        /// it.
        /// </summary>
        public static Icon DB { get { return GetIcon("DB"); } }
        public static Icon DbServer { get { return GetIcon("DbServer"); } }
    }
}
