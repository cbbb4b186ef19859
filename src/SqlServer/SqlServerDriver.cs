/*
 * Connects to SQL Server through SqlConnection and fills the inherited DatabaseInfo in three
 * passes run from the constructor. The Columns schema supplies tables and columns, and the
 * IndexColumns schema marks primary keys by their index name. An INFORMATION_SCHEMA query, run
 * through SqlQuery, then marks identity columns as auto-increment. The later passes look up
 * entries that the first pass created, so the order matters. SqlQuery uses GetConnection for each
 * command, and ParameterPrefix and LimitQuery shape the text it sends.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace ZALRAVAN.Wheels.Sql.SqlServer
{
    /// <summary>
    /// Connection driver for Microsoft SQL Server databases.
    /// </summary>
    public class SqlServerDriver : SqlDriver
    {

        public SqlServerDriver(string connectionString)
        {
            this.connectionString = connectionString;
            InitializeDatabaseInfo();
        }

        public override IDbConnection GetConnection()
        {
            return new SqlConnection(connectionString);
        }

        ///<summary>String prefix characters for reference to query parameters</summary>
        public override string ParameterPrefix
        {
            get { return "@"; }
        }

        /// <summary>
        /// SQL query for returning the last ID used in an insert
        /// </summary>
        public override string IdentityQuery
        {
            get
            {
                // SCOPE_IDENTITY gives the last identity value inserted in the current scope, so
                // values produced by triggers are not returned.
                return "SELECT SCOPE_IDENTITY()";
            }
        }

        public override string LimitQuery(string query, int offset, int count)
        {
            // Offset 0 and count 5 append " OFFSET 0 ROWS FETCH NEXT 5 ROWS ONLY". SQL Server
            // accepts this clause only after ORDER BY, so the query passed in needs one.
            return query + " OFFSET " + offset + " ROWS FETCH NEXT " + count + " ROWS ONLY";
        }

        /// <summary>Retrieves infomation about all database tables and their columns.</summary>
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
                    // Rows for these two table names are skipped and never enter DatabaseInfo.
                    if (tableName != "dtproperties" && tableName != "sysconstraints")
                    {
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
                        column.Primary = false;
                        column.Signed = true;
                        // Non-character types have a null length, which parses to nothing and
                        // leaves MaxLength at 0. Primary and AutoIncrement start false and are set
                        // only by the passes below.
                        long.TryParse(row["CHARACTER_MAXIMUM_LENGTH"].ToString(), out column.MaxLength);

                        table.Columns.Add(column.Name, column);
                    }
                }

                // and get primary keys
                columns = conn.GetSchema("IndexColumns");
                foreach (DataRow row in columns.Rows)
                {
                    string tableName = row["TABLE_NAME"].ToString();
                    string columnName = row["COLUMN_NAME"].ToString();
                    string indexName = row["INDEX_NAME"].ToString();

                    // Only index names that fit one of two patterns count as primary keys: for
                    // table Orders, these are "PK_Orders" and "Orders_PRIMARY". A key index with
                    // any other name leaves its columns unmarked.
                    if (indexName == "PK_" + tableName || indexName == tableName + "_PRIMARY")
                    {
                        // ColumnInfo is a struct, so this is a copy. The change takes effect only
                        // once the copy is stored in place of the old entry.
                        ColumnInfo primCol = databaseInfo.Tables[tableName].Columns[columnName];

                        // not elegant, found no other way to change primary only on database columns
                        databaseInfo.Tables[tableName].Columns.Remove(columnName);
                        primCol.Primary = true;
                        databaseInfo.Tables[tableName].Columns.Add(columnName, primCol);

                        databaseInfo.Tables[tableName].PrimaryKeys.Add(columnName);
                    }
                }
                // identitykolommen
                string identQuery = "SELECT COLUMN_NAME, TABLE_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE (TABLE_SCHEMA = 'dbo') AND (COLUMNPROPERTY(OBJECT_ID(TABLE_NAME), COLUMN_NAME, 'IsIdentity') = 1)";
                // Record is a Hashtable keyed by the column names the reader reports. The lookups
                // fall back to lower-case names when a row lacks the upper-case keys, and once
                // switched, the fallback holds for all later rows.
                string tblName = "TABLE_NAME";
                string colName = "COLUMN_NAME";
                // This query runs on a separate connection opened by SqlQuery. It returns only
                // columns in the dbo schema that have the IsIdentity property.
                SqlQuery q = new SqlQuery(this);
                q.Query = identQuery;
                RecordList rows = q.GetRecordList();
                foreach (Record row in rows)
                {
                    if (!row.ContainsKey(tblName)) tblName = tblName.ToLower();
                    if (!row.ContainsKey(colName)) colName = colName.ToLower();

                    foreach (string key in row.Keys)
                    {
                        string tableName = row[tblName].ToString();
                        string columnName = row[colName].ToString();

                        // Identity columns of tables that the first pass did not collect are
                        // ignored.
                        if (databaseInfo.Tables.ContainsKey(tableName))
                        {
                            ColumnInfo ident = databaseInfo.Tables[tableName].Columns[columnName];

                            // not elegant, found no other way to change autoincrement only on database columns
                            databaseInfo.Tables[tableName].Columns.Remove(columnName);
                            ident.AutoIncrement = true;
                            databaseInfo.Tables[tableName].Columns.Add(columnName, ident);
                        }
                    }
                }
            }
        }
    }
}
