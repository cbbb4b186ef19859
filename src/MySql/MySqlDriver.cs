/*
 * Connects to MySQL through a connection type loaded by name at run time, and fills the inherited
 * DatabaseInfo with every table and column that the provider's Columns schema reports. The
 * constructor stores the connection string and then calls InitializeDatabaseInfo, so creating a
 * driver opens a connection at once, and any failure there comes out of the constructor. SqlQuery
 * calls GetConnection for each command, rewrites placeholders with ParameterPrefix and passes
 * paged queries through LimitQuery.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace ZALRAVAN.Wheels.Sql.MySql
{
    public class MySqlDriver : SqlDriver
    {

        /// <summary>
        /// Resolved once per type. Type.GetType returns null instead of throwing when the assembly
        /// cannot be loaded, and GetConnection checks for that before every use.
        /// </summary>
        private static Type mySqlConnectionType = Type.GetType("MySql.Data.MySqlClient.MySqlConnection, MySql.Data");

        public MySqlDriver(string connectionString)
        {
            this.connectionString = connectionString;
            InitializeDatabaseInfo();
        }

        /// <summary>Creates a connection object primed for the current database driver.</summary>
        /// <returns>Database connection object</returns>
        public override IDbConnection GetConnection()
        {
            if (mySqlConnectionType == null)
            {
                throw new Exception("The MySql.Data.dll was not found in the bin folder.");
            }

            // The false argument allows only a public parameterless constructor. The connection
            // comes back unopened, so opening and disposing it is up to the caller.
            IDbConnection conn = Activator.CreateInstance(mySqlConnectionType, false) as IDbConnection;
            conn.ConnectionString = connectionString;
            return conn;
        }

        /// <summary>
        /// String prefix characters for reference to query parameters
        /// </summary>
        public override string ParameterPrefix
        {
            get { return "?"; }
        }

        /// <summary>
        /// SQL query for returning the last ID used in an insert
        /// </summary>
        public override string IdentityQuery
        {
            get
            {
                return "SELECT @@IDENTITY";
            }
        }

        /// <summary>
        /// Returns a limitted query
        /// </summary>
        public override string LimitQuery(string query, int offset, int count)
        {
            // Uses MySQL's offset-first form: offset 20 and count 10 append " LIMIT 20, 10", which
            // skips 20 rows and returns up to 10.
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
                    // The schema has one row per column, so a table entry is created on its first
                    // column and reused for the rest.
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
                    column.AllowNull = row["IS_NULLABLE"].ToString() == "YES";
                    column.Type = row["DATA_TYPE"].ToString();
                    column.Primary = (row["COLUMN_KEY"].ToString() == "PRI");
                    column.AutoIncrement = (row["EXTRA"].ToString() == "auto_increment");
                    string columnType = row["COLUMN_TYPE"].ToString();
                    column.Signed = !columnType.Contains("unsigned");
                    // When the length is null, its text is empty and TryParse fails, which leaves
                    // MaxLength at 0 and sends the column to the parse below.
                    long.TryParse(row["CHARACTER_MAXIMUM_LENGTH"].ToString(), out column.MaxLength);
                    if (column.MaxLength == 0 && columnType.Contains("("))
                    {
                        // numeric types return no maximum length;
                        // attempt a dirty parse of e.g. int(32) -> 32 through regex
                        string lengthText = Regex.Replace(columnType, @"^.*\(([^\(]+)\).*$", "$1");
                        // Regex.Replace returns the input unchanged when the pattern does not
                        // match, so equal text means there is no parenthesised part. For "int(11)
                        // unsigned" the text is "11". For "decimal(10,2)" it is "10,2", which
                        // fails to parse and leaves MaxLength at 0.
                        if (lengthText != columnType)
                        {
                            long.TryParse(lengthText, out column.MaxLength);
                        }
                    }

                    // Dictionary.Add throws on a duplicate column name, so running this method a
                    // second time on the same driver throws on the first column it re-adds.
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
