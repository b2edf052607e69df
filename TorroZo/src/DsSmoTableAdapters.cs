using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace TorroZo.DsSmoTableAdapters
{
    /// <summary>
    /// Runs an adapter's queries on its Connection, opening it only for the call when it is
    /// closed.
    /// </summary>
    public class DsSmoTableAdapter : Component
    {
        /// <summary>
        /// Must be set before any query runs, because every command is built on it.
        /// </summary>
        public SqlConnection Connection { get; set; }

        protected T Fill<T>(T table, string query, string name, object value) where T : DataTable
        {
            using (SqlCommand command = Command(query, name, value))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                // Fill opens a closed connection and closes it again itself, so unlike Scalar it
                // needs no state handling.
                adapter.Fill(table);
            }
            return table;
        }

        protected int? Scalar(string query, string name, object value)
        {
            using (SqlCommand command = Command(query, name, value))
            {
                // The state is read before opening, so only a connection this call opened gets
                // closed; one the caller opened stays open.
                ConnectionState initialState = Connection.State;
                if ((Connection.State & ConnectionState.Open) != ConnectionState.Open) Connection.Open();
                try
                {
                    object result = command.ExecuteScalar();
                    // The unboxing needs an int, which COUNT(*) returns. COUNT_BIG or any other
                    // type would throw here. No row or NULL gives null.
                    return result == null || result is System.DBNull ? (int?)null : (int)result;
                }
                finally
                {
                    if (initialState == ConnectionState.Closed) Connection.Close();
                }
            }
        }

        private SqlCommand Command(string query, string name, object value)
        {
            SqlCommand command = new SqlCommand(query, Connection);
            // Queries without parameters pass a null name, and then no parameter is added.
            if (name != null) command.Parameters.AddWithValue(name, value);
            return command;
        }
    }

    public class DatabaseFilesTableAdapter : DsSmoTableAdapter
    {
        public DsSmo.DatabaseFilesDataTable GetData()
        {
            return Fill(new DsSmo.DatabaseFilesDataTable(), "SELECT file_id, type, name, physical_name FROM sys.database_files", null, null);
        }
    }

    public class ServerPrincipalsTableAdapter : DsSmoTableAdapter
    {
        const string RolesQuery = "SELECT r.principal_id, r.name, r.type, r.sid FROM sys.server_role_members AS m INNER JOIN sys.server_principals AS r ON r.principal_id = m.role_principal_id ";

        public int? CountByName(string name)
        {
            // Counts every principal type, so a count of 1 can also be a server role with that
            // name.
            return Scalar("SELECT COUNT(*) FROM sys.server_principals WHERE name = @name", "@name", name);
        }

        /// <summary>
        /// The SQL logins, Windows logins and Windows group logins, by name.
        /// </summary>
        public DsSmo.ServerPrincipalsDataTable GetLogins()
        {
            return Fill(new DsSmo.ServerPrincipalsDataTable(), "SELECT principal_id, name, type, sid FROM sys.server_principals WHERE type IN ('S', 'U', 'G') ORDER BY name", null, null);
        }

        public DsSmo.ServerPrincipalsDataTable GetRolesByLoginID(int principal_id)
        {
            // sys.server_role_members holds direct memberships only, so roles reached through a
            // Windows group are not listed.
            return Fill(new DsSmo.ServerPrincipalsDataTable(), RolesQuery + "WHERE m.member_principal_id = @principal_id", "@principal_id", principal_id);
        }

        public DsSmo.ServerPrincipalsDataTable GetRolesByLoginName(string name)
        {
            // An unknown login name gives an empty table, not an error.
            return Fill(new DsSmo.ServerPrincipalsDataTable(), RolesQuery + "INNER JOIN sys.server_principals AS l ON l.principal_id = m.member_principal_id WHERE l.name = @name", "@name", name);
        }
    }

    public class DatabasePrincipalsTableAdapter : DsSmoTableAdapter
    {
        public int? CountbyName(string name)
        {
            return Scalar("SELECT COUNT(*) FROM sys.database_principals WHERE name = @name", "@name", name);
        }
    }

    public class DefaultPathTableAdapter : DsSmoTableAdapter
    {
        public DsSmo.DefaultPathDataTable GetData()
        {
            return Fill(new DsSmo.DefaultPathDataTable(), "SELECT SERVERPROPERTY('InstanceDefaultDataPath') AS DefaultFile", null, null);
        }
    }
}
