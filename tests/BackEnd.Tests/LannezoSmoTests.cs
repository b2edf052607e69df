using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using TorroZo;
using Xunit;

/// <summary>
/// Every test runs against SqlStandIn.Named unless it names another instance. Database names are
/// used unchanged and do not get the "mekm" prefix.
/// </summary>
public class LannezoSmoTests
{
    public LannezoSmoTests()
    {
        // xUnit builds a new instance for each test, so every test starts with an SQL login,
        // whatever an earlier test switched to.
        SqlStandIn.UseSqlLogin();
    }

    /// <summary>
    /// Creates the database only if it is absent, so a test can run again on the same state. The
    /// returned connection is bound to that database, and the caller disposes it.
    /// </summary>
    static LannezoSmo Created(string name)
    {
        using (LannezoSmo master = new LannezoSmo(SqlStandIn.Named))
        {
            if (SqlStandIn.State.FindDatabase(name) == null) master.CreateDatabase(name);
        }
        return new LannezoSmo(SqlStandIn.Named, name);
    }

    [Fact]
    public void ConnectsAndTellsVersionAndEdition()
    {
        using (LannezoSmo smo = new LannezoSmo(SqlStandIn.Named))
        {
            Assert.Equal("Microsoft SQL Server 2019", smo.SqlServerVersionName);
            Assert.Equal("2019", smo.SqlServerVersionNameShort);
            Assert.True(smo.IsExpressEdition);
            Assert.Equal("MEKMTEST", smo.SqlInstanceName);
        }
        using (LannezoSmo smo = new LannezoSmo(SqlStandIn.Host + "\\MSSQLSERVER"))
        {
            Assert.Equal("Microsoft SQL Server 2016", smo.SqlServerVersionName);
            Assert.False(smo.IsExpressEdition);
            Assert.Equal("MSSQLSERVER", smo.SqlInstanceName);
            Assert.Equal(SqlStandIn.Host, new SqlConnectionStringBuilder(smo.SqlConnectionString).DataSource);
        }
    }

    [Fact]
    public void CreatesRenamesShrinksAndDropsADatabase()
    {
        using (LannezoSmo smo = new LannezoSmo(SqlStandIn.Named))
        {
            smo.CreateDatabase("mekmLifecycle");
            // Names are compared without regard to case, so the same name in other letters already
            // exists and the call throws.
            Assert.Throws<SqlException>(() => smo.CreateDatabase("MEKMLIFECYCLE"));
            smo.RenameDatabase("mekmLifecycle", "mekmRenamed");
            Assert.Null(SqlStandIn.State.FindDatabase("mekmLifecycle"));

            using (LannezoSmo db = new LannezoSmo(SqlStandIn.Named, "mekmRenamed"))
            {
                long before = db.GetUsedDatabaseSize();
                // Each shrink must lower the used size further. The failure message lists the
                // sizes.
                db.Shrink(10, true);
                long truncated = db.GetUsedDatabaseSize();
                db.Shrink(10, false);
                Assert.True(before > truncated && truncated > db.GetUsedDatabaseSize(), before + " " + truncated + " " + db.GetUsedDatabaseSize());
            }

            smo.DropDatabase("mekmRenamed");
            Assert.Null(SqlStandIn.State.FindDatabase("mekmRenamed"));
            // Dropping a database that is gone throws instead of being ignored.
            Assert.Throws<SqlException>(() => smo.DropDatabase("mekmRenamed"));
        }
    }

    [Fact]
    public void TellsFilesPathsSizeAndDates()
    {
        using (LannezoSmo smo = Created("mekmInfo"))
        {
            Assert.Equal(2, smo.GetDatabaseFiles().Rows.Count);
            Assert.Equal(Path.Combine(SqlStandIn.DataPath, "mekmInfo.mdf"), smo.GetPrimaryFilename());
            Assert.Equal(SqlStandIn.DataPath, smo.GetPrimaryFilepath());
            // Only the default path ends with a separator. The primary path has none.
            Assert.Equal(SqlStandIn.DataPath + "/", smo.GetDefaultFilepath());
            Assert.Equal(3200, smo.GetUsedDatabaseSize());
            Assert.Equal(new DateTime(2026, 3, 1, 22, 0, 0), smo.GetLastBackupDate());
            Assert.Equal(new DateTime(2026, 3, 2, 8, 30, 0), smo.GetLastRestoreDate());
            // Only the day is compared.
            Assert.Equal(SqlStandIn.State.FindDatabase("mekmInfo").CreateDate.Date, smo.GetDatabaseCreationDate().Value.Date);
        }
        using (LannezoSmo master = new LannezoSmo(SqlStandIn.Named))
        {
            // A database with no backup gives null, not a minimum date.
            Assert.Null(master.GetLastBackupDate());
        }
    }

