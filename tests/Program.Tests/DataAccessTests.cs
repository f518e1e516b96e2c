/*
 * Exercises the Grove data layer against a throwaway SQLite3 file over ODBC. The tests cover
 * operator choice from type, connection string and settings, plain execution and paging, error
 * wrapping, transactions, entry collections, EntityDbBase entry runs, parameter building from SQL
 * text, and the date helpers. The constructor creates the file and its five rows through one
 * operator. Each test then opens its own operators, and Dispose deletes the file. TestDb is the
 * smallest EntityDbBase; it only supplies entries through its three base constructors.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using Grove.Sql;
using Grove.Util;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Each test gets its own SQLite3 database file over ODBC, with five customers C1 to C5.
    /// </summary>
    public class DataAccessTests : IDisposable
    {
        /// <summary>
        /// A SQL Server connection string that the tests use only where the call must fail. They
        /// expect a SqlException, wrapped in DataException when it comes from the operators and
        /// bare when it comes from the parameter cache.
        /// </summary>
        private const string ClosedSqlServer = "Data Source=127.0.0.1,1;Connect Timeout=1";
        private string file;
        private string connectionString;

        private class TestDb : EntityDbBase
        {
            private DbSqlEntryCollection entries;

            public TestDb(DbSqlEntryCollection entries)
            {
                this.entries = entries;
            }

            public TestDb(string connectionString, DbSqlEntryCollection entries)
                : base(connectionString)
            {
                this.entries = entries;
            }

            /// <summary>
            /// Takes an operator that the test keeps, so the test can inspect its Parameters and
            /// IsStoredProcedure after entry runs.
            /// </summary>
            public TestDb(IDbOperator db, DbSqlEntryCollection entries)
                : base(db)
            {
                this.entries = entries;
            }

            protected override DbSqlEntryCollection SqlEntries
            {
                get { return entries; }
            }
        }

        public DataAccessTests()
        {
            // A fresh GUID name gives each test instance its own file, so no test sees another
            // test's changes.
            file = Path.Combine(Path.GetTempPath(), "grove-" + Guid.NewGuid().ToString("N") + ".db");
            // Driver names the ODBC driver, so the host needs one registered as SQLite3.
            connectionString = "Driver=SQLite3;Database=" + file;
            using (IDbOperator db = DbOperatorFactory.GetDbOperator(connectionString))
            {
                db.ExecNonQuery("CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT)");
                for (int i = 1; i <= 5; i++)
                    Run(db, "INSERT INTO Customers (Id, Name) VALUES (?, ?)", i, "C" + i);
            }
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// Clears first, so parameters from an earlier call are not bound as well. Values bind to
        /// the ? markers in order, and the "?" name serves only as a label. Returns the affected
        /// row count.
        /// </summary>
        private static int Run(IDbOperator db, string cmdText, params object[] values)
        {
            db.ClearParameters();
            foreach (object value in values)
                db.AddParameter(new OdbcParameter("?", value));
            return db.ExecNonQuery(cmdText);
        }

        /// <summary>
        /// Opens its own operator, so the check reads what the TestDb's connection left in the file
        /// after that TestDb was disposed.
        /// </summary>
        private object NameOf(int id)
        {
            using (IDbOperator db = DbOperatorFactory.GetDbOperator(connectionString))
            {
                db.AddParameter(new OdbcParameter("id", id));
                return db.ExecScalar("SELECT Name FROM Customers WHERE Id = ?");
            }
        }

        /// <summary>
        /// Replaces the entry's list, so the values given here are what the entry binds on every
        /// run.
        /// </summary>
        private static DbSqlEntry WithParameters(DbSqlEntry entry, params object[] values)
        {
            entry.Parameters = new ArrayList();
            foreach (object value in values)
                entry.Parameters.Add(new OdbcParameter("?", value));
            return entry;
        }

        [Fact]
        public void GetDbOperator_ByType_ByConnectionString_FromSettings()
        {
            // An explicit type decides the provider, whatever the connection string says.
            Assert.Equal(DataBaseType.SqlClient, DbOperatorFactory.GetDbOperator("x", DataBaseType.SqlClient).DBType);
            Assert.Equal(DataBaseType.OleDb, DbOperatorFactory.GetDbOperator("x", DataBaseType.OleDb).DBType);
            Assert.Equal(DataBaseType.Odbc, DbOperatorFactory.GetDbOperator("x", DataBaseType.Odbc).DBType);

            // Provider takes precedence over Driver, keywords match in any case, Dsn also means
            // ODBC, and any other string falls to SqlClient.
            Assert.Equal(DataBaseType.OleDb, DbOperatorFactory.GetDbOperator("PROVIDER=Any;Driver=SQLite3").DBType);
            Assert.Equal(DataBaseType.Odbc, DbOperatorFactory.GetDbOperator("DRIVER=SQLite3").DBType);
            Assert.Equal(DataBaseType.Odbc, DbOperatorFactory.GetDbOperator("Dsn=test").DBType);
            Assert.Equal(DataBaseType.SqlClient, DbOperatorFactory.GetDbOperator("Server=.;Database=test").DBType);

            // With no arguments, the provider and connection string come from the test host's
            // settings.
            IDbOperator fromSettings = DbOperatorFactory.GetDbOperator();
            Assert.Equal(DataBaseType.Odbc, fromSettings.DBType);
            Assert.Equal("Driver=SQLite3;Database=settings.db", fromSettings.ConnectionString);
            Assert.Equal(DataBaseType.Odbc, new TestDb(new DbSqlEntryCollection()).DBType);
        }

        [Fact]
        public void Operator_RunsSqlOnSqlite()
        {
            using (IDbOperator db = DbOperatorFactory.GetDbOperator(connectionString))
            {
                // Ids 4 and 5 are greater than 3, so two rows change.
                Assert.Equal(2, Run(db, "UPDATE Customers SET Name = ? WHERE Id > ?", "Late", 3));
                // Drops the UPDATE's two values before the COUNT query, which has no markers.
                db.ClearParameters();
                Assert.Equal(5, Convert.ToInt32(db.ExecScalar("SELECT COUNT(*) FROM Customers")));

                IDataParameter id = new OdbcParameter("id", 2);
                db.AddParameter(id);
                // GetParameter returns the very instance added under that name.
                Assert.Same(id, db.GetParameter("id"));
                using (IDataReader reader = db.ExecDataReader("SELECT Name FROM Customers WHERE Id = ?"))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("C2", reader.GetString(0));
                }
                db.ClearParameters();

                EntityData all = new EntityData();
                Assert.Equal(5, db.ExecDataSet("SELECT Id, Name FROM Customers ORDER BY Id", all));
                // Row 4 is Id 5, which the UPDATE above renamed.
                Assert.Equal("Late", all.CurrentTable.Rows[4]["Name"]);

                EntityData page = new EntityData();
                // Skips one row and keeps two: C2 and C3.
                Assert.Equal(2, db.ExecDataSet("SELECT Id, Name FROM Customers ORDER BY Id", page, 1, 2));
                Assert.Equal("C2", page.CurrentTable.Rows[0]["Name"]);
                Assert.Equal("C3", page.CurrentTable.Rows[1]["Name"]);
            }
        }

        [Fact]
        public void Operator_WrapsFailuresWithCommandText()
        {
            using (IDbOperator db = DbOperatorFactory.GetDbOperator(connectionString))
            {
                DataException failure = Assert.Throws<DataException>(delegate { db.ExecNonQuery("SELEC Name"); });
                Assert.Contains("SELEC Name", failure.Message);
                Assert.IsType<OdbcException>(failure.InnerException);
            }
            IDbOperator sql = DbOperatorFactory.GetDbOperator(ClosedSqlServer);
            Assert.IsType<SqlException>(Assert.Throws<DataException>(delegate { sql.ExecScalar("SELECT 1"); }).InnerException);
            IDbOperator oleDb = DbOperatorFactory.GetDbOperator("Provider=SQLOLEDB;Data Source=none");
            // The test expects a host without OleDb support, where the provider's
            // PlatformNotSupportedException arrives wrapped like any driver error.
            Assert.IsType<PlatformNotSupportedException>(Assert.Throws<DataException>(delegate { oleDb.ExecDataSet("SELECT 1", new EntityData()); }).InnerException);
        }

        [Fact]
        public void Transaction_CommitKeeps_RollbackDrops()
        {
            // Both entries carry fixed values: "rename" sets Id 1 to Zed, and "rename2" sets Id 2
            // to Yan.
            DbSqlEntryCollection entries = new DbSqlEntryCollection(WithParameters(new DbSqlEntry("rename", "UPDATE Customers SET Name = ? WHERE Id = ?"), "Zed", 1),
                WithParameters(new DbSqlEntry("rename2", "UPDATE Customers SET Name = ? WHERE Id = ?"), "Yan", 2));
            using (TestDb db = new TestDb(connectionString, entries))
            {
                db.BeginTransaction();
                Assert.Equal(1, db.execUpdate("rename"));
                // Rolling back discards the update even though execUpdate already reported one
                // row.
                db.Rollback();
            }
            Assert.Equal("C1", NameOf(1));

            using (TestDb db = new TestDb(connectionString, entries))
            {
                // One TestDb runs two transactions in turn: the committed rename of Id 1 stays,
                // and the rolled-back rename of Id 2 does not.
                db.BeginTransaction(IsolationLevel.Serializable);
                db.execUpdate("rename");
                db.Commit();
                db.BeginTransaction();
                db.execUpdate("rename2");
                db.Rollback();
            }
            Assert.Equal("Zed", NameOf(1));
            Assert.Equal("C2", NameOf(2));
        }

        [Fact]
        public void SqlEntries_ByNameAndPosition_Remove_Enumerate_FromXml()
        {
            DbSqlEntry a = new DbSqlEntry("a", "SELECT 1");
            // Passing a parameter list makes the entry a stored procedure, as asserted below.
            DbSqlEntry b = new DbSqlEntry("b", "proc_b", new ArrayList());
            DbSqlEntry c = new DbSqlEntry("c", "SELECT 3", CommandType.Text);
            DbSqlEntryCollection entries = new DbSqlEntryCollection(a, b, c);
            Assert.Same(b, entries["b"]);
            Assert.Same(c, entries[2]);
            Assert.Equal(CommandType.StoredProcedure, b.CommandType);
            string names = "";
            foreach (DbSqlEntry entry in entries)
                names += entry.Name;
            Assert.Equal("abc", names);
            entries.Remove("a");
            // After "a" is removed, "b" sits at position 0, so this removes it and leaves only c.
            entries.RemoveAt(0);
            Assert.Single(entries);
            Assert.Same(c, entries[0]);

            string xml = file + ".xml";
            // Each entry element gives a name and a text; with no type given, the entries load as
            // Text.
            File.WriteAllText(xml, "<entries><entry><name>all</name><text>SELECT Id FROM Customers</text></entry>"
                + "<entry><name>count</name><text>SELECT COUNT(*) FROM Customers</text></entry></entries>");
            entries = DbSqlEntryCollection.GetSqlEntriesFromXml(xml);
            // Deleting the file before the asserts shows that the collection is fully read when it
            // is loaded.
            File.Delete(xml);
            Assert.Equal(2, entries.Count);
            Assert.Equal("SELECT COUNT(*) FROM Customers", entries["count"].CommandText);
            Assert.Equal(CommandType.Text, entries[0].CommandType);
        }

        [Fact]
        public void EntityDbBase_RunsEntries()
        {
            DbSqlEntryCollection entries = new DbSqlEntryCollection(
                new DbSqlEntry("all", "SELECT Id, Name FROM Customers ORDER BY Id"),
                new DbSqlEntry("count", "SELECT COUNT(*) FROM Customers"),
                new DbSqlEntry("proc", "count_customers", CommandType.StoredProcedure),
                WithParameters(new DbSqlEntry("rename", "UPDATE Customers SET Name = ? WHERE Id = ?"), "Zed", 3),
                WithParameters(new DbSqlEntry("name", "SELECT Name FROM Customers WHERE Id = ?"), 3));
            IDbOperator dbOperator = DbOperatorFactory.GetDbOperator(connectionString);
            using (TestDb db = new TestDb(dbOperator, entries))
            {
                // Without a table name, the rows are read through CurrentTable.
                Assert.Equal(5, db.execQuery("all").CurrentTable.Rows.Count);
                Assert.Equal(5, db.execQuery("all", "Customers").Tables["Customers"].Rows.Count);
                // Start 0 and count 2 give the first two rows under the named table.
                EntityData page = db.execQuery("all", "Customers", 0, 2);
                Assert.Equal(2, page.Tables["Customers"].Rows.Count);
                // Starting from zero-based row 3, only Ids 4 and 5 remain, so a count of 5 yields
                // 2 rows.
                Assert.Equal(2, db.execQuery("all", 3, 5).CurrentTable.Rows.Count);

                // SQLite has no stored procedures, so the "proc" entry fails in the driver and
                // comes back as DataException.
                Assert.Throws<DataException>(delegate { db.execScalar("proc"); });
                Assert.Equal(5, Convert.ToInt32(db.execScalar("count")));
                // The flag is false after the Text entry "count", even though the failed "proc"
                // entry ran before it.
                Assert.False(dbOperator.IsStoredProcedure);

                Assert.Equal(1, db.execUpdate("rename"));
                Assert.Equal("Zed", db.execScalar("name"));
                Assert.Equal(5, Convert.ToInt32(db.execScalar("count")));
                // The entries' own parameters do not remain on the shared operator after they run.
                Assert.Empty(dbOperator.Parameters);
                // Passing values to execQuery through the ODBC operator throws
                // NotSupportedException, not DataException.
                Assert.Throws<NotSupportedException>(delegate { db.execQuery("name", (object)3); });
            }

            IDbOperator sql = DbOperatorFactory.GetDbOperator(ClosedSqlServer);
            using (TestDb db = new TestDb(sql, new DbSqlEntryCollection(new DbSqlEntry("byId", "SELECT Name FROM Customers WHERE Id = @id"))))
            {
                // Through SqlClient, the same call gets past parameter building to the failed
                // connection, with or without values, and leaves the operator's Parameters empty.
                Assert.Throws<DataException>(delegate { db.execQuery("byId", (object)3); });
                Assert.Throws<DataException>(delegate { db.execQuery("byId"); });
                Assert.Empty(sql.Parameters);
            }
        }

        [Fact]
        public void ParameterCache_DerivesNamesFromText()
        {
            // The SqlClient cache takes parameter names from the @ words of the text and pairs
            // them with the values by position.
            IDbParameterCache cache = DbParameterCacheFactory.GetDbParameterCache(DataBaseType.SqlClient);
            string text = "SELECT * FROM T WHERE a=@a AND b IN (@b,@c)";
            ArrayList first = cache.GetParameters(text, new object[] { 1, null, "x" });
            Assert.Equal(3, first.Count);
            Assert.Equal("@b", ((SqlParameter)first[1]).ParameterName);
            Assert.Equal(DBNull.Value, ((SqlParameter)first[1]).Value);
            Assert.Equal("x", ((SqlParameter)first[2]).Value);
            ArrayList second = cache.GetParameters(text, new object[] { 2, 3, 4 });
            Assert.Equal("@a", ((SqlParameter)second[0]).ParameterName);
            // first[0] still holds 1 after the second call, so each call returns new parameter
            // objects rather than shared cached ones.
            Assert.Equal(1, ((SqlParameter)first[0]).Value);
            // One value for three names is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(delegate { cache.GetParameters(text, new object[] { 1 }); });

            // Names end at line breaks, tabs and semicolons, so @a, @b and @c come out clean.
            ArrayList lines = cache.GetParameters("UPDATE T SET a=@a\r\nWHERE b=@b\tAND c=@c;SELECT @@ROWCOUNT", new object[3]);
            Assert.Equal("@a", ((SqlParameter)lines[0]).ParameterName);
            Assert.Equal("@b", ((SqlParameter)lines[1]).ParameterName);
            Assert.Equal("@c", ((SqlParameter)lines[2]).ParameterName);
            // A lone @ must not make the call loop: it has to finish within 5000 ms.
            Assert.True(Task.Run(delegate { cache.GetParameters("SELECT @", new object[0]); }).Wait(5000));

            // Here the names are given, so no text is parsed; null again maps to DBNull.Value.
            ArrayList named = cache.GetParameters(new string[] { "@x", "@y" }, new object[] { 1, null });
            Assert.Equal("@y", ((SqlParameter)named[1]).ParameterName);
            Assert.Equal(DBNull.Value, ((SqlParameter)named[1]).Value);
            Assert.Throws<ArgumentOutOfRangeException>(delegate { cache.GetParameters(new string[] { "@x" }, new object[0]); });
            // The stored-procedure overload needs the server to get its parameters, and the
            // SqlException escapes unwrapped.
            Assert.Throws<SqlException>(delegate { cache.GetParameters("proc", new object[0], ClosedSqlServer); });
        }

        [Fact]
        public void DateUtil_CurrentDateAndTime()
        {
            // Compared only to the hour, so the two separate clock reads agree across minute and
            // second changes.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd HH"), DateUtil.GetNowString("yyyy-MM-dd HH"));
            Assert.Equal(TimeSpan.Zero, DateUtil.Today.TimeOfDay);
            Assert.Equal(DateTime.Today, DateUtil.Today);
        }
    }
}
