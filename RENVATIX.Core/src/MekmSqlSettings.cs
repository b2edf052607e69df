using System.Data.SqlClient;
using System.Drawing;

namespace RENVATIX
{
    /// <summary>
    /// How this program logs in to SQL Server: Windows authentication unless SQL authentication
    /// is on. Held for the life of the process.
    /// </summary>
    public class MekmSqlSettings
    {
        private static readonly MekmSqlSettings sqlSettings = new MekmSqlSettings();

        public static MekmSqlSettings SqlSettings
        {
            get { return sqlSettings; }
        }

        public string SqlUserName { get; set; } = "";
        public string SqlPassword { get; set; } = "";
        public bool UseSqlAuthentification { get; set; }

        /// <summary>
        /// SQL authentication is on and a user name is known.
        /// </summary>
        public bool IsSqlAuthentification
        {
            get { return UseSqlAuthentification && !string.IsNullOrEmpty(SqlUserName); }
        }

        /// <summary>
        /// The size of the open-database dialog in the service configurator.
        /// </summary>
        public Size OpenDbSize { get; set; } = new Size(517, 528);

        public static string GetSqlConnectionString(string server)
        {
            return GetSqlConnectionString(server, "");
        }

        public static string GetSqlConnectionString(string server, string database)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(SqlSettings.IsSqlAuthentification ? GetSqlConnectionString_SqlAuth(server) : GetSqlConnectionString_WinAuth(server));
            if (!string.IsNullOrEmpty(database)) builder.InitialCatalog = database;
            return builder.ConnectionString;
        }

        public static string GetSqlConnectionString_WinAuth(string server)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.IntegratedSecurity = true;
            return builder.ConnectionString;
        }

        public static string GetSqlConnectionString_SqlAuth(string server)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.UserID = SqlSettings.SqlUserName;
            builder.Password = SqlSettings.SqlPassword;
            return builder.ConnectionString;
        }
    }
}
