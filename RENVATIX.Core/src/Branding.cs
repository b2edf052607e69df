/*
 * Resolves per-user and machine-wide data folders for the suite's programs, and holds fixed
 * display and service names. Both resolvers trim a trailing "config" and fold several report tools
 * into one shared name. They then lower-case the result as a cache key and return the cached path
 * when one exists. Otherwise they build the path under the roaming or the common application data
 * root, and the first uncached call in the process may create the folder and copy data into it.
 * The two caches and first-access flags are public static state shared by every caller in the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace RENVATIX
{
    public class Branding
    {
        public const string CriticalErrorEmailAddress = "errors@support.example";
        public const string TicketEmailAddress = "tickets@support.example";
        public const string MobileObdarioManagerLight = "Mobile Obdario Manager smart";
        public const string LANNEZO_Text = "LANNEZO";
        public const string MEK_Brand = "Mobile ObdaRio";
        public const string MobileObdarioManager = "Mobile Obdario Manager";
        public const string LannezoCommunicator = "Mobile Obdario Communicator";
        public const string MobileObdarioDatabaseDisplayName = "Mobile Obdario Database";
        public const string MobileObdarioDatabaseServiceName = "Mobile Obdario Database";
        public const string MobileObdarioDatabaseConfig = "Mobile Obdario Database Configurator";
        public const string MobileObdarioServiceDisplayName = "Mobile Obdario Service";
        public const string MobileObdarioServiceServiceName = "Mobile Obdario Service";
        public const string MobileObdarioServiceConfig = "Mobile Obdario Service Configurator";
        /// <summary>
        /// The {0} is a placeholder to be filled with string.Format before display.
        /// </summary>
        public const string MobileObdarioMultiServiceConfig = "Mobile Obdario Service ({0}) Configurator";

        /// <summary>
        /// Static rather than const, so the shared folder name for the grouped tools is read at
        /// call time. A change made before the first resolution alters both the folder name and its
        /// cache key.
        /// </summary>
        public static string LANNEZO_Key = "LANNEZO";
        public static int LANNEZO_Key_Error = 0;

        /// <summary>
        /// Cleared by the first uncached resolution for any program, so migration is tried only
        /// when that first key is one of the three listed below. If the first call is for
        /// "MEKMService", a later "LANNEZO" call never migrates.
        /// </summary>
        public static bool ApplicationFolderFirstAccess = true;
        /// <summary>
        /// Maps the lower-case normalized key to the full path built for it. Entries are never
        /// removed.
        /// </summary>
        public static Dictionary<string, string> applicationFolders = new Dictionary<string, string>();

        /// <summary>
        /// Same role as ApplicationFolderFirstAccess, but tracked separately, so the common-folder
        /// migration depends on the first common-folder call.
        /// </summary>
        public static bool CommonApplicationFolderFirstAccess = true;
        public static Dictionary<string, string> commonApplicationFolders = new Dictionary<string, string>();

        public static string GetApplicationFolder()
        {
            // Uses the running executable's file name without extension. For example,
            // "MEKMLTConfig.exe" resolves as "MEKMLT".
            return GetApplicationFolder(Path.GetFileNameWithoutExtension(Application.ExecutablePath));
        }

        /// <summary>
        /// A name ending in "config" in any case loses its last six characters, so a configurator
        /// shares its program's folder. For example, "LANNEZOServiceConfig" becomes
        /// "LANNEZOService". The report, statistic and support-upload tools all map to
        /// LANNEZO_Key and share one folder. Results are cached per lower-case key for the life of
        /// the process, and the path keeps the casing of the first caller.
        /// </summary>
        public static string GetApplicationFolder(string ProgramName)
        {
            // The name "config" on its own becomes empty, giving the key "" and a folder equal to
            // the application data root followed by a backslash.
            if (ProgramName.ToLowerInvariant().EndsWith("config"))
            {
                ProgramName = ProgramName.Substring(0, ProgramName.Length - 6);
            }
            string key = ProgramName.ToLowerInvariant();
            // Checked after trimming, so "MEKMStatisticConfig" also lands in the shared folder.
            if (key == "mekmreport2" || key == "mekmreport32" || key == "mekmstatistic" || key == "mekmsupportupload" || key == "lannezo")
            {
                ProgramName = LANNEZO_Key;
                key = ProgramName.ToLowerInvariant();
            }
            // The key is taken before the service suffix is added, so LANNEZOService.dat is read
            // only once per process and later changes to it are not seen.
            if (applicationFolders.ContainsKey(key))
            {
                return applicationFolders[key];
            }
            string folder;
            // The key is lower-case, so "MEKMService", "mekmservice" and "MEKMServiceConfig" all
            // take this branch.
            if (key == "mekmservice")
            {
                // Only the trimmed first line counts, and a missing file or a blank line means no
                // suffix. For example, a line "2" gives the folder "LANNEZOService (2)".
                string datFile = Path.Combine(Application.StartupPath, "LANNEZOService.dat");
                string serviceSuffix = "";
                if (File.Exists(datFile))
                {
                    using (StreamReader reader = new StreamReader(datFile))
                    {
                        string line = reader.ReadLine();
                        if (line != null) serviceSuffix = line.Trim();
                    }
                }
                if (serviceSuffix.Length > 0)
                {
                    ProgramName = ProgramName + " (" + serviceSuffix + ")";
                }
            }
            // Joined with a literal backslash rather than Path.Combine, so ProgramName is appended
            // as given, including any suffix added above.
            folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgramName;
            if (ApplicationFolderFirstAccess)
            {
                ApplicationFolderFirstAccess = false;
                if (key == "lannezo" || key == "mekmlt" || key == "mekmsmart")
                {
                    // && binds tighter than ||, so migration runs when the folder is missing, or
                    // when it exists with no files and no subdirectories.
                    if (!Directory.Exists(folder) || Directory.GetFiles(folder).Length == 0 && Directory.GetDirectories(folder).Length == 0)
                    {
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
                        // The old name swaps the exact, case-sensitive text "LANNEZO" for
                        // "RENVATIX". For names without that text, such as MEKMLT, oldFolder is
                        // the new empty folder and nothing is copied.
                        string oldFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgramName.Replace(LANNEZO_Text, "RENVATIX");
                        if (Directory.Exists(oldFolder))
                        {
                            foreach (string dir in Directory.GetDirectories(oldFolder, "*", SearchOption.AllDirectories))
                            {
                                // All subdirectories are created first, so each File.Copy below
                                // has its target directory. Replace swaps every occurrence of the
                                // old root text in the path.
                                Directory.CreateDirectory(dir.Replace(oldFolder, folder));
                            }
                            foreach (string file in Directory.GetFiles(oldFolder, "*.*", SearchOption.AllDirectories))
                            {
                                // Overwrite is true, so a file already in the new folder is
                                // replaced by the old copy.
                                File.Copy(file, file.Replace(oldFolder, folder), true);
                            }
                        }
                    }
                }
            }
            // Reached only after ContainsKey returned false for this key, so Add does not meet a
            // duplicate here.
            applicationFolders.Add(key, folder);
            return folder;
        }

        public static string GetCommonApplicationFolder()
        {
            return GetCommonApplicationFolder(Path.GetFileNameWithoutExtension(Application.ExecutablePath));
        }

        /// <summary>
        /// Repeats GetApplicationFolder's trimming, grouping, service suffix and caching, but
        /// builds under CommonApplicationData and uses its own cache and first-access flag.
        /// </summary>
        public static string GetCommonApplicationFolder(string ProgramName)
        {
            if (ProgramName.ToLowerInvariant().EndsWith("config"))
            {
                ProgramName = ProgramName.Substring(0, ProgramName.Length - 6);
            }
            string key = ProgramName.ToLowerInvariant();
            if (key == "mekmreport2" || key == "mekmreport32" || key == "mekmstatistic" || key == "mekmsupportupload" || key == "lannezo")
            {
                ProgramName = LANNEZO_Key;
                key = ProgramName.ToLowerInvariant();
            }
            if (commonApplicationFolders.ContainsKey(key))
            {
                return commonApplicationFolders[key];
            }
            string folder;
            if (key == "mekmservice")
            {
                string datFile = Path.Combine(Application.StartupPath, "LANNEZOService.dat");
                string serviceSuffix = "";
                if (File.Exists(datFile))
                {
                    using (StreamReader reader = new StreamReader(datFile))
                    {
                        string line = reader.ReadLine();
                        if (line != null) serviceSuffix = line.Trim();
                    }
                }
                if (serviceSuffix.Length > 0)
                {
                    ProgramName = ProgramName + " (" + serviceSuffix + ")";
                }
            }
            folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + ProgramName;
            if (CommonApplicationFolderFirstAccess)
            {
                CommonApplicationFolderFirstAccess = false;
                if (key == "lannezo" || key == "mekmlt" || key == "mekmsmart")
                {
                    if (!Directory.Exists(folder) || Directory.GetFiles(folder).Length == 0 && Directory.GetDirectories(folder).Length == 0)
                    {
                        string oldFolder;
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                            // The access rule is added only when this call created the folder. An
                            // existing empty folder keeps its permissions.
                            DirectoryInfo directoryInfo = new DirectoryInfo(folder);
                            DirectorySecurity security = directoryInfo.GetAccessControl();
                            // Grants the built-in Users group full control. InheritOnly applies
                            // the rule to subfolders and files created inside, not to the folder
                            // entry itself.
                            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                            directoryInfo.SetAccessControl(security);
                        }
                        // Same case-sensitive swap as in GetApplicationFolder. A name without
                        // "LANNEZO" points back at the new folder, so nothing is copied.
                        oldFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + ProgramName.Replace(LANNEZO_Text, "RENVATIX");
                        if (Directory.Exists(oldFolder))
                        {
                            foreach (string dir in Directory.GetDirectories(oldFolder, "*", SearchOption.AllDirectories))
                            {
                                Directory.CreateDirectory(dir.Replace(oldFolder, folder));
                            }
                            foreach (string file in Directory.GetFiles(oldFolder, "*.*", SearchOption.AllDirectories))
                            {
                                File.Copy(file, file.Replace(oldFolder, folder), true);
                            }
                        }
                    }
                }
            }
            commonApplicationFolders.Add(key, folder);
            return folder;
        }
    }
}
