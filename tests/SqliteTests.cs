/*
 * Checks that SqliteDriver reads keys, defaults, lengths and nullability, that the shared
 * QueryChecks pass on a new database, and that SqlQuery rejects a parameter name that is added
 * twice.
 */
using System;
using System.Linq;
using Xunit;
using ZALRAVAN.Wheels.Sql.Sqlite;

namespace ZALRAVAN.Wheels.Sql.Tests
{
    public class SqliteTests
    {

        private static SqliteDriver NewDatabase(string sql)
        {
            // QueryChecks.NewDatabase calls this lambda with the connection string it creates.
            return QueryChecks.NewDatabase(cs => new SqliteDriver(cs), sql);
        }

        [Fact]
        public void ReadsSchema()
        {
            SqliteDriver drv = NewDatabase(
                "CREATE TABLE orders (id INTEGER PRIMARY KEY, name varchar(40) NOT NULL DEFAULT 'x', note text);" +
                "CREATE TABLE order_lines (order_id int, line int, PRIMARY KEY (order_id, line))");

            TableInfo orders = drv.DatabaseInfo.Tables["orders"];
            Assert.True(orders.Columns["id"].Primary);
            // An INTEGER PRIMARY KEY column must be reported as auto-increment and signed.
            Assert.True(orders.Columns["id"].AutoIncrement);
            Assert.True(orders.Columns["id"].Signed);
            ColumnInfo name = orders.Columns["name"];
            Assert.Equal(40, name.MaxLength);
            Assert.False(name.AllowNull);
            // The default keeps its quotes as declared, so DEFAULT 'x' comes back as "'x'".
            Assert.Equal("'x'", name.Default);
            Assert.True(orders.Columns["note"].AllowNull);
            Assert.Equal(new[] { "id" }, orders.PrimaryKeys.Cast<string>());
            Assert.Equal(new[] { "order_id", "line" }, drv.DatabaseInfo.Tables["order_lines"].PrimaryKeys.Cast<string>());
        }

        [Fact]
        public void RunsQueries()
        {
            QueryChecks.Run(NewDatabase("CREATE TABLE items (id INTEGER PRIMARY KEY, name varchar(40) NOT NULL)"));
        }

        [Fact]
        public void AddParameterRefusesRepeatedName()
        {
            SqlQuery q = new SqlQuery(NewDatabase("CREATE TABLE items (id INTEGER PRIMARY KEY)"), "SELECT id FROM items WHERE id = ?id");
            q.AddParameter("id", 1);
            // Adding a name that is already present throws ArgumentException.
            Assert.Throws<ArgumentException>(() => q.AddParameter("id", 2));
        }

    }
}
