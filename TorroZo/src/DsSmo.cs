using System;
using System.Data;

namespace TorroZo
{
    /// <summary>
    /// The typed tables that the DsSmo table adapters fill from SQL Server's catalog views.
    /// </summary>
    public class DsSmo : DataSet
    {
        /// <summary>
        /// The table's column names and types must match the query's result columns.
        /// SqlDataAdapter.Fill adds any result column it can't find here as a new column, and the
        /// typed getters then read the wrong one.
        /// </summary>
        public class DatabaseFilesDataTable : TypedTableBase<DatabaseFilesRow>
        {
            public DatabaseFilesDataTable()
            {
                TableName = "DatabaseFiles";
                Columns.Add("file_id", typeof(int));
                // byte matches tinyint. The getter unboxes straight to byte, so any other column
                // type here makes it throw InvalidCastException.
                Columns.Add("type", typeof(byte));
                Columns.Add("name", typeof(string));
                Columns.Add("physical_name", typeof(string));
            }

            /// <summary>
            /// Without these two overrides, NewRow and Fill build plain DataRows, and casting them
            /// to DatabaseFilesRow fails.
            /// </summary>
            protected override Type GetRowType() { return typeof(DatabaseFilesRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DatabaseFilesRow(builder); }
        }

        public class DatabaseFilesRow : DataRow
        {
            internal DatabaseFilesRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>0 data (rows), 1 log.</summary>
            public byte type { get { return (byte)this["type"]; } }
            public string physical_name { get { return (string)this["physical_name"]; } }
        }

        public class ServerPrincipalsDataTable : TypedTableBase<ServerPrincipalsRow>
        {
            public ServerPrincipalsDataTable()
            {
                TableName = "ServerPrincipals";
                Columns.Add("principal_id", typeof(int));
                Columns.Add("name", typeof(string));
                Columns.Add("type", typeof(string));
                // sid is varbinary and can be NULL, so a row can hold DBNull here.
                Columns.Add("sid", typeof(byte[]));
            }

            protected override Type GetRowType() { return typeof(ServerPrincipalsRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ServerPrincipalsRow(builder); }
        }

        public class ServerPrincipalsRow : DataRow
        {
            internal ServerPrincipalsRow(DataRowBuilder builder) : base(builder) { }

            public string name { get { return (string)this["name"]; } }
            /// <summary>S SQL login, U Windows login, G Windows group, R server role.</summary>
            public string type { get { return (string)this["type"]; } }
            /// <summary>
            /// Casting DBNull.Value throws, so call IssidNull first.
            /// </summary>
            public byte[] sid { get { return (byte[])this["sid"]; } }
            public bool IssidNull() { return IsNull("sid"); }
        }

        public class DefaultPathDataTable : TypedTableBase<DefaultPathRow>
        {
            public DefaultPathDataTable()
            {
                TableName = "DefaultPath";
                // typeof(object) holds a sql_variant. Where the server doesn't support the
                // property, the value is DBNull.Value, not null.
                Columns.Add("DefaultFile", typeof(object));
            }

            /// <summary>
            /// The query returns one row, so callers read [0]. With no row, [0] throws.
            /// </summary>
            public int Count { get { return Rows.Count; } }
            public DefaultPathRow this[int index] { get { return (DefaultPathRow)Rows[index]; } }

            protected override Type GetRowType() { return typeof(DefaultPathRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DefaultPathRow(builder); }
        }

        public class DefaultPathRow : DataRow
        {
            internal DefaultPathRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>SERVERPROPERTY('InstanceDefaultDataPath'), a sql_variant.</summary>
            public object DefaultFile { get { return this["DefaultFile"]; } }
        }
    }
}
