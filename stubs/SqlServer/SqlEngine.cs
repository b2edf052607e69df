// Part of the SQL Server stand-in (see Program.cs): answers each statement that the project sends
// from the state it keeps, and changes that state where the statement does. A statement it does
// not know is an error, as on a real server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public enum ColType { Int, TinyInt, BigInt, NVarChar, DateTime, VarBinary }

    public class Column
    {
        public string Name;
        public ColType Type;
        public Column(string name, ColType type) { Name = name; Type = type; }
    }

    public class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();

        public ResultSet(params Column[] columns) { Columns.AddRange(columns); }

        public ResultSet Add(params object[] row) { Rows.Add(row); return this; }
    }

    /// <summary>
    /// A server error as SQL Server reports it: number, severity class and message.
    /// </summary>
    public class SqlServerError : Exception
    {
        public readonly int Number;
        public readonly byte Class;
        public SqlServerError(int number, byte errorClass, string message) : base(message) { Number = number; Class = errorClass; }
    }

    /// <summary>
    /// One client connection: who logged in and which database is current.
    /// </summary>
    public class Session
    {
        public string Login;
        public string Database = "master";
    }

    public class SqlEngine
    {
        const string Id = @"\[((?:[^\]]|\]\])+)\]";
        const string Lit = @"'((?:[^']|'')*)'";
        static readonly byte[] BuiltinUsersSid = { 1, 2, 0, 0, 0, 0, 0, 5, 0x20, 0, 0, 0, 0x21, 2, 0, 0 };

        public readonly ServerState State;
        private readonly List<KeyValuePair<Regex, Func<Session, Match, Dictionary<string, object>, List<ResultSet>>>> statements = new List<KeyValuePair<Regex, Func<Session, Match, Dictionary<string, object>, List<ResultSet>>>>();

        public SqlEngine(ServerState state)
        {
            State = state;
            foreach (Principal p in State.ServerPrincipals)
            {
                if (p.Sid == null && (p.Type == "U" || p.Type == "G")) p.Sid = WindowsSid(p.Name);
            }
            On(@"SELECT SERVERPROPERTY\('(\w+)'\)(?: AS \[?(\w+)\]?)?", (s, m, p) => One(new Column(m.Groups[2].Value, ColType.NVarChar), ServerProperty(m.Groups[1].Value)));
            On(@"SELECT name FROM master\.\.sysdatabases", (s, m, p) => Sets(Table(new[] { new Column("name", ColType.NVarChar) }, State.Databases.Select(d => new object[] { d.Name }))));
            On(@"CREATE DATABASE " + Id, (s, m, p) => CreateDatabase(Name(m, 1)));
            On(@"ALTER DATABASE " + Id + " MODIFY NAME = " + Id, (s, m, p) => RenameDatabase(Name(m, 1), Name(m, 2)));
            On(@"DROP DATABASE " + Id, (s, m, p) => DropDatabase(s, Name(m, 1)));
            On(@"CREATE LOGIN " + Id + " FROM WINDOWS", (s, m, p) => CreateLogin(Name(m, 1)));
            On(@"ALTER LOGIN " + Id + " WITH NAME = " + Id, (s, m, p) => RenameLogin(Name(m, 1), Name(m, 2)));
            On(@"DROP LOGIN " + Id, (s, m, p) => DropLogin(Name(m, 1)));
            On(@"EXEC sp_addsrvrolemember " + Lit + ", " + Lit, (s, m, p) => ServerRoleMember(Text(m, 1), Text(m, 2), true));
            On(@"EXEC sp_dropsrvrolemember " + Lit + ", " + Lit, (s, m, p) => ServerRoleMember(Text(m, 1), Text(m, 2), false));
            On(@"CREATE USER " + Id, (s, m, p) => CreateUser(Db(s), Name(m, 1)));
            On(@"CREATE ROLE " + Id, (s, m, p) => CreateRole(Db(s), Name(m, 1)));
            On(@"GRANT ([\w ,]+) TO (?:" + Id + @"|(\w+))", (s, m, p) => Grant(Db(s), m.Groups[1].Value, m.Groups[2].Success ? Name(m, 2) : m.Groups[3].Value));
            On(@"EXEC sp_addrolemember " + Lit + ", " + Lit, (s, m, p) => RoleMember(Db(s), Text(m, 1), Text(m, 2), true));
            On(@"EXEC sp_droprolemember " + Lit + ", " + Lit, (s, m, p) => RoleMember(Db(s), Text(m, 1), Text(m, 2), false));
            On(@"SELECT is_rolemember\(" + Lit + ", " + Lit + @"\)", (s, m, p) => One(new Column("", ColType.Int), IsRoleMember(Db(s), Text(m, 1), Text(m, 2))));
            On(@"SELECT COUNT\(name\) FROM sysusers WHERE name ?= ?" + Lit, (s, m, p) => One(new Column("", ColType.Int), Db(s).Principals.Count(x => ServerState.Same(x.Name, Text(m, 1)))));
            On(@"DROP SCHEMA " + Id, (s, m, p) => DropSchema(Db(s), Name(m, 1)));
            On(@"DROP USER " + Id, (s, m, p) => DropUser(Db(s), Name(m, 1)));
            On(@"SELECT suser_sname\(0x([0-9A-F]+)\)", (s, m, p) => One(new Column("", ColType.NVarChar), SidName(m.Groups[1].Value)));
            On(@"SELECT create_date FROM sys\.databases WHERE name ?= ?" + Lit, (s, m, p) => Sets(Table(new[] { new Column("create_date", ColType.DateTime) }, State.Databases.Where(d => ServerState.Same(d.Name, Text(m, 1))).Select(d => new object[] { d.CreateDate }))));
            On(@"SELECT MAX\(\[backup_start_date\]\) AS \[(\w+)\] FROM msdb\.\.\[backupset\] WHERE database_name ?= ?" + Lit, (s, m, p) => One(new Column(m.Groups[1].Value, ColType.DateTime), Latest(State.Backups.Where(b => ServerState.Same(b.DatabaseName, Text(m, 2))).Select(b => b.StartDate))));
            On(@"SELECT MAX\(\[restore_date\]\) AS \[(\w+)\] FROM msdb\.\.\[restorehistory\] WHERE destination_database_name ?= ?" + Lit, (s, m, p) => One(new Column(m.Groups[1].Value, ColType.DateTime), Latest(State.Restores.Where(r => ServerState.Same(r.DestinationDatabaseName, Text(m, 2))).Select(r => r.RestoreDate))));
            On(@"(?:EXEC )?sp_spaceused", (s, m, p) => SpaceUsed(Db(s)));
            On(@"DBCC SHRINKDATABASE \((\d+), ?(\d+)(, ?TRUNCATEONLY)?\)", (s, m, p) => Shrink(s, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), m.Groups[3].Success));
            On(@"RESTORE FILELISTONLY FROM DISK = (?:@(\w+)|" + Lit + ")", (s, m, p) => FileList(m.Groups[1].Success ? (string)Param(p, m.Groups[1].Value) : Text(m, 2)));
            // The queries of TorroZo's table adapters.
            On(@"SELECT file_id, type, name, physical_name FROM sys\.database_files", (s, m, p) => Sets(Table(new[] { new Column("file_id", ColType.Int), new Column("type", ColType.TinyInt), new Column("name", ColType.NVarChar), new Column("physical_name", ColType.NVarChar) }, Db(s).Files.Select(f => new object[] { f.FileId, (byte)f.Type, f.LogicalName, f.PhysicalName }))));
            On(@"SELECT principal_id, name, type, sid FROM sys\.server_principals WHERE type IN \('S', ?'U', ?'G'\) ORDER BY name", (s, m, p) => Principals(State.ServerPrincipals.Where(x => x.Type != "R").OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase)));
            On(@"SELECT COUNT\(\*\) FROM sys\.server_principals WHERE name = @name", (s, m, p) => One(new Column("", ColType.Int), State.ServerPrincipals.Count(x => ServerState.Same(x.Name, (string)Param(p, "name")))));
            On(@"SELECT COUNT\(\*\) FROM sys\.database_principals WHERE name = @name", (s, m, p) => One(new Column("", ColType.Int), Db(s).Principals.Count(x => ServerState.Same(x.Name, (string)Param(p, "name")))));
            const string roles = @"SELECT r\.principal_id, r\.name, r\.type, r\.sid FROM sys\.server_role_members AS m INNER JOIN sys\.server_principals AS r ON r\.principal_id = m\.role_principal_id ";
            On(roles + @"WHERE m\.member_principal_id = @principal_id", (s, m, p) => ServerRolesOf(Convert.ToInt32(Param(p, "principal_id"))));
            On(roles + @"INNER JOIN sys\.server_principals AS l ON l\.principal_id = m\.member_principal_id WHERE l\.name = @name", (s, m, p) => ServerRolesOf(State.ServerPrincipals.Where(x => ServerState.Same(x.Name, (string)Param(p, "name"))).Select(x => x.Id).DefaultIfEmpty(-1).First()));
        }

        void On(string pattern, Func<Session, Match, Dictionary<string, object>, List<ResultSet>> handler)
        {
            statements.Add(new KeyValuePair<Regex, Func<Session, Match, Dictionary<string, object>, List<ResultSet>>>(new Regex("^" + pattern + "$", RegexOptions.IgnoreCase), handler));
        }

        /// <summary>
        /// Runs one statement; parameters are those of an RPC, without their "@".
        /// </summary>
        public List<ResultSet> Execute(Session session, string sql, Dictionary<string, object> parameters)
        {
            string statement = Regex.Replace(sql, @"\s+", " ").Trim().TrimEnd(';').Trim();
            lock (State)
            {
                foreach (var entry in statements)
                {
                    Match match = entry.Key.Match(statement);
                    if (match.Success) return entry.Value(session, match, parameters ?? new Dictionary<string, object>());
                }
            }
            // Any statement not matched above fails with 102 naming its first word, even one SQL
            // Server would run. SQL Server names the token where its parse fails.
            string near = statement.Split(' ')[0];
            throw new SqlServerError(102, 15, "Incorrect syntax near '" + near + "'.");
        }

        /// <summary>
        /// Checks a SQL login; a Windows (integrated) login can't be checked here and is refused.
        /// </summary>
        public void Login(Session session, string user, string password, bool integrated, string database)
        {
            lock (State)
            {
                Principal login = ServerState.FindPrincipal(State.ServerPrincipals, user ?? "");
                if (integrated || login == null || login.Type != "S" || login.Password != password)
                {
                    throw new SqlServerError(18456, 14, "Login failed for user '" + user + "'.");
                }
                if (!string.IsNullOrEmpty(database))
                {
                    Database db = State.FindDatabase(database);
                    if (db == null) throw new SqlServerError(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                    session.Database = db.Name;
                }
                session.Login = login.Name;
            }
        }

        static List<ResultSet> Sets(params ResultSet[] sets) { return new List<ResultSet>(sets); }
        static List<ResultSet> One(Column column, object value) { return Sets(new ResultSet(column).Add(value)); }
        static List<ResultSet> None() { return new List<ResultSet>(); }

        static ResultSet Table(Column[] columns, IEnumerable<object[]> rows)
        {
            ResultSet set = new ResultSet(columns);
            set.Rows.AddRange(rows);
            return set;
        }

        static string Name(Match m, int group) { return m.Groups[group].Value.Replace("]]", "]"); }
        static string Text(Match m, int group) { return m.Groups[group].Value.Replace("''", "'"); }
        static object Latest(IEnumerable<DateTime> dates) { return dates.Any() ? (object)dates.Max() : null; }

        static object Param(Dictionary<string, object> parameters, string name)
        {
            object value;
            if (!parameters.TryGetValue(name, out value)) throw new SqlServerError(137, 15, "Must declare the scalar variable \"@" + name + "\".");
            return value;
        }

        Database Db(Session session)
        {
            Database db = State.FindDatabase(session.Database);
            if (db == null) throw new SqlServerError(911, 16, "Database '" + session.Database + "' does not exist. Make sure that the name is entered correctly.");
            return db;
        }

        List<ResultSet> Changed()
        {
            State.Save();
            return None();
        }

        object ServerProperty(string property)
        {
            switch (property.ToLowerInvariant())
            {
                case "edition": return State.Edition;
                case "productversion": return State.Version;
                // Returns MSSQLSERVER for the default instance, where SQL Server returns NULL.
                case "instancename": return State.InstanceName;
                case "machinename": return Environment.MachineName;
                case "servername": return State.ServerName;
                case "instancedefaultdatapath": return State.DataPath.TrimEnd('/', '\\') + "/";
                default: return null;
            }
        }

        List<ResultSet> CreateDatabase(string name)
        {
            if (State.FindDatabase(name) != null) throw new SqlServerError(1801, 16, "Database '" + name + "' already exists. Choose a different database name.");
            State.Databases.Add(State.NewDatabase(name, DateTime.Now));
            return Changed();
        }

        List<ResultSet> RenameDatabase(string oldName, string newName)
        {
            Database db = State.FindDatabase(oldName);
            if (db == null) throw new SqlServerError(911, 16, "Database '" + oldName + "' does not exist. Make sure that the name is entered correctly.");
            if (State.FindDatabase(newName) != null) throw new SqlServerError(1801, 16, "Database '" + newName + "' already exists. Choose a different database name.");
            db.Name = newName;
            return Changed();
        }

        List<ResultSet> DropDatabase(Session session, string name)
        {
            Database db = State.FindDatabase(name);
            // System databases (ids 1 to 4) get 3701 here; SQL Server refuses them with an error
            // of its own.
            if (db == null || db.Id <= 4) throw new SqlServerError(3701, 11, "Cannot drop the database '" + name + "', because it does not exist or you do not have permission.");
            // Only this session's database counts as in use. SQL Server also refuses a database
            // that other connections use.
            if (ServerState.Same(session.Database, name)) throw new SqlServerError(3702, 16, "Cannot drop database \"" + name + "\" because it is currently in use.");
            State.Databases.Remove(db);
            return Changed();
        }

        /// <summary>
        /// Accounts of this machine (also under an earlier machine name) and BUILTIN\Users have a
        /// SID; a local account's SID depends on its name only.
        /// </summary>
        public static byte[] WindowsSid(string name)
        {
            string[] parts = name.Split('\\');
            if (parts.Length != 2 || parts[1] == "") return null;
            if (ServerState.Same(name, "BUILTIN\\Users")) return BuiltinUsersSid;
            if (ServerState.Same(parts[0], "BUILTIN")) return null;
            byte[] hash;
            using (SHA1 sha = SHA1.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(parts[1].ToLowerInvariant()));
            }
            byte[] sid = { 1, 5, 0, 0, 0, 0, 0, 5, 21, 0, 0, 0, 0x6d, 0x65, 0x6b, 0x6d, 0x73, 0x74, 0x61, 0x6e, 0x64, 0x69, 0x6e, 0x31, 0, 0, 0, 0 };
            BitConverter.GetBytes(1000 + BitConverter.ToUInt16(hash, 0)).CopyTo(sid, 24);
            return sid;
        }

        List<ResultSet> CreateLogin(string name)
        {
            string[] parts = name.Split('\\');
            // Only names of this machine or of BUILTIN get a SID. SQL Server also finds domain
            // accounts through Windows.
            byte[] sid = parts.Length == 2 && (ServerState.Same(parts[0], Environment.MachineName) || ServerState.Same(parts[0], "BUILTIN")) ? WindowsSid(name) : null;
            if (sid == null) throw new SqlServerError(15401, 16, "Windows NT user or group '" + name + "' not found. Check the name again.");
            Principal existing = ServerState.FindPrincipal(State.ServerPrincipals, name) ?? State.ServerPrincipals.Find(x => x.Sid != null && x.Sid.SequenceEqual(sid));
            if (existing != null) throw new SqlServerError(15025, 16, "The server principal '" + existing.Name + "' already exists.");
            int id = Math.Max(256, State.ServerPrincipals.Max(x => x.Id) + 1);
            State.ServerPrincipals.Add(new Principal { Id = id, Name = name, Type = ServerState.Same(parts[0], "BUILTIN") ? "G" : "U", Sid = sid });
            return Changed();
        }

        Principal ServerLogin(string name, string verb)
        {
            Principal login = ServerState.FindPrincipal(State.ServerPrincipals, name);
            if (login == null || login.Type == "R") throw new SqlServerError(15151, 16, "Cannot " + verb + " the login '" + name + "', because it does not exist or you do not have permission.");
            return login;
        }

        List<ResultSet> RenameLogin(string oldName, string newName)
        {
            Principal login = ServerLogin(oldName, "alter");
            if (ServerState.FindPrincipal(State.ServerPrincipals, newName) != null) throw new SqlServerError(15025, 16, "The server principal '" + newName + "' already exists.");
            login.Name = newName;
            return Changed();
        }

        List<ResultSet> DropLogin(string name)
        {
            Principal login = ServerLogin(name, "drop");
            State.ServerPrincipals.Remove(login);
            State.ServerRoleMembers.RemoveAll(x => x.MemberId == login.Id);
            return Changed();
        }

        List<ResultSet> ServerRoleMember(string loginName, string roleName, bool add)
        {
            Principal login = ServerState.FindPrincipal(State.ServerPrincipals, loginName);
            if (login == null || login.Type == "R") throw new SqlServerError(15007, 16, "'" + loginName + "' is not a valid login or you do not have permission.");
            Principal role = ServerState.FindPrincipal(State.ServerPrincipals, roleName);
            if (role == null || role.Type != "R" || role.Name == "public") throw new SqlServerError(15402, 16, "'" + roleName + "' is not a fixed server role.");
            State.ServerRoleMembers.RemoveAll(x => x.RoleId == role.Id && x.MemberId == login.Id);
            if (add) State.ServerRoleMembers.Add(new Membership { RoleId = role.Id, MemberId = login.Id });
            return Changed();
        }

        List<ResultSet> ServerRolesOf(int memberId)
        {
            return Principals(State.ServerRoleMembers.Where(x => x.MemberId == memberId).Select(x => State.ServerPrincipals.Find(r => r.Id == x.RoleId)).Where(r => r != null));
        }

        static List<ResultSet> Principals(IEnumerable<Principal> principals)
        {
            return Sets(Table(new[] { new Column("principal_id", ColType.Int), new Column("name", ColType.NVarChar), new Column("type", ColType.NVarChar), new Column("sid", ColType.VarBinary) }, principals.Select(x => new object[] { x.Id, x.Name, x.Type, x.Sid })));
        }

        object SidName(string hex)
        {
            byte[] sid = new byte[hex.Length / 2];
            for (int i = 0; i < sid.Length; i++) sid[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
            Principal login = State.ServerPrincipals.Find(x => x.Sid != null && x.Sid.SequenceEqual(sid));
            if (login != null) return login.Name;
            return sid.SequenceEqual(BuiltinUsersSid) ? "BUILTIN\\Users" : null;
        }

        List<ResultSet> CreateUser(Database db, string name)
        {
            Principal login = ServerState.FindPrincipal(State.ServerPrincipals, name);
            if (login == null || login.Type == "R") throw new SqlServerError(15007, 16, "'" + name + "' is not a valid login or you do not have permission.");
            if (ServerState.FindPrincipal(db.Principals, name) != null) throw new SqlServerError(15023, 16, "User, group, or role '" + name + "' already exists in the current database.");
            db.Principals.Add(new Principal { Id = Math.Max(5, db.Principals.Where(x => x.Id < 16384).Max(x => x.Id) + 1), Name = login.Name, Type = login.Type, Sid = login.Sid });
            return Changed();
        }

        List<ResultSet> CreateRole(Database db, string name)
        {
            if (ServerState.FindPrincipal(db.Principals, name) != null) throw new SqlServerError(15023, 16, "User, group, or role '" + name + "' already exists in the current database.");
            db.Principals.Add(new Principal { Id = Math.Max(16400, db.Principals.Max(x => x.Id) + 1), Name = name, Type = "R" });
            return Changed();
        }

        List<ResultSet> Grant(Database db, string permissions, string name)
        {
            Principal principal = ServerState.FindPrincipal(db.Principals, name);
            if (principal == null) throw new SqlServerError(15151, 16, "Cannot find the user '" + name + "', because it does not exist or you do not have permission.");
            foreach (string permission in permissions.Split(','))
            {
                // Any word is stored as a permission; SQL Server rejects names that are not
                // permissions.
                string p = permission.Trim().ToUpperInvariant();
                if (!principal.Permissions.Contains(p)) principal.Permissions.Add(p);
            }
            return Changed();
        }

        List<ResultSet> RoleMember(Database db, string roleName, string userName, bool add)
        {
            Principal role = ServerState.FindPrincipal(db.Principals, roleName);
            if (role == null || role.Type != "R") throw new SqlServerError(15014, 16, "The role '" + roleName + "' does not exist in the current database.");
            Principal user = ServerState.FindPrincipal(db.Principals, userName);
            if (user == null) throw new SqlServerError(15410, 11, "User or role '" + userName + "' does not exist in this database.");
            db.RoleMembers.RemoveAll(x => x.RoleId == role.Id && x.MemberId == user.Id);
            if (add) db.RoleMembers.Add(new Membership { RoleId = role.Id, MemberId = user.Id });
            return Changed();
        }

        object IsRoleMember(Database db, string roleName, string userName)
        {
            Principal role = ServerState.FindPrincipal(db.Principals, roleName);
            Principal user = ServerState.FindPrincipal(db.Principals, userName);
            if (role == null || role.Type != "R" || user == null) return null;
            bool owner = user.Name == "dbo" && role.Name == "db_owner";
            // Only direct memberships count. IS_ROLEMEMBER on SQL Server also follows nested roles
            // and Windows group membership.
            return owner || db.RoleMembers.Any(x => x.RoleId == role.Id && x.MemberId == user.Id) ? 1 : 0;
        }

        List<ResultSet> DropSchema(Database db, string name)
        {
            // Drops any listed schema, dbo and sys included, without checking for objects in it;
            // SQL Server refuses both cases.
            if (db.Schemas.RemoveAll(x => ServerState.Same(x, name)) == 0) throw new SqlServerError(3701, 11, "Cannot drop the schema '" + name + "', because it does not exist or you do not have permission.");
            return Changed();
        }

        List<ResultSet> DropUser(Database db, string name)
        {
            Principal user = ServerState.FindPrincipal(db.Principals, name);
            if (user == null || user.Type == "R" || user.Id < 5) throw new SqlServerError(15151, 16, "Cannot drop the user '" + name + "', because it does not exist or you do not have permission.");
            db.Principals.Remove(user);
            db.RoleMembers.RemoveAll(x => x.MemberId == user.Id);
            return Changed();
        }

        static List<ResultSet> SpaceUsed(Database db)
        {
            // The log counts as a fixed 1024 KB and unallocated space is always 1.00 MB, where SQL
            // Server reads the files. A new database gives 1800 + 600 + 800 + 1024 = 4224 KB.
            long size = db.DataKB + db.IndexKB + db.UnusedKB + 1024;
            ResultSet database = new ResultSet(new Column("database_name", ColType.NVarChar), new Column("database_size", ColType.NVarChar), new Column("unallocated space", ColType.NVarChar))
                .Add(db.Name, (size / 1024.0).ToString("0.00", CultureInfo.InvariantCulture) + " MB", "1.00 MB");
            ResultSet usage = new ResultSet(new Column("reserved", ColType.NVarChar), new Column("data", ColType.NVarChar), new Column("index_size", ColType.NVarChar), new Column("unused", ColType.NVarChar))
                .Add((db.DataKB + db.IndexKB + db.UnusedKB) + " KB", db.DataKB + " KB", db.IndexKB + " KB", db.UnusedKB + " KB");
            return Sets(database, usage);
        }

        /// <summary>
        /// Releases the unused space of the database (0 is the current one); TRUNCATEONLY moves no
        /// pages, so only the free space past the last used page, half of it here, goes.
        /// </summary>
        List<ResultSet> Shrink(Session session, int dbId, int percent, bool truncateOnly)
        {
            Database db = dbId == 0 ? Db(session) : State.Databases.Find(d => d.Id == dbId);
            if (db == null) throw new SqlServerError(2520, 16, "Could not find database ID " + dbId + ". The database ID either does not exist, or the database is not online.");
            long keep = (db.DataKB + db.IndexKB) * percent / 100;
            // With 10 percent, keep = (1800 + 600) * 10 / 100 = 240, so 800 unused KB become 240.
            // Pages are then (2400 + 240) / 8 = 330.
            db.UnusedKB = truncateOnly ? db.UnusedKB / 2 : Math.Min(db.UnusedKB, keep);
            State.Save();
            ResultSet set = new ResultSet(new Column("DbId", ColType.Int), new Column("FileId", ColType.Int), new Column("CurrentSize", ColType.Int), new Column("MinimumSize", ColType.Int), new Column("UsedPages", ColType.Int), new Column("EstimatedPages", ColType.Int));
            int pages = (int)((db.DataKB + db.IndexKB + db.UnusedKB) / 8);
            // Returns one row for file 1 with a fixed minimum of 288 pages; SQL Server returns a
            // row per file it shrank.
            return Sets(set.Add(db.Id, 1, pages, 288, pages, pages));
        }

        List<ResultSet> FileList(string device)
        {
            // Takes the latest backup recorded for the device. SQL Server reads the file's first
            // backup set unless FILE is given.
            Backup backup = State.Backups.LastOrDefault(b => ServerState.Same(b.PhysicalDeviceName, device));
            if (backup == null) throw new SqlServerError(3201, 16, "Cannot open backup device '" + device + "'. Operating system error 2(The system cannot find the file specified.).");
            return Sets(Table(new[] { new Column("LogicalName", ColType.NVarChar), new Column("PhysicalName", ColType.NVarChar), new Column("Type", ColType.NVarChar), new Column("FileGroupName", ColType.NVarChar), new Column("FileId", ColType.BigInt) },
                backup.Files.Select(f => new object[] { f.LogicalName, f.PhysicalName, f.Type == 1 ? "L" : "D", f.Type == 1 ? null : f.FileGroupName, (long)f.FileId })));
        }
    }
}
