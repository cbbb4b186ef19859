// Stand-in for System.Data.OracleClient and an Oracle server, which cannot be had here. The data
// is kept in a SQLite file: the connection string is SQLite's ("Data Source=FILE"), every member
// hands on to a SQLiteConnection, and Open serves the data dictionary views that OracleDriver
// reads, computed from the SQLite catalog.
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.OracleClient
{
    /// <summary>
    /// A connection to the SQLite file that stands in for an Oracle schema.
    /// </summary>
    public class OracleConnection : DbConnection
    {

        /// <summary>
        /// USER_TAB_COLUMNS: one row per table column, with the declared type split into
        /// DATA_TYPE and DATA_LENGTH ("VARCHAR2(40)" gives VARCHAR2 and 40, "TEXT" gives TEXT and 0).
        /// USER_CONS_COLUMNS: one row per column of each index, named as the index is.
        /// USER_CONSTRAINTS: one row per unique index, CONSTRAINT_TYPE "P" for the primary key's
        /// (system-named, as SQLite names it) and "U" for the others.
        /// </summary>
        private const string DictionaryViews =
            "CREATE TEMP VIEW IF NOT EXISTS USER_TAB_COLUMNS AS " +
            "SELECT t.name AS TABLE_NAME, c.name AS COLUMN_NAME, " +
            "CASE WHEN c.\"notnull\" THEN 'N' ELSE 'Y' END AS NULLABLE, " +
            "CASE WHEN instr(c.type, '(') > 0 THEN trim(substr(c.type, 1, instr(c.type, '(') - 1)) ELSE c.type END AS DATA_TYPE, " +
            "CASE WHEN instr(c.type, '(') > 0 THEN CAST(substr(c.type, instr(c.type, '(') + 1) AS INTEGER) ELSE 0 END AS DATA_LENGTH " +
            "FROM main.sqlite_schema t, pragma_table_info(t.name) c " +
            "WHERE t.type = 'table' AND t.name NOT LIKE 'sqlite\\_%' ESCAPE '\\';" +
            "CREATE TEMP VIEW IF NOT EXISTS USER_CONS_COLUMNS AS " +
            "SELECT t.name AS TABLE_NAME, c.name AS COLUMN_NAME, i.name AS CONSTRAINT_NAME " +
            "FROM main.sqlite_schema t, pragma_index_list(t.name) i, pragma_index_info(i.name) c " +
            "WHERE t.type = 'table';" +
            "CREATE TEMP VIEW IF NOT EXISTS USER_CONSTRAINTS AS " +
            "SELECT i.name AS CONSTRAINT_NAME, t.name AS TABLE_NAME, " +
            "CASE WHEN i.origin = 'pk' THEN 'P' ELSE 'U' END AS CONSTRAINT_TYPE " +
            "FROM main.sqlite_schema t, pragma_index_list(t.name) i " +
            "WHERE t.type = 'table' AND i.\"unique\"";

        private SQLiteConnection connection = new SQLiteConnection();

        public override string ConnectionString
        {
            get { return this.connection.ConnectionString; }
            set { this.connection.ConnectionString = value; }
        }

        public override string Database
        {
            get { return this.connection.Database; }
        }

        public override string DataSource
        {
            get { return this.connection.DataSource; }
        }

        public override string ServerVersion
        {
            get { return this.connection.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return this.connection.State; }
        }

        /// <summary>Opens the SQLite file and serves the data dictionary views on it.</summary>
        public override void Open()
        {
            this.connection.Open();
            using (SQLiteCommand cmd = this.connection.CreateCommand())
            {
                cmd.CommandText = DictionaryViews;
                cmd.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            this.connection.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            this.connection.ChangeDatabase(databaseName);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return this.connection.BeginTransaction(isolationLevel);
        }

        /// <summary>Commands run on the SQLite connection, so ":name" parameters bind.</summary>
        protected override DbCommand CreateDbCommand()
        {
            return this.connection.CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.connection.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
