// Part of the SQL Server stand-in (see Program.cs): its settings and the state it keeps, written
// to and read from one XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SqlServerStandIn
{
    [XmlRoot("SqlServerStandIn")]
    public class ServerState
    {
        // Settings
        public int Port = 14330;
        public string InstanceName = "MEKMTEST";
        public string Version = "15.0.2000";
        public string Edition = "Express Edition (64-bit)";
        public string DataPath = "";

        // State
        public List<Principal> ServerPrincipals = new List<Principal>();
        public List<Membership> ServerRoleMembers = new List<Membership>();
        public List<Database> Databases = new List<Database>();
        public List<Backup> Backups = new List<Backup>();
        public List<Restore> Restores = new List<Restore>();

        [XmlIgnore]
        public string FileName;

        /// <summary>
        /// HOST for the default instance, else HOST\INSTANCE.
        /// </summary>
        [XmlIgnore]
        public string ServerName
        {
            get { return InstanceName == "MSSQLSERVER" ? Environment.MachineName : Environment.MachineName + "\\" + InstanceName; }
        }

        public static ServerState Load(string fileName)
        {
            ServerState state;
            using (FileStream stream = File.OpenRead(fileName))
            {
                state = (ServerState)new XmlSerializer(typeof(ServerState)).Deserialize(stream);
            }
            state.FileName = fileName;
            if (state.DataPath == "") state.DataPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)), "data");
            state.AddSystemObjects();
            return state;
        }

        public void Save()
        {
            if (FileName == null) return;
            using (StreamWriter writer = new StreamWriter(FileName, false))
            {
                new XmlSerializer(typeof(ServerState)).Serialize(writer, this);
            }
        }

        /// <summary>
        /// The fixed server roles and the system databases that every server has.
        /// </summary>
        public void AddSystemObjects()
        {
            string[] roles = { "public", "sysadmin", "securityadmin", "serveradmin", "setupadmin", "processadmin", "diskadmin", "dbcreator", "bulkadmin" };
            for (int i = 0; i < roles.Length; i++)
            {
                if (FindPrincipal(ServerPrincipals, roles[i]) == null)
                {
                    ServerPrincipals.Add(new Principal { Id = i + 2, Name = roles[i], Type = "R", Sid = new byte[] { (byte)(i + 2) } });
                }
            }
            foreach (string name in new[] { "master", "tempdb", "model", "msdb" })
            {
                if (FindDatabase(name) == null) Databases.Add(NewDatabase(name, DateTime.Now));
            }
        }

        public Database NewDatabase(string name, DateTime created)
        {
            Database db = new Database { Id = 1, Name = name, CreateDate = created, DataKB = 1800, IndexKB = 600, UnusedKB = 800 };
            foreach (Database other in Databases) db.Id = Math.Max(db.Id, other.Id + 1);
            db.Files.Add(new DbFile { FileId = 1, Type = 0, LogicalName = name, PhysicalName = Path.Combine(DataPath, name + ".mdf"), FileGroupName = "PRIMARY" });
            db.Files.Add(new DbFile { FileId = 2, Type = 1, LogicalName = name + "_log", PhysicalName = Path.Combine(DataPath, name + "_log.ldf") });
            string[] roles = { "db_owner", "db_accessadmin", "db_securityadmin", "db_ddladmin", "db_backupoperator", "db_datareader", "db_datawriter", "db_denydatareader", "db_denydatawriter" };
            // Only public, dbo and guest are created. SQL Server databases also hold the users
            // INFORMATION_SCHEMA (3) and sys (4).
            db.Principals.Add(new Principal { Id = 0, Name = "public", Type = "R" });
            db.Principals.Add(new Principal { Id = 1, Name = "dbo", Type = "S", Sid = new byte[] { 1 } });
            db.Principals.Add(new Principal { Id = 2, Name = "guest", Type = "S", Sid = new byte[] { 0 } });
            for (int i = 0; i < roles.Length; i++)
            {
                db.Principals.Add(new Principal { Id = 16384 + i, Name = roles[i], Type = "R" });
            }
            // A SQL Server database also has one schema per fixed database role, such as db_owner;
            // dropping one of those here fails with 3701.
            db.Schemas.AddRange(new[] { "dbo", "guest", "sys", "INFORMATION_SCHEMA" });
            return db;
        }

        public Database FindDatabase(string name)
        {
            return Databases.Find(d => Same(d.Name, name));
        }

        public static Principal FindPrincipal(List<Principal> principals, string name)
        {
            return principals.Find(p => Same(p.Name, name));
        }

        /// <summary>
        /// Names compare without case, as under the server's default collation.
        /// </summary>
        public static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class Principal
    {
        [XmlAttribute] public int Id;
        [XmlAttribute] public string Name;
        /// <summary>S SQL login or user, U Windows user, G Windows group, R role.</summary>
        [XmlAttribute] public string Type;
        public byte[] Sid;
        /// <summary>The password of a SQL login.</summary>
        [XmlAttribute] public string Password;
        public List<string> Permissions = new List<string>();
    }

    public class Membership
    {
        [XmlAttribute] public int RoleId;
        [XmlAttribute] public int MemberId;
    }

    public class Database
    {
        [XmlAttribute] public int Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public DateTime CreateDate;
        [XmlAttribute] public long DataKB;
        [XmlAttribute] public long IndexKB;
        [XmlAttribute] public long UnusedKB;
        public List<DbFile> Files = new List<DbFile>();
        public List<Principal> Principals = new List<Principal>();
        public List<Membership> RoleMembers = new List<Membership>();
        public List<string> Schemas = new List<string>();
    }

    public class DbFile
    {
        [XmlAttribute] public int FileId;
        /// <summary>0 data (rows), 1 log.</summary>
        [XmlAttribute] public int Type;
        [XmlAttribute] public string LogicalName;
        [XmlAttribute] public string PhysicalName;
        [XmlAttribute] public string FileGroupName;
    }

    /// <summary>
    /// A backup in msdb's history, with the files of the database it holds.
    /// </summary>
    public class Backup
    {
        [XmlAttribute] public string DatabaseName;
        [XmlAttribute] public DateTime StartDate;
        [XmlAttribute] public string PhysicalDeviceName;
        public List<DbFile> Files = new List<DbFile>();
    }

    public class Restore
    {
        [XmlAttribute] public string DestinationDatabaseName;
        [XmlAttribute] public DateTime RestoreDate;
    }
}
