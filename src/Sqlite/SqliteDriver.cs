/*
 * Connects to SQLite through the System.Data.SQLite connection type loaded by name, and fills the
 * inherited DatabaseInfo from the provider's Columns schema in one pass run by the constructor.
 * Each schema row adds one column to its table, creating the table the first time it appears.
 * Primary key columns are added to the table's PrimaryKeys in schema order. SqlQuery calls
 * GetConnection for each command and uses ParameterPrefix and LimitQuery to shape its text.
 */
using System;
using System.Data;
using System.Data.Common;

namespace ZALRAVAN.Wheels.Sql.Sqlite
{
    /// <summary>
    /// Connection driver for SQLite databases.
    /// </summary>
    public class SqliteDriver : SqlDriver
    {

        /// <summary>
        /// Null when the assembly cannot be loaded, in which case GetConnection throws before any
        /// use.
        /// </summary>
        private static Type SqliteConnectionType = Type.GetType("System.Data.SQLite.SQLiteConnection, System.Data.SQLite");
        
        public SqliteDriver(string connectionString)
        {
            this.connectionString = connectionString;
            InitializeDatabaseInfo();
        }

        /// <summary>Create a connection object primed for the current database type.</summary>
        /// <returns>Database connection object</returns>
        public override IDbConnection GetConnection()
        {
            if (SqliteConnectionType == null)
            {
                throw new Exception("The System.Data.SQlite.dll was not found in the bin folder. Google for it.");
            }

            // The false argument allows only a public parameterless constructor. The connection is
            // returned unopened and becomes the caller's to open and dispose.
            IDbConnection conn = Activator.CreateInstance(SqliteConnectionType, false) as IDbConnection;
            conn.ConnectionString = connectionString;
            return conn;
        }

        /// <summary>
        /// String prefix characters for reference to query parameters
        /// </summary>
        public override string ParameterPrefix
        {
            // A query written with ?id is sent as @id and bound to the parameter added under the
            // name "id".
            get { return "@"; }
        }

        /// <summary>
        /// SQL query for returning the last ID used in an insert
        /// </summary>
        public override string IdentityQuery
        {
            get
            {
                return "SELECT last_insert_rowid()";
            }
        }

        /// <summary>
        /// Returns a limitted query
        /// </summary>
        public override string LimitQuery(string query, int offset, int count)
        {
            // Offset 40 and count 20 append " LIMIT 40, 20", which skips 40 rows and returns up to
            // 20.
            return query + " LIMIT " + offset + ", " + count;
        }

        public override void InitializeDatabaseInfo()
        {
            TableInfo table;
            ColumnInfo column;

            using (DbConnection conn = (DbConnection)GetConnection())
            {
                databaseInfo.Name = conn.Database;

                conn.Open();

                DataTable columns = conn.GetSchema("Columns");
                foreach (DataRow row in columns.Rows)
                {
                    string tableName = row["TABLE_NAME"].ToString();
                    if (!databaseInfo.Tables.ContainsKey(tableName))
                    {
                        table = new TableInfo();
                        table.Name = tableName;
                        databaseInfo.Tables.Add(tableName, table);
                    }
                    else
                    {
                        table = databaseInfo.Tables[tableName];
                    }

                    column = new ColumnInfo();

                    column.Name = row["COLUMN_NAME"].ToString();
                    column.Default = row["COLUMN_DEFAULT"].ToString();
                    // This provider reports flags as the strings "True" and "False", not as the
                    // YES text compared in the MySQL and SQL Server drivers.
                    column.AllowNull = row["IS_NULLABLE"].ToString() == "True";
                    column.Type = row["DATA_TYPE"].ToString();
                    column.Primary = (row["PRIMARY_KEY"].ToString() == "True");
                    column.AutoIncrement = (row["AUTOINCREMENT"].ToString() == "True");
                    // In SQLite an INTEGER PRIMARY KEY column stands for the rowid and gets its
                    // value automatically, so it is marked auto-increment even without the
                    // AUTOINCREMENT flag. Lower-casing matches INTEGER written in any case, but
                    // types such as INT do not qualify.
                    if (column.Primary && column.Type.ToLower() == "integer")
                    {
                        column.AutoIncrement = true;
                    }

                    column.Signed = true;
                    // Signed is always true here. A missing length parses to nothing and leaves
                    // MaxLength at 0.
                    long.TryParse(row["CHARACTER_MAXIMUM_LENGTH"].ToString(), out column.MaxLength);

                    // Dictionary.Add throws on a repeated column name, so a second call on the
                    // same driver throws on its first column.
                    table.Columns.Add(column.Name, column);

                    if (column.Primary)
                    {
                        table.PrimaryKeys.Add(column.Name);
                    }
                }
            }
        }


    }
}