    [Fact]
    public void GrantsAndDropsDatabaseUsersAndRoles()
    {
        using (LannezoSmo smo = Created("mekmUsers"))
        {
            // A bare account name is qualified with the host, as the next line checks. The empty
            // string means success, and any other text is the error.
            Assert.Equal("", smo.Grant("bob", "db_datareader", "db_datawriter"));
            Assert.NotNull(SqlStandIn.State.FindDatabase("mekmUsers").Principals.Find(p => p.Name == SqlStandIn.Host + "\\bob"));
            // Reader plus writer reports db_reader_writer. Once db_owner is granted it wins.
            // db_datareader left alone reports none.
            Assert.Equal(LannezoSmo.LannezoSmoRoleTypes.db_reader_writer, smo.GetRoleMember("bob"));
            smo.Grant(SqlStandIn.Host + "\\bob", "db_owner");
            Assert.Equal(LannezoSmo.LannezoSmoRoleTypes.db_owner, smo.GetRoleMember("bob"));
            Assert.Equal("", smo.UnGrant("bob", "db_owner", "db_datawriter"));
            Assert.Equal(LannezoSmo.LannezoSmoRoleTypes.none, smo.GetRoleMember("bob"));
            // An unknown role gives a message, not an exception.
            Assert.NotEqual("", smo.UnGrant("bob", "no_such_role"));

            smo.CreateDatabaseRole("mekmRole", "SELECT", "INSERT");
            // Creating an existing role adds the permissions in order rather than replacing them.
            smo.CreateDatabaseRole("mekmRole", "UPDATE");
            Assert.Equal(new[] { "SELECT", "INSERT", "UPDATE" }, SqlStandIn.State.FindDatabase("mekmUsers").Principals.Find(p => p.Name == "mekmRole").Permissions);

            Assert.Equal("BUILTIN\\Users", smo.GetBuiltinUsersName());
            // BUILTIN\Users is not qualified with the host, before or after the grant.
            Assert.Equal("", smo.Grant("BUILTIN\\Users", "db_owner"));
            Assert.Equal("BUILTIN\\Users", smo.GetBuiltinUsersName());

            // An account of a foreign domain is refused with a message.
            Assert.NotEqual("", smo.Grant("OTHERDOMAIN\\eve", "db_datareader"));
            Assert.Equal("", smo.DropDbUser("bob"));
            Assert.Equal(0, SqlStandIn.State.FindDatabase("mekmUsers").Principals.Count(p => p.Name.EndsWith("\\bob")));
            // Dropping a user that is already gone still returns the empty string.
            Assert.Equal("", smo.DropDbUser("bob"));
        }
    }

    [Fact]
    public void ManagesServerLoginsAndRoles()
    {
        using (LannezoSmo smo = new LannezoSmo(SqlStandIn.Named))
        {
            // The login is created if missing, then it is added to each role.
            Assert.Equal("", smo.ServerRoleAdd("carol", "dbcreator", "bulkadmin"));
            Assert.True(smo.ServerLoginExists("carol"));
            Assert.True(smo.ServerPrincipalExists("sysadmin"));
            Assert.Equal(new[] { "dbcreator", "bulkadmin" }, smo.GetServerRoles("carol"));
            // Role names are compared without regard to case.
            Assert.True(smo.ServerRoleIsMember("carol", "DBCREATOR"));
            // Logins are listed under their host-qualified name. The principal_id overload must
            // give the same roles.
            int id = smo.GetServerLogins().First(r => r.name == SqlStandIn.Host + "\\carol").Field<int>("principal_id");
            Assert.Equal(new[] { "dbcreator", "bulkadmin" }, smo.GetServerRoles(id));
            Assert.Equal("", smo.ServerRoleDrop("carol", "bulkadmin"));
            Assert.False(smo.ServerRoleIsMember("carol", "bulkadmin"));

            Assert.Equal("", smo.ServerLoginRename(SqlStandIn.Host + "\\carol", SqlStandIn.Host + "\\carol2"));
            // Renaming a login that no longer exists returns a message ending in "does not exist".
            Assert.EndsWith("does not exist", smo.ServerLoginRename(SqlStandIn.Host + "\\carol", SqlStandIn.Host + "\\carol3"));
            // Role membership follows the renamed login.
            Assert.True(smo.ServerRoleIsMember("carol2", "dbcreator"));
            Assert.Equal("", smo.ServerLoginDrop("carol2"));
            Assert.False(smo.ServerLoginExists("carol2"));

            // The account of OLDSRV\bob2 is this machine's bob2: its login is taken over.
            Assert.Equal("", smo.ServerRoleAdd("bob2", "dbcreator"));
            Assert.False(smo.ServerPrincipalExists("OLDSRV\\bob2"));
            Assert.True(smo.ServerRoleIsMember("bob2", "dbcreator"));
            Assert.NotEqual("", smo.ServerRoleAdd("OTHERDOMAIN\\eve", "dbcreator"));

            // No role given: only the login is made.
            smo.ServerRoleAdd("BUILTIN\\Users");
            Assert.Equal("BUILTIN\\Users", smo.GetBuiltinUsers());
        }
    }

    [Fact]
    public void BackupMoveListMapsDataAndLogFiles()
    {
        using (LannezoSmo smo = new LannezoSmo(SqlStandIn.Named))
        {
            string moves = smo.GetBackupMoveFileList("/backups/kunden.bak", "/data/mekmNeu");
            // Data files come first. The first data file takes .mdf and the rest take .ndf, and
            // logs take _log.ldf. The second file of each kind gets "_2". Lines are joined by a
            // comma and a newline, with no comma after the last.
            Assert.Equal("MOVE 'Kunden' TO '/data/mekmNeu.mdf'," + Environment.NewLine
                + "MOVE 'Kunden_2' TO '/data/mekmNeu.ndf'," + Environment.NewLine
                + "MOVE 'Kunden_log' TO '/data/mekmNeu_log.ldf'," + Environment.NewLine
                + "MOVE 'Kunden_3' TO '/data/mekmNeu_2.ndf'," + Environment.NewLine
                + "MOVE 'Kunden_log2' TO '/data/mekmNeu_log_2.ldf'", moves);
            // An unreadable backup file throws SqlException.
            Assert.Throws<SqlException>(() => smo.GetBackupMoveFileList("/backups/missing.bak", "/data/x"));
        }
    }
}
