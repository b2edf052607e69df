/*
 * Wraps one SqlConnection to a SQL Server instance and runs administrative T-SQL through it:
 * server version and edition, Windows logins, database users and roles, server roles, database
 * files, size, backup, restore and creation dates, shrinking, renaming, creating and dropping
 * databases, and MOVE clauses for a restore. The constructors work out server and instance names,
 * build or adopt the connection, then call Init, which reads version and edition and creates typed
 * table adapters that share that same connection. Public methods that run commands open the
 * connection only if it is not open, and in a finally block close it only if it was Closed at
 * entry, so a caller that holds it open keeps it open. Account names without a backslash are
 * prefixed with the server name, and every name or value put into SQL text goes through one of two
 * quoting helpers. Security methods gather SQL error messages into a returned string, where an
 * empty string means no error was caught.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using TorroZo.DsSmoTableAdapters;

namespace TorroZo
{
    /// <summary>
    /// Owns the table adapters it creates in Init; Dispose releases three of them, while the
    /// connection is a public field the caller can still use afterwards.
    /// </summary>
    public class LannezoSmo : IDisposable
    {
        /// <summary>
        /// Values returned by GetRoleMember, ordered from no access up to full database ownership.
        /// </summary>
        public enum LannezoSmoRoleTypes : int
        {
            none = 0,
            db_reader_writer = 1,
            db_owner = 2,
        };

        /// <summary>
        /// Server or instance text and database name that actually worked at construction;
        /// SqlConnectionString rebuilds a connection string from these two.
        /// </summary>
        readonly string ServerInstance;
        readonly string SqlDatabaseName;

        /// <summary>
        /// Parsed from the part before the first backslash; also used to qualify bare account names
        /// such as "bob" as "SqlServerName\bob".
        /// </summary>
        public readonly string SqlServerName;
        /// <summary>
        /// The part after the first backslash, or "MSSQLSERVER" when the source names no instance.
        /// </summary>
        public readonly string SqlInstanceName;
        /// <summary>
        /// Set through Init by ref; it keeps its default when reading the server version fails.
        /// </summary>
        public readonly System.Version SqlServerVersion;
        /// <summary>
        /// Holds SERVERPROPERTY('Edition'), or the exception message when Init could not read it.
        /// </summary>
        public readonly string SqlServerEdition;
        public readonly SqlConnection Connection;

        DatabaseFilesTableAdapter taDatabaseFiles = null;
        ServerPrincipalsTableAdapter taServerPrincipals = null;
        DatabasePrincipalsTableAdapter taDatabasePrincipals = null;
        DefaultPathTableAdapter taDefaultPath = null;

        /// <summary>
        /// Read once in Init and kept; GetDefaultFilepath uses its first row.
        /// </summary>
        DsSmo.DefaultPathDataTable dtDefaultPath = null;

        /// <summary>
        /// Passes an empty database name to the two-argument constructor.
        /// </summary>
        public LannezoSmo(string ServerAndInstance)
            : this(ServerAndInstance, "")
        {
        }

        /// <summary>
        /// When the global flag is set, ";App=LannezoSmo" is appended; ADO.NET pools by exact
        /// connection string, so these connections then sit in a pool apart from others built on
        /// the same base string.
        /// </summary>
        public static SqlConnection NewSqlConnection(string connectionString)
        {
            if (RENVATIX.GlobalVersion.SeparateConnectionPools)
                return new SqlConnection(connectionString + ";App=LannezoSmo");
            return new SqlConnection(connectionString);
        }

        /// <summary>
        /// Doubles every "]" so the name can sit between [ and ] in T-SQL, e.g. "a]b" becomes
        /// "a]]b"; null is returned as is.
        /// </summary>
        static string QuoteIdentifier(string name)
        {
            return name == null ? name : name.Replace("]", "]]");
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside '...' in T-SQL, e.g. "O'Neil"
        /// becomes "O''Neil"; null is returned as is.
        /// </summary>
        static string QuoteLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Splits on backslash, e.g. "SRV\SQLEXPRESS" gives server "SRV" and instance "SQLEXPRESS",
        /// while "SRV" alone gives instance "MSSQLSERVER".
        /// </summary>
        public LannezoSmo(string ServerAndInstance, string DbName)
        {
            string[] si = ServerAndInstance.Split(new Char[] { '\\' });
            SqlServerName = si[0];
            SqlInstanceName = (si.Length >= 2) ? si[1] : "MSSQLSERVER";

            // For "SRV\MSSQLSERVER" it first tries the plain server name "SRV" (12 characters cut
            // off, the length of "\MSSQLSERVER"); if building the connection or Init throws, it
            // retries with the full text. The readonly fields may be set in either branch because
            // this is the constructor.
            if (ServerAndInstance.ToUpperInvariant().EndsWith(@"\MSSQLSERVER"))
                try
                {
                    Connection = NewSqlConnection(RENVATIX.MekmSqlSettings.GetSqlConnectionString(ServerAndInstance.Substring(0, ServerAndInstance.Length - 12), DbName));
                    Init(ref SqlServerVersion, ref SqlServerEdition);
                    ServerInstance = ServerAndInstance.Substring(0, ServerAndInstance.Length - 12);
                    SqlDatabaseName = DbName;
                }
                catch
                {
                    Connection = NewSqlConnection(RENVATIX.MekmSqlSettings.GetSqlConnectionString(ServerAndInstance, DbName));
                    Init(ref SqlServerVersion, ref SqlServerEdition);
                    ServerInstance = ServerAndInstance;
                    SqlDatabaseName = DbName;
                }
            else
            {
                Connection = NewSqlConnection(RENVATIX.MekmSqlSettings.GetSqlConnectionString(ServerAndInstance, DbName));
                Init(ref SqlServerVersion, ref SqlServerEdition);
                ServerInstance = ServerAndInstance;
                SqlDatabaseName = DbName;
            }
        }

        /// <summary>
        /// Adopts a connection built elsewhere; server and instance come from its DataSource, and
        /// ServerInstance and SqlDatabaseName are taken from it so SqlConnectionString can describe
        /// it again.
        /// </summary>
        public LannezoSmo(SqlConnection Connection)
        {
            string[] si = Connection.DataSource.Split(new Char[] { '\\' });
            SqlServerName = si[0];
            SqlInstanceName = (si.Length >= 2) ? si[1] : "MSSQLSERVER";
            this.Connection = Connection;
            Init(ref SqlServerVersion, ref SqlServerEdition);
            ServerInstance = Connection.DataSource;
            SqlDatabaseName = Connection.Database;
        }

        /// <summary>
        /// The readonly version and edition fields are passed by ref, which the language allows
        /// only from a constructor, so Init must stay constructor-only to write them.
        /// </summary>
        void Init(ref System.Version version, ref string edition)
        {
            try
            {
                ConnectionState InitialState = Connection.State;
                // State is a flag set, so only a state without the Open bit triggers Open; the
                // finally closes only when the state was Closed, leaving a caller's open
                // connection as it was.
                if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
                try
                {
                    // Connection.ServerVersion is text such as "15.00.2000", which Version parses
                    // to major 15, minor 0, build 2000; the version-name properties read these
                    // parts.
                    version = new Version(Connection.ServerVersion);
                    using (SqlCommand cmd = new SqlCommand("SELECT SERVERPROPERTY('Edition') AS Edition", Connection))
                    {
                        edition = cmd.ExecuteScalar().ToString();
                    }
                }
                finally
                {
                    if (InitialState == ConnectionState.Closed) Connection.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed Open, is swallowed here and only leaves its
                // message in the edition; the adapter setup below still runs.
                edition = ex.Message;
            }

            // Each adapter is pointed at this instance's connection so its queries go to the same
            // server and database.
            taDatabaseFiles = new DatabaseFilesTableAdapter();
            taDatabaseFiles.Connection = Connection;

            taServerPrincipals = new ServerPrincipalsTableAdapter();
            taServerPrincipals.Connection = Connection;

            taDatabasePrincipals = new DatabasePrincipalsTableAdapter();
            taDatabasePrincipals.Connection = Connection;

            taDefaultPath = new DefaultPathTableAdapter();
            taDefaultPath.Connection = Connection;
            // This query runs outside the try above, so an error here propagates to the
            // constructor, which for "\MSSQLSERVER" names triggers the retry with the full name.
            dtDefaultPath = taDefaultPath.GetData();
        }

        public string SqlConnectionString { get { return RENVATIX.MekmSqlSettings.GetSqlConnectionString(ServerInstance, SqlDatabaseName); } }

        /// <summary>
        /// Releases the three adapters and nulls them, so calling Dispose twice does nothing more;
        /// the connection itself is not closed or disposed here.
        /// </summary>
        public void Dispose()
        {
            if (taDatabaseFiles != null)
            {
                taDatabaseFiles.Dispose();
                taDatabaseFiles = null;
            }
            if (taServerPrincipals != null)
            {
                taServerPrincipals.Dispose();
                taServerPrincipals = null;
            }
            if (taDatabasePrincipals != null)
            {
                taDatabasePrincipals.Dispose();
                taDatabasePrincipals = null;
            }
        }

        /// <summary>
        /// Needs an open connection from the caller. Creates a Windows login, then a database user
        /// of the same name; a failed login with a successful user returns "", and a failed user
        /// returns both messages joined by a newline, or only its own.
        /// </summary>
        string CreateDatabaseLogin(string User)
        {
            string result = "";
            using (SqlCommand cmd = new SqlCommand(String.Format("CREATE LOGIN [{0}] FROM WINDOWS", QuoteIdentifier(User)), Connection))
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
            using (SqlCommand cmd = new SqlCommand(String.Format("CREATE USER [{0}]", QuoteIdentifier(User)), Connection))
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (result != "")
                        return result + "\n" + ex.Message;
                    else
                        return ex.Message;
                }
            return "";
        }

        /// <summary>
        /// Ensures login and user exist, then adds the account to each database role via
        /// sp_addrolemember, whose arguments are role first, then member.
        /// </summary>
        public string Grant(string User, params string[] roles)
        {
            if (!User.Contains("\\")) User = SqlServerName + "\\" + User;

            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                // A failure here is often just an existing login or user, so its message is kept
                // aside and reported only when no role could be added.
                string login_check = CreateDatabaseLogin(User);
                StringBuilder sb = new StringBuilder();
                int added_count = 0;
                foreach (string role in roles)
                    using (SqlCommand cmd = new SqlCommand(String.Format("EXEC sp_addrolemember '{0}', '{1}'", QuoteLiteral(role), QuoteLiteral(User)), Connection))
                        try
                        {
                            cmd.ExecuteNonQuery();
                            added_count++;
                        }
                        catch (Exception ex)
                        {
                            if (sb.Length > 0) sb.AppendLine();
                            sb.AppendLine(ex.Message);
                        }
                // Example: login creation fails and both roles fail, so the result is the login
                // message, a newline, then the role messages; if any role succeeded, only role
                // messages are returned.
                if ((added_count > 0) || (login_check == ""))
                    return sb.ToString();
                else
                    return login_check + "\n" + sb.ToString();
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }


        /// <summary>
        /// Removes the account from each listed database role; each failure adds its message on a
        /// new line, and an empty result means every call succeeded or no roles were given.
        /// </summary>
        public string UnGrant(string User, params string[] roles)
        {
            if (!User.Contains("\\")) User = SqlServerName + "\\" + User;

            StringBuilder sb = new StringBuilder();
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                int removed_count = 0;
                foreach (string role in roles)
                    using (SqlCommand cmd = new SqlCommand(String.Format("EXEC sp_droprolemember '{0}', '{1}'", QuoteLiteral(role), QuoteLiteral(User)), Connection))
                        try
                        {
                            cmd.ExecuteNonQuery();
                            removed_count++;
                        }
                        catch (Exception ex)
                        {
                            if (sb.Length > 0) sb.AppendLine();
                            sb.AppendLine(ex.Message);
                        }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Asks the server for the login name of a fixed SID literal; returns "" when the result is
        /// not a string or when any error occurs.
        /// </summary>
        string GetBuiltinUser()
        {
            string result = "";
            try
            {
                object res;
                using (SqlCommand cmd = new SqlCommand("select suser_sname(0x01020000000000052000000021020000)", Connection))
                {
                    ConnectionState InitialState = Connection.State;
                    if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
                    try
                    {
                        res = cmd.ExecuteScalar();
                    }
                    finally
                    {
                        if (InitialState == ConnectionState.Closed) Connection.Close();
                    }
                }
                if ((res != null) && (res.GetType() == typeof(System.String)))
                    result = System.Convert.ToString(res);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Chooses a name for the local users group: first the server's answer, else the local
        /// Windows name from the well-known BuiltinUsersSid.
        /// </summary>
        public string GetBuiltinUsersName()
        {
            string result = GetBuiltinUser();
            if (result == "") result = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount)).Value;
            // The candidate is returned at once only if it already holds db_owner or both data
            // reader and writer roles in this database.
            if (GetRoleMember(result) != LannezoSmoRoleTypes.none)
                return result;

            // Tries the 3 prefixes times 5 suffixes, 15 names in this order, and returns the first
            // with a role; if none has one, the first candidate is returned anyway.
            string[] prefixs = new string[] { "BUILTIN\\", @"VORDEFINIERT\", @"INGEBOUWD\" };
            string[] suffixs = new string[] { "Users", "Benutzer", "Utilisateurs", "Gebruikers", "Usuarios" };
            foreach (string prefix in prefixs)
                foreach (string suffix in suffixs)
                    if (GetRoleMember(prefix + suffix) != LannezoSmoRoleTypes.none)
                        return prefix + suffix;
            return result;
        }

        /// <summary>
        /// db_owner is checked first and wins; db_reader_writer needs both db_datareader and
        /// db_datawriter, so a user with only one of them gets none.
        /// </summary>
        public LannezoSmoRoleTypes GetRoleMember(string User)
        {
            if (!User.Contains("\\")) User = SqlServerName + "\\" + User;

            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                if (IsRoleMember(User, "db_owner")) return LannezoSmoRoleTypes.db_owner;
                if (IsRoleMember(User, "db_datareader") && IsRoleMember(User, "db_datawriter")) return LannezoSmoRoleTypes.db_reader_writer;
                return LannezoSmoRoleTypes.none;
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Needs an open connection from the caller. is_rolemember yields 1, 0 or NULL; NULL, any
        /// value other than 1, or any exception all count as false.
        /// </summary>
        bool IsRoleMember(string User, string role)
        {
            using (SqlCommand cmd = new SqlCommand(String.Format("SELECT is_rolemember('{0}', '{1}')", QuoteLiteral(role), QuoteLiteral(User)), Connection))
                try
                {
                    object result = cmd.ExecuteScalar();
                    if (result == null) return false;
                    if (result.GetType() == typeof(System.DBNull)) return false;
                    if (Convert.ToInt32(result) != 1) return false;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
        }

        /// <summary>
        /// The role is created only when no database principal of that name exists. The permissions
        /// are then granted each time, joined as one statement, e.g. ("SELECT", "INSERT") on R
        /// gives "GRANT SELECT, INSERT TO [R]". Permissions are inserted as written.
        /// </summary>
        public void CreateDatabaseRole(string Role, params string[] Permissions)
        {
            // Uses the caller's Open/Closed pattern; a failing CREATE ROLE or GRANT throws to the
            // caller after the connection is restored.
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                // A null count from the adapter is taken as 0, so the role is then created.
                if (taDatabasePrincipals.CountbyName(Role).GetValueOrDefault() == 0)
                {
                    using (SqlCommand cmd = new SqlCommand(String.Format("CREATE ROLE [{0}]", QuoteIdentifier(Role)), Connection))
                        cmd.ExecuteNonQuery();
                }

                StringBuilder sb = new StringBuilder();
                sb.Append("GRANT ");
                bool first = true;
                foreach (string perm in Permissions)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(", ");
                    sb.Append(perm);
                }
                sb.Append(" TO ");
                sb.Append("[" + QuoteIdentifier(Role) + "]");
                using (SqlCommand cmd = new SqlCommand(sb.ToString(), Connection))
                    cmd.ExecuteNonQuery();
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Returns "" when the user is absent or dropped, and the DROP USER message otherwise.
        /// </summary>
        public string DropDbUser(string User)
        {
            if (!User.Contains("\\")) User = SqlServerName + "\\" + User;
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                // Checks sysusers first; a null, DBNull or zero count ends the method with "". If
                // this check itself throws, the drop steps still run.
                using (SqlCommand cmd = new SqlCommand(String.Format("SELECT COUNT(name) FROM sysusers where name='{0}'", QuoteLiteral(User)), Connection))
                    try
                    {
                        object o = cmd.ExecuteScalar();
                        if (o == null)
                            return "";
                        if (o.GetType() == typeof(System.DBNull))
                            return "";
                        if (Convert.ToInt32(o) == 0)
                            return "";
                    }
                    catch { }

                // A schema with the user's name is dropped first because SQL Server refuses DROP
                // USER while that user owns a schema; a failure here, such as no such schema, is
                // ignored.
                using (SqlCommand cmd = new SqlCommand(String.Format("DROP SCHEMA [{0}]", QuoteIdentifier(User)), Connection))
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch { }

                using (SqlCommand cmd = new SqlCommand(String.Format("DROP USER [{0}]", QuoteIdentifier(User)), Connection))
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
            return "";
        }

        #region Informations sur le serveur

        /// <summary>
        /// Maps major.minor to a product name, e.g. 10.50 gives "Microsoft SQL Server 2008 R2";
        /// pairs not listed fall back to the raw numbers, e.g. 17.0 gives "Microsoft SQL Server
        /// 17.0".
        /// </summary>
        public string SqlServerVersionName
        {
            get
            {
                if (SqlServerVersion.Major == 9) return "Microsoft SQL Server 2005";
                if ((SqlServerVersion.Major == 10) && (SqlServerVersion.Minor == 0)) return "Microsoft SQL Server 2008";
                if ((SqlServerVersion.Major == 10) && (SqlServerVersion.Minor == 50)) return "Microsoft SQL Server 2008 R2";
                if ((SqlServerVersion.Major == 11) && (SqlServerVersion.Minor == 0)) return "Microsoft SQL Server 2012";
                if ((SqlServerVersion.Major == 12) && (SqlServerVersion.Minor == 0)) return "Microsoft SQL Server 2014";
                if ((SqlServerVersion.Major == 13) && (SqlServerVersion.Minor == 0)) return "Microsoft SQL Server 2016";
                if ((SqlServerVersion.Major == 14) && (SqlServerVersion.Minor == 0)) return "Microsoft SQL Server 2017";
                if ((SqlServerVersion.Major == 15) && (SqlServerVersion.Minor == 0)) return "Microsoft SQL Server 2019";
                if ((SqlServerVersion.Major == 16) && (SqlServerVersion.Minor == 0)) return "Microsoft SQL Server 2022";
                return "Microsoft SQL Server " + SqlServerVersion.Major + "." + SqlServerVersion.Minor;
            }
        }

        /// <summary>
        /// Same mapping as SqlServerVersionName but returns only the year label, and "" for any
        /// pair not listed.
        /// </summary>
        public string SqlServerVersionNameShort
        {
            get
            {
                if (SqlServerVersion.Major == 9) return "2005";
                if ((SqlServerVersion.Major == 10) && (SqlServerVersion.Minor == 0)) return "2008";
                if ((SqlServerVersion.Major == 10) && (SqlServerVersion.Minor == 50)) return "2008R2";
                if ((SqlServerVersion.Major == 11) && (SqlServerVersion.Minor == 0)) return "2012";
                if ((SqlServerVersion.Major == 12) && (SqlServerVersion.Minor == 0)) return "2014";
                if ((SqlServerVersion.Major == 13) && (SqlServerVersion.Minor == 0)) return "2016";
                if ((SqlServerVersion.Major == 14) && (SqlServerVersion.Minor == 0)) return "2017";
                if ((SqlServerVersion.Major == 15) && (SqlServerVersion.Minor == 0)) return "2019";
                if ((SqlServerVersion.Major == 16) && (SqlServerVersion.Minor == 0)) return "2022";
                return "";
            }
        }

        /// <summary>
        /// Case-insensitive prefix test on the edition text, e.g. "Express Edition (64-bit)" gives
        /// true.
        /// </summary>
        public bool IsExpressEdition
        {
            get
            {
                return SqlServerEdition.ToLowerInvariant().StartsWith("express");
            }
        }
        #endregion

        /// <summary>
        /// Runs the adapter query on the shared connection and returns a fresh table each call.
        /// </summary>
        public DsSmo.DatabaseFilesDataTable GetDatabaseFiles()
        {
            return taDatabaseFiles.GetData();
        }

        /// <summary>
        /// Scans rows of type 0, keeping the last physical name seen, but stops at the first one
        /// ending in ".mdf"; with no type 0 rows it returns "".
        /// </summary>
        public string GetPrimaryFilename()
        {
            string fname = "";
            foreach (DsSmo.DatabaseFilesRow r in GetDatabaseFiles())
                if (r.type == 0)
                {
                    fname = r.physical_name;
                    if (fname.ToLowerInvariant().EndsWith(".mdf")) break;
                }
            return fname;
        }
        /// <summary>
        /// Same selection as GetPrimaryFilename, then returns only the directory part of the chosen
        /// file.
        /// </summary>
        public string GetPrimaryFilepath()
        {
            string fname = "";
            foreach (DsSmo.DatabaseFilesRow r in GetDatabaseFiles())
                if (r.type == 0)
                {
                    fname = r.physical_name;
                    if (fname.ToLowerInvariant().EndsWith(".mdf")) break;
                }
            return Path.GetDirectoryName(fname);
        }

        /// <summary>
        /// Uses the cached default path when Init read at least one row, otherwise the folder of
        /// the primary data file.
        /// </summary>
        public string GetDefaultFilepath()
        {
            if ((dtDefaultPath?.Count ?? 0) > 0)
                return dtDefaultPath[0].DefaultFile.ToString();
            return GetPrimaryFilepath();
        }

        /// <summary>
        /// Returns the number that starts the first "reserved" column of sp_spaceused, e.g. "2048
        /// KB" gives 2048, or 0 when no such column is found.
        /// </summary>
        public long GetUsedDatabaseSize()
        {
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                // Both result sets of sp_spaceused are filled into the DataSet, so the column
                // search runs across every table.
                using (SqlCommand command = new SqlCommand("sp_spaceused", Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = 60; // 1 minutes
                    using (SqlDataAdapter da = new SqlDataAdapter(command))
                        using (DataSet ds = new DataSet())
                        {
                            da.Fill(ds);
                            foreach (DataTable dt in ds.Tables)
                                foreach (DataColumn dc in dt.Columns)
                                    if (dc.ColumnName.ToLowerInvariant().StartsWith("reserved"))
                                    {
                                            // Only row 0 is read; text that does not start with an
                                            // integer makes long.Parse throw.
                                            return long.Parse(dt.Rows[0][dc].ToString().Split(new char[] { ' ' })[0]) ;
                                    }
                            return 0;
                        }
                }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }


        /// <summary>
        /// Finds the newest backup start time for the connection's current database in msdb; with
        /// no backups MAX returns NULL, which arrives as DBNull and gives null.
        /// </summary>
        public DateTime? GetLastBackupDate()
        {
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                using (SqlCommand cmd = new SqlCommand(string.Format("SELECT MAX([backup_start_date]) as [LastBackupDate] FROM msdb..[backupset] where database_name='{0}'", QuoteLiteral(Connection.Database)), Connection))
                {
                    object result = cmd.ExecuteScalar();
                    if ((result == null) || (result.GetType() != typeof(DateTime)))
                        return null;
                    return (DateTime)result;
                }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Newest restore time recorded in msdb for the current database as destination, or null
        /// when none is recorded.
        /// </summary>
        public DateTime? GetLastRestoreDate()
        {
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                using (SqlCommand cmd = new SqlCommand(string.Format("SELECT MAX([restore_date]) as [RestoreDate] FROM msdb..[restorehistory] where destination_database_name='{0}'", QuoteLiteral(Connection.Database)), Connection))
                {
                    object result = cmd.ExecuteScalar();
                    if ((result == null) || (result.GetType() != typeof(DateTime)))
                        return null;
                    return (DateTime)result;
                }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Creation time of the current database from sys.databases, or null when the row is not
        /// found.
        /// </summary>
        public DateTime? GetDatabaseCreationDate()
        {
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                using (SqlCommand cmd = new SqlCommand(string.Format("SELECT create_date FROM sys.databases WHERE name='{0}'", QuoteLiteral(Connection.Database)), Connection))
                {
                    object result = cmd.ExecuteScalar();
                    if ((result == null) || (result.GetType() != typeof(DateTime)))
                        return null;
                    return (DateTime)result;
                }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Database id 0 in DBCC SHRINKDATABASE means the current database of the connection; size
        /// is the target percent of free space, and TRUNCATEONLY only releases free space at the
        /// end of the files.
        /// </summary>
        public void Shrink(int size, bool TruncateOnly)
        {
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                if (TruncateOnly)
                {
                    using (SqlCommand cmd = new SqlCommand(String.Format("DBCC SHRINKDATABASE (0, {0}, TRUNCATEONLY)", size), Connection))
                    {
                        // A timeout of 0 lets the shrink run without a client-side time limit.
                        cmd.CommandTimeout = 0;
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand cmd = new SqlCommand(String.Format("DBCC SHRINKDATABASE (0, {0})", size), Connection))
                    {
                        cmd.CommandTimeout = 0;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Both names are bracket-quoted, so names with spaces or "]" are passed as written.
        /// </summary>
        public void RenameDatabase(string oldName, string newName)
        {
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                using (SqlCommand cmd = new SqlCommand(String.Format("ALTER DATABASE [{0}] Modify Name = [{1}]", QuoteIdentifier(oldName), QuoteIdentifier(newName))
                    , Connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Runs DROP DATABASE on the named database; SQL Server errors, such as the database being
        /// in use, propagate to the caller.
        /// </summary>
        public void DropDatabase(string DbName)
        {
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                using (SqlCommand cmd = new SqlCommand(String.Format("DROP DATABASE [{0}]", QuoteIdentifier(DbName))
                    , Connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Creates the database with server defaults for files and options.
        /// </summary>
        public void CreateDatabase(string DbName)
        {
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                using (SqlCommand cmd = new SqlCommand(String.Format("CREATE DATABASE [{0}]", QuoteIdentifier(DbName)), Connection))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Reads the file list of a backup file and builds one MOVE clause per data or log file,
        /// joined by "," and a line break, for use in a RESTORE ... WITH statement.
        /// </summary>
        public string GetBackupMoveFileList(string backupfilename, string newpathname)
        {
            StringBuilder sb = new StringBuilder();
            // The second and later secondary data and log files get a number, so that no two
            // files are moved to the same path.
            int secondaryFiles = 0;
            // Counts log files so that, with newpathname "base", they map to base_log.ldf,
            // base_log_2.ldf and so on.
            int logFiles = 0;
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                // The initial "sp_spaceused" text is replaced before execution, and CommandType
                // stays Text, so the RESTORE statement runs as written.
                using (SqlCommand command = new SqlCommand("sp_spaceused", Connection))
                {
                    command.CommandTimeout = 0; // unlimited second
                    command.CommandText = "RESTORE FILELISTONLY FROM DISK = @filename";
                    command.Parameters.Clear();
                    // The backup path goes in as a parameter rather than being pasted into the SQL
                    // text.
                    command.Parameters.AddWithValue("@filename", backupfilename);
                    using (SqlDataAdapter da = new SqlDataAdapter(command))
                        using (DataTable dt = new DataTable())
                        {
                            da.SelectCommand.CommandTimeout = 0;
                            da.Fill(dt);
                            // Rows of type D go to PRIMARY as base.mdf, or else to base.ndf,
                            // base_2.ndf and so on; rows of type L go to log names; rows of any
                            // other type get no MOVE clause.
                            foreach (DataRow dr in dt.Rows)
                                if (dr["Type"].ToString().ToUpperInvariant().StartsWith("D"))
                                {
                                    if (dr["FileGroupName"].ToString().ToUpper() == "PRIMARY")
                                    {
                                        if (sb.Length > 0) sb.AppendLine(",");
                                        sb.Append(String.Format("MOVE '{0}' TO '{1}'", QuoteLiteral(dr["LogicalName"].ToString()), QuoteLiteral(newpathname + ".mdf")));
                                    }
                                    else
                                    {
                                        if (sb.Length > 0) sb.AppendLine(",");
                                        sb.Append(String.Format("MOVE '{0}' TO '{1}'", QuoteLiteral(dr["LogicalName"].ToString()), QuoteLiteral(newpathname + (++secondaryFiles > 1 ? "_" + secondaryFiles : "") + ".ndf")));
                                    }
                                }
                                else if (dr["Type"].ToString().ToUpperInvariant().StartsWith("L"))
                                {
                                    if (sb.Length > 0) sb.AppendLine(",");
                                    sb.Append(String.Format("MOVE '{0}' TO '{1}'", QuoteLiteral(dr["LogicalName"].ToString()), QuoteLiteral(newpathname + "_log" + (++logFiles > 1 ? "_" + logFiles : "") + ".ldf")));
                                }
                        }
                }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null count from the adapter counts as 0, so the result is false.
        /// </summary>
        public bool ServerPrincipalExists(string name)
        {
            return (taServerPrincipals.CountByName(name) ?? 0) > 0;
        }

        public DsSmo.ServerPrincipalsDataTable GetServerLogins()
        {
            return taServerPrincipals.GetLogins();
        }

        /// <summary>
        /// Returns the server login of type "G" whose SID, as uppercase hex, equals the SID literal
        /// used by GetBuiltinUser; errors in the loop are ignored.
        /// </summary>
        public string GetBuiltinUsers()
        {
            try
            {
                foreach (DsSmo.ServerPrincipalsRow r in GetServerLogins())
                    if ((r.type == "G") && !r.IssidNull())
                        try
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (byte v in r.sid)
                                sb.Append(v.ToString("X2"));
                            if (sb.ToString() == "01020000000000052000000021020000")
                                return r.name;
                        }
                        catch { }
            }
            catch { }
            // With no match, or on failure, the local Windows name of BuiltinUsersSid is returned.
            return new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount)).Value;
        }

        /// <summary>
        /// Lists the names of the server roles held by the login with this principal id; an empty
        /// list means none were found.
        /// </summary>
        public List<String> GetServerRoles(int principal_id)
        {
            List<string> roles = new List<string>();
            foreach (DsSmo.ServerPrincipalsRow r in taServerPrincipals.GetRolesByLoginID(principal_id))
                roles.Add(r.name);
            return roles;
        }

        /// <summary>
        /// Bare names are qualified with the server name before the lookup.
        /// </summary>
        public List<String> GetServerRoles(string name)
        {
            if (!name.Contains("\\")) name = SqlServerName + "\\" + name;
            List<string> roles = new List<string>();
            foreach (DsSmo.ServerPrincipalsRow r in taServerPrincipals.GetRolesByLoginName(name))
                roles.Add(r.name);
            return roles;
        }

        /// <summary>
        /// Compares role names case-insensitively, e.g. "SysAdmin" matches "sysadmin".
        /// </summary>
        public bool ServerRoleIsMember(string User, string Role)
        {
            if (!User.Contains("\\")) User = SqlServerName + "\\" + User;
            string role = Role.ToLowerInvariant();
            foreach (DsSmo.ServerPrincipalsRow r in taServerPrincipals.GetRolesByLoginName(User))
                if (r.name.ToLowerInvariant() == role)
                    return true;
            return false;
        }

        /// <summary>
        /// Needs an open connection from the caller; returns "" when the login already exists or
        /// was created, else the CREATE LOGIN message.
        /// </summary>
        string ServerLoginCreate(string User)
        {
            if (!ServerPrincipalExists(User))
                using (SqlCommand cmd = new SqlCommand(String.Format("CREATE LOGIN [{0}] FROM WINDOWS", QuoteIdentifier(User)), Connection))
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
            return "";
        }


        /// <summary>
        /// Qualifies a bare name with the server name, then checks the server principals.
        /// </summary>
        public bool ServerLoginExists(string User)
        {
            if (!User.Contains("\\")) User = SqlServerName + "\\" + User;
            return ServerPrincipalExists(User);
        }


        /// <summary>
        /// From is used as given, without the server-name prefix; returns "", the ALTER LOGIN
        /// message, or a "does not exist" text.
        /// </summary>
        public string ServerLoginRename(string From, string To)
        {
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                Console.WriteLine("ServerLoginRename(" + From + ", " + To + ")");
                if (ServerPrincipalExists(From))
                {
                    using (SqlCommand cmd = new SqlCommand(String.Format("ALTER LOGIN [{0}] WITH Name = [{1}]", QuoteIdentifier(From), QuoteIdentifier(To)), Connection))
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            return ex.Message;
                        }
                    return "";
                }
                else
                    return From + " does not exist";
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// A missing login counts as success and returns ""; only a failing DROP LOGIN returns its
        /// message.
        /// </summary>
        public string ServerLoginDrop(string User)
        {
            if (!User.Contains("\\")) User = SqlServerName + "\\" + User;

            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                if (ServerPrincipalExists(User))
                    using (SqlCommand cmd = new SqlCommand(String.Format("DROP LOGIN [{0}]", QuoteIdentifier(User)), Connection))
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            return ex.Message;
                        }
                return "";
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Ensures a Windows login exists, then adds it to each server role; sp_addsrvrolemember
        /// takes the login first and the role second, the reverse of sp_addrolemember.
        /// </summary>
        public string ServerRoleAdd(string User, params string[] roles)
        {
            if (!User.Contains("\\")) User = SqlServerName + "\\" + User;

            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                Console.WriteLine("CreateServerLogin(" + User + ")");
                string login_check = ServerLoginCreate(User);
                // When creation fails, the first login whose lower-cased name is exactly the user
                // stops the scan with the error kept; otherwise the first login ending in the same
                // "\account" is renamed to the user, e.g. "OLDPC\bob" becomes "SRV\bob".
                if (login_check != "")
                {
                    string lowerUser = User.ToLower();
                    string[] userParts = lowerUser.Split(new char[] { '\\' });
                    // accountPart keeps the leading backslash so "\bob" does not match "\jimbob".
                    string accountPart = "\\" + userParts[userParts.Length - 1];
                    foreach (DsSmo.ServerPrincipalsRow r in GetServerLogins().Rows)
                    {
                        Console.WriteLine("- " + r.name);
                        if (r.name.ToLower() == lowerUser)
                            break;
                        if (r.name.ToLower().EndsWith(accountPart))
                        {
                            Console.WriteLine("found");
                            login_check = ServerLoginRename(r.name, User);
                            break;
                        }
                    }
                }

                Console.WriteLine("Result:[" + login_check + "]");
                StringBuilder sb = new StringBuilder();
                int added_count = 0;
                foreach (string role in roles)
                    using (SqlCommand cmd = new SqlCommand(String.Format("EXEC sp_addsrvrolemember '{0}', '{1}'", QuoteLiteral(User), QuoteLiteral(role)), Connection))
                        try
                        {
                            Console.WriteLine(cmd.CommandText);
                            cmd.ExecuteNonQuery();
                            Console.WriteLine("OK");
                            added_count++;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            if (sb.Length > 0) sb.AppendLine();
                            sb.AppendLine(ex.Message);
                        }
                // As in Grant, the login message is returned only when no role was added.
                if ((added_count > 0) || (login_check == ""))
                    return sb.ToString();
                else
                    return login_check + "\n" + sb.ToString();
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
        }

        /// <summary>
        /// Removes the login from each server role; failures are joined one per line, and an empty
        /// result means every call succeeded or no roles were given.
        /// </summary>
        public string ServerRoleDrop(string User, params string[] roles)
        {
            if (!User.Contains("\\")) User = SqlServerName + "\\" + User;

            StringBuilder sb = new StringBuilder();
            ConnectionState InitialState = Connection.State;
            if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
            try
            {
                int removed_count = 0;
                foreach (string role in roles)
                    using (SqlCommand cmd = new SqlCommand(String.Format("EXEC sp_dropsrvrolemember '{0}', '{1}'", QuoteLiteral(User), QuoteLiteral(role)), Connection))
                        try
                        {
                            Console.WriteLine(cmd.CommandText);
                            cmd.ExecuteNonQuery();
                            Console.WriteLine("OK");
                            removed_count++;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            if (sb.Length > 0) sb.AppendLine();
                            sb.AppendLine(ex.Message);
                        }
            }
            finally
            {
                if (InitialState == ConnectionState.Closed) Connection.Close();
            }
            return sb.ToString();
        }

    }
}
