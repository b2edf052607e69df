/*
 * Serves icons embedded as assembly resources, building a new Icon at the shared size on every
 * property read.
 */
using System.Drawing;

namespace QuadeVel {
    public static class DatabaseIcons {

        /// <summary>
        /// Read on every load, so changing it affects only icons fetched afterwards.
        /// </summary>
        public static Size IconSize = new Size(24, 24);

        private static Icon GetRessourceIcon(string name) {
            // Example: the name "DbNew" resolves to the resource "QuadeVel.Icons.DbNew.ico".
            return new Icon(typeof(DatabaseIcons).Assembly.GetManifestResourceStream("QuadeVel.Icons." + name + ".ico"), IconSize);
        }

        public static Icon BackTaskRunning => GetRessourceIcon("BackTaskRunning");

        public static Icon BackTaskStopped => GetRessourceIcon("BackTaskStopped");

        public static Icon ServiceNotFound => GetRessourceIcon("ServiceNotFound");


        public static Icon DbNew => GetRessourceIcon("DbNew");

        public static Icon DbDelete => GetRessourceIcon("DbDelete");
    }
}
