using System;
using System.IO;
using System.Xml.Serialization;
using MekmGlobals.IO;

namespace MekmGlobals {
    /// <summary>
    /// The settings that all programs of the product share, kept in GlobalSettings.xml.
    /// </summary>
    public class MekmGlobalSettings {
        /// <summary>
        /// Whether errors are sent to the incident service: Off and Ask send nothing by
        /// themselves, Anonymous sends without a reporter, Named sends with the reporter.
        /// </summary>
        public enum AutoSendErrorMailTypes {
            Off = 0,
            Ask = 1,
            Anonymous = 2,
            Named = 3,
        }

        private static MekmGlobalSettings globalSettings = null;

        /// <summary>
        /// Raised with the shared settings as sender when one of their values changes.
        /// </summary>
        public static event EventHandler Changed;

        private string autoSendErrorApi = "http://incident.example/api/";
        private string autoSendErrorName = "";
        private string autoSendErrorEmail = "";
        private AutoSendErrorMailTypes autoSendError = AutoSendErrorMailTypes.Off;

        public string AutoSendErrorApi {
            get { return autoSendErrorApi; }
            set { if (autoSendErrorApi != value) { autoSendErrorApi = value; OnChanged(); } }
        }

        public string AutoSendErrorName {
            get { return autoSendErrorName; }
            set { if (autoSendErrorName != value) { autoSendErrorName = value; OnChanged(); } }
        }

        public string AutoSendErrorEmail {
            get { return autoSendErrorEmail; }
            set { if (autoSendErrorEmail != value) { autoSendErrorEmail = value; OnChanged(); } }
        }

        public AutoSendErrorMailTypes AutoSendError {
            get { return autoSendError; }
            set { if (autoSendError != value) { autoSendError = value; OnChanged(); } }
        }

        /// <summary>
        /// Loaded on first access; a missing or unreadable file gives the defaults.
        /// </summary>
        public static MekmGlobalSettings GlobalSettings {
            get {
                if (globalSettings == null) {
                    MekmGlobalSettings loaded = new MekmGlobalSettings();
                    try {
                        if (File.Exists(MekmGlobalFiles.GlobalSettingsFile)) {
                            using (FileStream stream = File.OpenRead(MekmGlobalFiles.GlobalSettingsFile)) {
                                loaded = (MekmGlobalSettings)new XmlSerializer(typeof(MekmGlobalSettings)).Deserialize(stream);
                            }
                        }
                    } catch (Exception) {
                    }
                    globalSettings = loaded;
                }
                return globalSettings;
            }
        }

        public bool SaveSettings() {
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(MekmGlobalFiles.GlobalSettingsFile));
                using (StreamWriter writer = new StreamWriter(MekmGlobalFiles.GlobalSettingsFile, false)) {
                    new XmlSerializer(typeof(MekmGlobalSettings)).Serialize(writer, this);
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }

        private void OnChanged() {
            // Only the shared instance reports; a copy being read from the file does not.
            if (ReferenceEquals(this, globalSettings) && Changed != null) {
                Changed(this, EventArgs.Empty);
            }
        }
    }
}
