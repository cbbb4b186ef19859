/*
 * Checks that OracleDriver reads column types, lengths, nullability and primary keys, and that it
 * binds parameters in an insert and a select. Each test runs against a new database that
 * QueryChecks.NewDatabase builds from the given DDL.
 */
using System.Linq;
using Xunit;
using ZALRAVAN.Wheels.Sql.Oracle;

namespace ZALRAVAN.Wheels.Sql.Tests
{
    /// <summary>
    /// Runs against the stand-in in stubs/OracleClient, which keeps the data in a SQLite file.
    /// </summary>
    public class OracleTests
    {

        private static OracleDriver NewDatabase(string sql)
        {
            // The lambda tells QueryChecks how to build an OracleDriver from the connection string
            // it makes.
            return QueryChecks.NewDatabase(cs => new OracleDriver(cs), sql);
        }

        [Fact]
        public void ReadsSchema()
        {
            // The unique index on NAME is there to prove that only the declared primary key marks
            // columns as Primary, as the check on name.Primary confirms.
            OracleDriver drv = NewDatabase(
                "CREATE TABLE ORDERS (ID NUMBER(10) NOT NULL PRIMARY KEY, NAME VARCHAR2(40) NOT NULL, NOTE VARCHAR2(200));" +
                "CREATE UNIQUE INDEX PK_ORDERS_NAME ON ORDERS (NAME);" +
                "CREATE TABLE ORDER_LINES (ORDER_ID NUMBER(10) NOT NULL, LINE NUMBER(5) NOT NULL, PRIMARY KEY (ORDER_ID, LINE))");

            TableInfo orders = drv.DatabaseInfo.Tables["ORDERS"];
            ColumnInfo id = orders.Columns["ID"];
            Assert.True(id.Primary);
            Assert.False(id.AllowNull);
            // NUMBER(10) is reported as Type NUMBER without its precision, and the 10 becomes
            // MaxLength.
            Assert.Equal("NUMBER", id.Type);
            Assert.Equal(10, id.MaxLength);
            ColumnInfo name = orders.Columns["NAME"];
            Assert.False(name.Primary);
            Assert.Equal("VARCHAR2", name.Type);
            Assert.Equal(40, name.MaxLength);
            Assert.True(orders.Columns["NOTE"].AllowNull);
            Assert.Equal(new[] { "ID" }, orders.PrimaryKeys.Cast<string>());
            TableInfo lines = drv.DatabaseInfo.Tables["ORDER_LINES"];
            Assert.Equal(new[] { "ORDER_ID", "LINE" }, lines.PrimaryKeys.Cast<string>());
            // A column that is only part of a composite key is still marked Primary.
            Assert.True(lines.Columns["LINE"].Primary);
        }

        [Fact]
        public void RunsQueries()
        {
            OracleDriver drv = NewDatabase("CREATE TABLE ITEMS (ID NUMBER(10) NOT NULL, NAME VARCHAR2(40) NOT NULL)");
            // Placeholders are written as ?id in the SQL, but they are named without the '?' when
            // added.
            SqlQuery insert = new SqlQuery(drv, "INSERT INTO ITEMS (ID, NAME) VALUES (?id, ?name)");
            insert.AddParameter("id", 1);
            insert.AddParameter("name", "tea");
            insert.Execute();

            SqlQuery select = new SqlQuery(drv, "SELECT NAME FROM ITEMS WHERE ID = ?id");
            select.AddParameter("id", 1);
            // The selected column is looked up under the name as written in the SELECT, NAME.
            Assert.Equal("tea", select.GetRecord()["NAME"]);
        }

    }
}
