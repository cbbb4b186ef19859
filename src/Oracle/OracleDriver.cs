/*
 * Connects to Oracle through the System.Data.OracleClient connection type loaded by name, and
 * fills the inherited DatabaseInfo from the connected user's data dictionary views.
 * InitializeDatabaseInfo runs from the constructor in two passes. The first builds every table and
 * column from USER_TAB_COLUMNS, and the second marks primary key columns found through the
 * constraint views. The second pass looks up tables and columns that the first pass registered, so
 * the order matters. Both passes go through SqlQuery, which opens its own connection from
 * GetConnection for each query.
 */
using System;
using System.Data;
using System.Data.Common;

namespace ZALRAVAN.Wheels.Sql.Oracle
{
    public class OracleDriver : SqlDriver
    {

        /// <summary>
        /// Type.GetType returns null when the assembly cannot be loaded. GetConnection turns that
        /// into an exception that names the configuration entry to add.
        /// </summary>
        private static Type oracleConnectionType = Type.GetType("System.Data.OracleClient.OracleConnection, System.Data.OracleClient, Version=2.0.0.0, Culture=neutral, PublicKeyToken=B77A5C561934E089");

        public OracleDriver(string connectionString)
        {
            this.connectionString = connectionString;
            InitializeDatabaseInfo();
        }

        public override IDbConnection GetConnection()
        {
            if (oracleConnectionType == null)
            {
                throw new Exception("Please add the following assembly to web.config system.web.compilation.assemblies:\n<add assembly=\"System.Data.OracleClient, Version=2.0.0.0, Culture=neutral, PublicKeyToken=B77A5C561934E089\"/>");
            }

            IDbConnection conn = Activator.CreateInstance(oracleConnectionType, false) as IDbConnection;
            conn.ConnectionString = connectionString;
            return conn;
        }

        public override string ParameterPrefix
        {
            // SqlQuery replaces each ? in the query text with this prefix and adds it in front of
            // every parameter name. A parameter added as "id" is therefore bound as ":id",
            // matching ":id" in the rewritten text.
            get { return ":"; }
        }

        /// <summary>
        /// SQL query for returning the last ID used in an insert
        /// </summary>
        public override string IdentityQuery
        {
            get
            {
                throw new Exception("IdentityQuery for Oracle not implemented.");
            }
        }

        public override string LimitQuery(string query, int offset, int count)
        {
            // Offset 20 and count 10 append " OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY".
            return query + " OFFSET " + offset + " ROWS FETCH NEXT " + count + " ROWS ONLY";
        }

        public override void InitializeDatabaseInfo()
        {
            TableInfo table;
            ColumnInfo column;

            using (DbConnection conn = (DbConnection)GetConnection())
            {
                databaseInfo.Name = conn.Database;

                conn.Open();

                // Only tables owned by the connected user are read. The ordering keeps each
                // table's rows together, with columns sorted by name.
                string columnsQuery = "select TABLE_NAME, COLUMN_NAME, NULLABLE, DATA_TYPE, DATA_LENGTH  from USER_TAB_COLUMNS order by TABLE_NAME, COLUMN_NAME";

                SqlQuery q = new SqlQuery(this);
                q.Query = columnsQuery;
                RecordList rows = q.GetRecordList();

                foreach (Record row in rows)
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
                    // Default and AutoIncrement are not read in this pass, so they stay null and
                    // false for every Oracle column.
                    column.AllowNull = row["NULLABLE"].ToString() == "Y";
                    column.Type = row["DATA_TYPE"].ToString();
                    // Every column starts as non-primary and signed. The constraint pass below is
                    // the only place where Primary changes.
                    column.Primary = false;
                    column.Signed = true;
                    long.TryParse(row["DATA_LENGTH"].ToString(), out column.MaxLength);

                    table.Columns.Add(column.Name, column);
                }

                // USER_CONS_COLUMNS lists columns of every constraint type. Primary keys are
                // picked out below by the CONSTRAINT_TYPE that USER_CONSTRAINTS gives them.
                columnsQuery = "select c.TABLE_NAME, c.COLUMN_NAME, k.CONSTRAINT_TYPE from USER_CONS_COLUMNS c join USER_CONSTRAINTS k on k.CONSTRAINT_NAME = c.CONSTRAINT_NAME";
                q = new SqlQuery(this);
                q.Query = columnsQuery;
                rows = q.GetRecordList();

                foreach (Record row in rows)
                {
                    string tableName = row["TABLE_NAME"].ToString();
                    string columnName = row["COLUMN_NAME"].ToString();
                    string constraintType = row["CONSTRAINT_TYPE"].ToString();

                    // "P" marks a primary key constraint, whatever its name.
                    if (constraintType == "P")
                    {
                        // ColumnInfo is a struct, so the indexer returns a copy. Setting Primary
                        // on that copy changes nothing stored until the copy replaces the old
                        // entry, which is done here by removing and re-adding it.
                        ColumnInfo primCol = databaseInfo.Tables[tableName].Columns[columnName];

                        databaseInfo.Tables[tableName].Columns.Remove(columnName);
                        primCol.Primary = true;
                        databaseInfo.Tables[tableName].Columns.Add(columnName, primCol);

                        // Each column of a composite key gets its own PrimaryKeys entry, in the
                        // order the constraint query returns the rows.
                        databaseInfo.Tables[tableName].PrimaryKeys.Add(columnName);
                    }
                }
            }
        }

    }
}
