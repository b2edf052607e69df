using System;
using System.IO;

namespace MekmGlobals.IO {
    /// <summary>
    /// Where the product keeps the files that all its programs share for this user.
    /// </summary>
    public static class MekmGlobalFiles {
        public static string GlobalSettingsFile {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mobile Obdario", "GlobalSettings.xml"); }
        }
    }
}
