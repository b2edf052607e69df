using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace RENVATIX.Remote.Server
{
    /// <summary>
    /// Writes each entry of the service into a file of its own in the error folder and keeps only
    /// the newest MaxErrorCount files there.
    /// </summary>
    public class MekmEventLogger
    {
        private static readonly object sync = new object();
        private readonly string serviceName;
        private readonly string version;
        private readonly string errorDir;
        private readonly int maxErrorCount;

        /// <summary>
        /// The logger created last, for the parts of the service that have none of their own.
        /// </summary>
        public static MekmEventLogger Logger { get; private set; }

        public MekmEventLogger(string ServiceName, string Version, string ErrorDir, int MaxErrorCount)
        {
            serviceName = ServiceName;
            version = Version;
            errorDir = ErrorDir;
            maxErrorCount = MaxErrorCount;
            Logger = this;
        }

        public void WriteLn(string Text)
        {
            WriteLn(EventLogEntryType.Information, Text, null);
        }

        public void WriteEx(Exception Ex)
        {
            WriteLn(EventLogEntryType.Error, Ex.Message, Ex);
        }

        /// <summary>
        /// A failure to write is swallowed: logging must not stop the service.
        /// </summary>
        public void WriteLn(EventLogEntryType Type, string Text, Exception Ex)
        {
            StringBuilder entry = new StringBuilder();
            entry.AppendLine(serviceName + " " + version);
            entry.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + Type);
            entry.AppendLine(Text);
            if (Ex != null) entry.AppendLine(Ex.ToString());
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(errorDir);
                    string name = Path.Combine(errorDir, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + "_" + Type);
                    int n = 0;
                    while (File.Exists(name + (n > 0 ? "_" + n : "") + ".txt")) n++;
                    File.WriteAllText(name + (n > 0 ? "_" + n : "") + ".txt", entry.ToString());

                    string[] files = Directory.GetFiles(errorDir, "*.txt");
                    Array.Sort(files, StringComparer.Ordinal);
                    for (int i = 0; i < files.Length - maxErrorCount; i++)
                    {
                        File.Delete(files[i]);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
