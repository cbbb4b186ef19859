using System.Collections.Generic;
using System.Collections.Specialized;

namespace ZALRAVAN.Wheels.Sql
{
    /// <summary>
    /// Contains information about a database: its name and tables.
    /// </summary>
    public class DatabaseInfo
    {

        public string Name;
        /// <summary>
        /// Keyed by table name. Each driver adds a table here the first time one of its column rows
        /// appears.
        /// </summary>
        public Dictionary<string, TableInfo> Tables = new Dictionary<string, TableInfo>();

    }

    /// <summary>
    /// Contains information about a database table: its name, columns and primarykeys.
    /// </summary>
    public class TableInfo
    {

        public string Name;
        public Dictionary<string, ColumnInfo> Columns = new Dictionary<string, ColumnInfo>();
        /// <summary>
        /// Filled in the order the driver's schema rows report the key columns.
        /// </summary>
        public StringCollection PrimaryKeys = new StringCollection();

    }

}
