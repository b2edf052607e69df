using System;
using RENVATIX;
using TorroZo;

namespace Examples
{
    /// <summary>
    /// SqlAdmin.exe server\instance login password database [user]: logs in with that SQL login,
    /// creates the database, tells its files, size and dates, grants and ungrants database roles
    /// to the user, lists the server logins with their roles, then renames and drops the database.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("SqlAdmin.exe server\\instance login password database [user]");
                return;
            }
            string server = args[0], database = args[3], user = args.Length > 4 ? args[4] : "benutzer";
            MekmSqlSettings.SqlSettings.UseSqlAuthentification = true;
            MekmSqlSettings.SqlSettings.SqlUserName = args[1];
            MekmSqlSettings.SqlSettings.SqlPassword = args[2];
            try
            {
                using (LannezoSmo master = new LannezoSmo(server))
                {
                    Console.WriteLine(master.SqlServerVersionName + " " + master.SqlServerVersion + ", " + master.SqlServerEdition);
                    master.CreateDatabase(database);
                    Console.WriteLine("Created " + database);

                    using (LannezoSmo smo = new LannezoSmo(server, database))
                    {
                        foreach (DsSmo.DatabaseFilesRow file in smo.GetDatabaseFiles())
                        {
                            Console.WriteLine("File: " + file.physical_name + (file.type == 1 ? " (log)" : ""));
                        }
                        Console.WriteLine("Used: " + smo.GetUsedDatabaseSize() + ", created: " + smo.GetDatabaseCreationDate()
                            + ", last backup: " + smo.GetLastBackupDate() + ", last restore: " + smo.GetLastRestoreDate());
                        Console.WriteLine("Grant " + user + ": " + Result(smo.Grant(user, "db_datareader", "db_datawriter")) + " -> " + smo.GetRoleMember(user));
                        Console.WriteLine("UnGrant " + user + ": " + Result(smo.UnGrant(user, "db_datawriter")) + " -> " + smo.GetRoleMember(user));
                    }

                    foreach (DsSmo.ServerPrincipalsRow login in master.GetServerLogins())
                    {
                        Console.WriteLine("Login: " + login.name + " (" + login.type + "): " + string.Join(", ", master.GetServerRoles((int)login["principal_id"])));
                    }

                    master.RenameDatabase(database, database + "_alt");
                    Console.WriteLine("Renamed to " + database + "_alt");
                    master.DropDatabase(database + "_alt");
                    Console.WriteLine("Dropped " + database + "_alt");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// LannezoSmo answers a grant with the error text, empty when it worked.
        /// </summary>
        static string Result(string error)
        {
            return error == "" ? "ok" : error;
        }
    }
}
