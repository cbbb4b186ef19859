/*
 * Builds a SqlDriver from the first two arguments, then prints every table with its primary keys
 * and the details of each column. If a third argument is given, it runs that argument as SQL,
 * binds any further name=value arguments as parameters, and prints each returned record on one
 * line as name=value pairs.
 */
using System;
using ZALRAVAN.Wheels.Sql;
using ZALRAVAN.Wheels.Sql.MySql;
using ZALRAVAN.Wheels.Sql.Oracle;
using ZALRAVAN.Wheels.Sql.Sqlite;
using ZALRAVAN.Wheels.Sql.SqlServer;

namespace ZALRAVAN.Wheels.Sql.Example
{
    /// <summary>
    /// Prints a database's schema and, given SQL, the records it returns.
    /// </summary>
    public static class Program
    {

        public static int Main(string[] args)
        {
            SqlDriver drv = null;
            // With fewer than two arguments drv stays null, so the usage text is printed.
            if (args.Length >= 2)
            {
                // A driver name that matches no case also leaves drv null and leads to the usage
                // text and exit code 1.
                switch (args[0])
                {
                    case "mysql": drv = new MySqlDriver(args[1]); break;
                    case "sqlite": drv = new SqliteDriver(args[1]); break;
                    case "sqlserver": drv = new SqlServerDriver(args[1]); break;
                    case "oracle": drv = new OracleDriver(args[1]); break;
                }
            }
            if (drv == null)
            {
                Console.WriteLine("usage: example mysql|sqlite|sqlserver|oracle \"CONNECTION STRING\" [\"SQL\" [name=value ...]]");
                return 1;
            }

            foreach (TableInfo table in drv.DatabaseInfo.Tables.Values)
            {
                // The keys are copied into an array in the collection's own order so that
                // string.Join can list them.
                string[] keys = new string[table.PrimaryKeys.Count];
                table.PrimaryKeys.CopyTo(keys, 0);
                Console.WriteLine("table " + table.Name + " (primary keys: " + string.Join(", ", keys) + ")");
                foreach (ColumnInfo column in table.Columns.Values)
                {
                    Console.WriteLine("  " + column.Name + ": type " + column.Type + ", max length " + column.MaxLength
                        + ", nullable " + column.AllowNull + ", primary " + column.Primary + ", auto-increment " + column.AutoIncrement
                        + ", signed " + column.Signed + ", default '" + column.Default + "'");
                }
            }

            if (args.Length > 2)
            {
                SqlQuery q = new SqlQuery(drv, args[2]);
                for (int i = 3; i < args.Length; i++)
                {
                    // Each extra argument must contain '=' and is split at the first one, so
                    // "note=a=b" binds the name "note" to the string value "a=b".
                    int eq = args[i].IndexOf('=');
                    q.AddParameter(args[i].Substring(0, eq), args[i].Substring(eq + 1));
                }
                // Every value is passed as a string, and each record is printed by walking its
                // column names.
                foreach (Record record in q.GetRecordList())
                {
                    foreach (string name in record.Keys)
                    {
                        Console.Write(name + "=" + record[name] + " ");
                    }
                    Console.WriteLine();
                }
            }
            return 0;
        }

    }
}
