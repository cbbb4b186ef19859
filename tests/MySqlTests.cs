/*
 * Checks against a live MySQL server that MySqlDriver reads tables, columns and keys as declared,
 * and that the shared QueryChecks pass. Each test creates its tables through Run and drops them in
 * a finally block, so the tables are removed even when an assertion fails.
 */
using System;
using System.Linq;
using Xunit;
using ZALRAVAN.Wheels.Sql.MySql;

namespace ZALRAVAN.Wheels.Sql.Tests
{
    /// <summary>
    /// Runs against the server that test.sh starts; its connection string comes in WHEELS_MYSQL.
    /// Each test makes and drops its own tables.
    /// </summary>
    public class MySqlTests
    {

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets its own driver.
        /// </summary>
        private readonly MySqlDriver drv = new MySqlDriver(Environment.GetEnvironmentVariable("WHEELS_MYSQL"));

        /// <summary>
        /// Runs a statement with no parameters and ignores any result.
        /// </summary>
        private void Run(string sql)
        {
            new SqlQuery(drv, sql).Execute();
        }

        [Fact]
        public void ReadsSchema()
        {
            Run("CREATE TABLE orders (id int unsigned auto_increment primary key, qty int(11), name varchar(40) NOT NULL, note varchar(200))");
            Run("CREATE TABLE order_lines (order_id int, line int, PRIMARY KEY (order_id, line))");
            try
            {
                // The schema is read through a new driver on the same connection string, after
                // both tables exist.
                DatabaseInfo db = new MySqlDriver(drv.ConnectionString).DatabaseInfo;
                TableInfo orders = db.Tables["orders"];
                ColumnInfo id = orders.Columns["id"];
                Assert.True(id.Primary);
                Assert.True(id.AutoIncrement);
                // Declaring the column as int unsigned must clear Signed, while the plain int qty
                // stays signed.
                Assert.False(id.Signed);
                Assert.True(orders.Columns["qty"].Signed);
                // The declared width of int(11) is reported as MaxLength 11.
                Assert.Equal(11, orders.Columns["qty"].MaxLength);
                Assert.Equal(40, orders.Columns["name"].MaxLength);
                Assert.False(orders.Columns["name"].AllowNull);
                Assert.True(orders.Columns["note"].AllowNull);
                Assert.Equal(new[] { "id" }, orders.PrimaryKeys.Cast<string>());
                // The composite key is listed in declaration order: order_id, then line.
                Assert.Equal(new[] { "order_id", "line" }, db.Tables["order_lines"].PrimaryKeys.Cast<string>());
            }
            finally
            {
                Run("DROP TABLE orders, order_lines");
            }
        }

        [Fact]
        public void RunsQueries()
        {
            Run("CREATE TABLE items (id int unsigned auto_increment primary key, name varchar(40) NOT NULL)");
            try
            {
                QueryChecks.Run(drv);
            }
            finally
            {
                Run("DROP TABLE items");
            }
        }

    }
}
