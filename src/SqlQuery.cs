using System;
using System.Collections;
using System.Data;

namespace ZALRAVAN.Wheels.Sql
{
    /// <summary>
    /// Query for Sql databases.
    /// </summary>
    public class SqlQuery
    {

        protected SqlDriver drv;
        protected string query;
        /// <summary>
        /// Keys are stored without the driver prefix. Hashtable order is unspecified, so parameters
        /// are bound by name, not by position.
        /// </summary>
        protected Hashtable parameters = new Hashtable();

        #region Constructors

        /// <summary>Constructor that takes only the driver</summary>
        /// <param name="drv">Driver to use</param>
        public SqlQuery(SqlDriver drv)
        {
            this.drv = drv;
        }

        /// <summary>Constructor for taking the driver and SQL query</summary>
        /// <param name="drv">Driver to use</param>
        /// <param name="query">SQL query to use</param>
        public SqlQuery(SqlDriver drv, string query)
        {
            this.drv = drv;
            this.query = query;
        }

        #endregion

        #region Members

        /// <summary>
        /// Gets or Sets the SQL query to use
        /// </summary>
        public string Query
        {
            get { return query; }
            set { query = value; }
        }

        /// <summary>
        /// Gets the driver being used
        /// </summary>
        public SqlDriver Drv
        {
            get { return drv; }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Add a parameter to the query
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="value">Parameter value</param>
        public void AddParameter(string name, object value)
        {
            // Hashtable.Add throws ArgumentException on a duplicate name and ArgumentNullException
            // on a null name.
            parameters.Add(name, value);
        }


        /// <summary>
        /// Determines if the query has a parameter
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <returns>True if the query has a parameter with that name</returns>
        public bool HasParameter(string name)
        {
            return parameters.ContainsKey(name);
        }

        /// <summary>Executes the specified query without a return type</summary>
        public void Execute()
        {
            using (IDbConnection conn = drv.GetConnection())
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    // Every "?" in the text becomes the driver prefix, so "WHERE id = ?id" runs as
                    // "@id", ":id" or "?id". The query therefore should hold no "?" other than
                    // placeholders.
                    cmd.CommandText = query.Replace("?", drv.ParameterPrefix);

                    foreach (string key in parameters.Keys)
                    {
                        IDbDataParameter param = cmd.CreateParameter();
                        // The name gets the same prefix, so it matches the rewritten placeholder.
                        param.ParameterName = drv.ParameterPrefix + key;
                        param.Value = parameters[key];
                        cmd.Parameters.Add(param);
                    }

                    // The connection opens only after the command is built. Disposing conn at the
                    // end of the using block closes it.
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Retrieves the first record found in the query</summary>
        /// <returns>A Record object, Null if the query didn't produce a result</returns>
        public Record GetRecord()
        {

            using (IDbConnection conn = drv.GetConnection())
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query.Replace("?", drv.ParameterPrefix);

                    foreach (string key in parameters.Keys)
                    {
                        IDbDataParameter param = cmd.CreateParameter();
                        param.ParameterName = drv.ParameterPrefix + key;
                        param.Value = parameters[key];
                        cmd.Parameters.Add(param);
                    }

                    conn.Open();

                    IDataReader rdr = cmd.ExecuteReader();
                    using (rdr)
                    {
                        // Only the first row is read and the rest are discarded. The Record is
                        // built before the reader is disposed, and null means no rows.
                        if (rdr.Read())
                        {
                            return new Record(rdr);
                        }
                        else
                        {
                            return null;
                        }
                    }

                }
            }
        }

        /// <summary>Retrieves all rows returned from the query</summary>
        /// <returns>A RecordList object, empty if the query didn't produce a result</returns>
        public RecordList GetRecordList()
        {
            // An offset and count of 0, 0 means no paging, so LimitQuery is never called.
            return GetRecordList(0, 0);
        }

        /// <summary>Retrieves the specified rows returned from the query</summary>
        /// <returns>A RecordList object, empty if the query didn't produce a result</returns>
        public RecordList GetRecordList(int offset, int count)
        {
            using (IDbConnection conn = drv.GetConnection())
            {
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    // This local shadows the field, so paging text is never saved back. The same
                    // SqlQuery can be run again for another page.
                    string query = this.query.Replace("?", drv.ParameterPrefix);
                    // LimitQuery is called only when offset or count is nonzero, so
                    // GetRecordList() never depends on the driver's paging support.
                    if (offset != 0 || count != 0)
                    {
                        query = drv.LimitQuery(query, offset, count);
                    }
                    cmd.CommandText = query;

                    foreach (string key in parameters.Keys)
                    {
                        IDbDataParameter param = cmd.CreateParameter();
                        param.ParameterName = drv.ParameterPrefix + key;
                        param.Value = parameters[key];
                        cmd.Parameters.Add(param);
                    }

                    conn.Open();

                    IDataReader rdr = cmd.ExecuteReader();

                    using (rdr)
                    {
                        // RecordList reads every row while the reader is still open. The reader is
                        // disposed before the connection.
                        return new RecordList(rdr);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents a list of Record objects
    /// </summary>
    public class RecordList : System.Collections.Generic.List<Record>
    {

        /// <summary>Constructor that takes the resultset from a query</summary>
        /// <param name="rdr">SQL resultset from the query</param>
        public RecordList(IDataReader rdr)
        {
            // This reads all remaining rows, so an empty result gives an empty list.
            while (rdr.Read())
            {
                this.Add(GetRecord(rdr));
            }
        }

        /// <summary>Retrieves the record for the current row in the specified datareader</summary>
        /// <param name="rdr">Datareader to retrieve the current row from</param>
        /// <returns>A Record object</returns>
        public Record GetRecord(IDataReader rdr)
        {
            return new Record(rdr);
        }

        /// <summary>Indexer for the records</summary>
        public new Record this[int index]
        {
            // This hides the List indexer when the object is typed as RecordList. Through
            // List<Record> the base setter is still reachable.
            get { return base[index]; }
        }
    }

    /// <summary>
    /// Represents a single row in the result set returned from a SQL statement.
    /// </summary>
    public class Record : Hashtable
    {
        /// <summary>Constructor that takes the resultset from a query</summary>
        /// <param name="rdr">Result set from the query</param>
        public Record(IDataReader rdr)
        {
            for (int i = 0; i < rdr.FieldCount; i++)
            {
                // Hashtable.Add throws on duplicate column names, as in "SELECT a.id, b.id". A
                // NULL value is stored as DBNull.Value, and key lookup is case-sensitive.
                this.Add(rdr.GetName(i), rdr.GetValue(i));
            }
        }
    }

}
