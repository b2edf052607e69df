/*
 * Loads, caches and saves one settings object that is kept as XML under the common application
 * data folder. The static Settings property loads it lazily on first access, and ResetSettings
 * reloads it from disk. Each property setter marks the object as changed only when the new value
 * differs from the old one. SaveSettings writes the cached instance only when that flag is set. A
 * missing file is replaced by defaults written to disk, and any load failure also falls back to
 * defaults.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.Security.AccessControl;

namespace RENVATIX.Remote.Server
{
  /// <summary>
  /// The settings provider for the settings that are stored in the configuration file.
  /// </summary>
  public class MekmDatabaseSettings
  {
    private bool changed = false;
    /// <summary>
    /// Process-wide cache that Settings and SaveSettings share; it stays null until first accessed.
    /// </summary>
    private static MekmDatabaseSettings settings = null;
    private string sqlInstance = "AUTO";
    private string sqlDatabase = "";
    private int udpSqlBrowserPort = 9060;
    private int tcpNotifyServer = 9060;
    private int tcpSqlServerHelper = 9061;
    /// <summary>
    /// Default folder is CommonApplicationData plus "MEKMDatabase\error\", with a trailing
    /// separator taken from the literal.
    /// </summary>
    private string errorDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MEKMDatabase\\error\\");
    private int maxErrorCount = 50;
    private bool zippedTransfer = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="MekmDatabaseSettings"/> class.
    /// </summary>
    public MekmDatabaseSettings() {}

    public string SqlInstance { 
      get => sqlInstance;
      set 
      { 
        // Every setter follows this pattern. Assigning an equal value leaves changed false, so
        // SaveSettings can skip the write entirely.
        if (sqlInstance != value)
        {
          sqlInstance = value;
          changed = true;
        }
      }
    }

    public string SqlDatabase 
    { 
      get => sqlDatabase;
      set 
      { 
        if (sqlDatabase != value)
        {
          sqlDatabase = value;
          changed = true;
        }
      }
    }

    public int UdpSqlBrowserPort 
    { 
      get => udpSqlBrowserPort;
      set 
      { 
        if (udpSqlBrowserPort != value)
        {
          udpSqlBrowserPort = value;
          changed = true;
        }
      }
    }

    public int TcpNotifyServer 
    { 
      get => tcpNotifyServer;
      set 
      { 
        if (tcpNotifyServer != value)
        {
          tcpNotifyServer = value;
          changed = true;
        }
      }
    }

    public int TcpSqlServerHelper 
    { 
      get => tcpSqlServerHelper;
      set 
      { 
        if (tcpSqlServerHelper != value)
        {
          tcpSqlServerHelper = value;
          changed = true;
        }
      }
    }

    public string ErrorDir 
    { 
      get => errorDir;
      set 
      { 
        if (errorDir != value)
        {
          errorDir = value;
          changed = true;
        }
      }
    }

    public int MaxErrorCount 
    { 
      get => maxErrorCount;
      set 
      { 
        if (maxErrorCount != value)
        {
          maxErrorCount = value;
          changed = true;
        }
      }
    }

    public bool ZippedTransfer 
    { 
      get => zippedTransfer;
      set 
      { 
        if (zippedTransfer != value)
        {
          zippedTransfer = value;
          changed = true;
        }
      }
    }

    /// <summary>
    /// Has no setter, so XmlSerializer neither writes nor reads it; GetAppSettings clears it after
    /// each load.
    /// </summary>
    public bool Changed => changed;

    /// gets application settings from the configuration file
    public static MekmDatabaseSettings Settings 
    {
      get
      {
        if (settings == null)
        {
          // Only the first access touches the disk; later calls return the same instance.
          settings = GetAppSettings();
        }

        return settings;
      }
    }

    public static void ResetSettings()
    {
      // Replaces the cached instance, so unsaved edits are discarded. Edits made through a
      // reference to the old instance are no longer what SaveSettings writes.
      settings = GetAppSettings();
    }

    /// Loads data from the configuration file
    private static MekmDatabaseSettings GetAppSettings()
    {
      MekmDatabaseSettings val = null;
      XmlSerializer serializer = null;
      try
      {
        FileInfo info = new FileInfo(ConfigFileName);
        // An existing file is only read here, never rewritten.
        if (info.Exists)
        {
          serializer = new XmlSerializer(typeof(MekmDatabaseSettings));
          using (FileStream stream = info.OpenRead())
          {
            val = (MekmDatabaseSettings) serializer.Deserialize(stream);
            stream.Close();
          }
        }
        else
        {
          // A missing file gets defaults written to it, so the next load reads from disk; write
          // failures are ignored and the defaults are still returned.
          val = new MekmDatabaseSettings();

          try
          {
            string dir = Path.GetDirectoryName(ConfigFileName);
            if (!Directory.Exists(dir))
            {
              Directory.CreateDirectory(dir);
            }
            serializer = new XmlSerializer(typeof(MekmDatabaseSettings));
            using (StreamWriter writer = new StreamWriter(ConfigFileName, false))
            {
              serializer.Serialize(writer, val);
              writer.Close();
            }
            try
            {
              DirectoryInfo di = new DirectoryInfo(ConfigFileName);
              DirectorySecurity ds = di.GetAccessControl();
              // Grants the built-in Users group Modify rights with inheritance; any failure here
              // is swallowed.
              ds.AddAccessRule(new FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
              di.SetAccessControl(ds);
            }
            catch{} // ignore 
          }
          catch{} // ignore
        }
      }
      catch (Exception)
      {
        // Covers unreadable or malformed XML as well as I/O errors; the caller silently receives
        // defaults.
        val = new MekmDatabaseSettings();
      }
      // Deserialization assigns each value through the public setters, which set changed wherever
      // a value differs from the default; this resets it so a freshly loaded object counts as
      // unchanged.
      val.changed = false;
      return val;
    }
    
    /// <summary>
    /// Recomputed on every use, giving CommonApplicationData\MEKMDatabase\config.xml.
    /// </summary>
    private static string ConfigFileName => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine("MEKMDatabase", "config.xml"));

    /// <summary>
    /// Saves this settings to the configuration file.
    /// </summary>
    public static bool SaveSettings()
    {
      bool success;
      // Reading Settings loads the configuration if it has not been loaded yet. An unchanged
      // object returns true without writing anything.
      if (!Settings.Changed)
      {
        return true;
      }
      try
      {
        string filename = ConfigFileName;
        string dir = Path.GetDirectoryName(filename);
        if (!Directory.Exists(dir))
        {
          Directory.CreateDirectory(dir);
        }
        // Checked before writing, because the StreamWriter creates the file.
        bool new_file = !File.Exists(filename);
        XmlSerializer serializer = new XmlSerializer(typeof(MekmDatabaseSettings));
        using (StreamWriter writer = new StreamWriter(filename, false))
        {
          // Writes the cached static instance, not one the caller may have created with the
          // constructor.
          serializer.Serialize(writer, Settings);
          writer.Close();
        }
        if (new_file)
        {
          try
          {
            DirectoryInfo di = new DirectoryInfo(filename);
            DirectorySecurity ds = di.GetAccessControl();
            ds.AddAccessRule(new FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            di.SetAccessControl(ds);
          }
          catch{} // ignore 
        }
        success = true;
      }
      catch (Exception)
      {
        // Any exception is reported only as false, without details.
        success = false;
      }
      return success;
    }

 
  }

}
