using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZALRAVAN.Wheels.Sql.Tests
{
    /// <summary>
    /// The query jobs, run through any driver on an empty table items (id auto-numbered, name), and
    /// new file databases for the SQLite and Oracle tests.
    /// </summary>
    internal static class QueryChecks
    {

        /// <summary>Runs sql on a new file database, then returns a driver that read it.</summary>
        public static T NewDatabase<T>(Func<string, T> newDriver, string sql) where T : SqlDriver
        {
            string cs = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            new SqlQuery(newDriver(cs), sql).Execute();
            return newDriver(cs);
        }

        public static void Run(SqlDriver drv)
        {
            SqlQuery insert = new SqlQuery(drv, "INSERT INTO items (name) VALUES (?name)");
            insert.AddParameter("name", "first");
            insert.Execute();

            SqlQuery identity = new SqlQuery(drv, "INSERT INTO items (name) VALUES (?name); " + drv.IdentityQuery);
            identity.AddParameter("name", "second");
            Assert.Equal(2L, Convert.ToInt64(identity.GetRecord().Values.Cast<object>().Single()));

            SqlQuery select = new SqlQuery(drv, "SELECT id, name FROM items ORDER BY id");
            Assert.Equal(new[] { "first", "second" }, select.GetRecordList().Select(r => r["name"]));
            Assert.Equal("second", Assert.Single(select.GetRecordList(1, 1))["name"]);

            SqlQuery none = new SqlQuery(drv, "SELECT id FROM items WHERE name = ?name");
            none.AddParameter("name", "third");
            Assert.Null(none.GetRecord());
        }

    }
}
