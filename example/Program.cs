/*
 * Rebuilds a Customers table of five rows in Oslo, then reads and changes it through named SQL
 * entries. Main first uses a bare operator from the settings to drop, create and fill the table,
 * and disposes it before CustomerDb opens its own. CustomerDb then runs the "all" entry in full
 * and as a page, the "count" scalar, and "move", which Move fills with parameters before running
 * it.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Odbc;
using System.IO;
using Grove.Sql;

namespace Example
{
    /// <summary>
    /// Runs the named SQL entries of entries.xml on the database that App.config names.
    /// </summary>
    internal class CustomerDb : EntityDbBase
    {
        private DbSqlEntryCollection entries = DbSqlEntryCollection.GetSqlEntriesFromXml(Path.Combine(AppContext.BaseDirectory, "entries.xml"));

        protected override DbSqlEntryCollection SqlEntries
        {
            get { return entries; }
        }

        public int Move(int id, string city)
        {
            ArrayList parameters = new ArrayList();
            parameters.Add(new OdbcParameter("city", city));
            parameters.Add(new OdbcParameter("id", id));
            // Sets the list on the shared entry itself, so it stays with "move" for later runs
            // until replaced.
            entries["move"].Parameters = parameters;
            return execUpdate("move");
        }
    }

    internal class Program
    {
        private static void Print(string title, EntityData data)
        {
            Console.WriteLine(title + ":");
            // Reads CurrentTable, the table the query added last; the execQuery calls below name
            // it "Customers".
            foreach (DataRow row in data.CurrentTable.Rows)
                Console.WriteLine("  " + row["Id"] + " " + row["Name"] + " (" + row["City"] + ")");
        }

        private static void Main()
        {
            string[] names = new string[] { "Alfa", "Bravo", "Charlie", "Delta", "Echo" };
            using (IDbOperator db = DbOperatorFactory.GetDbOperator())
            {
                db.ExecNonQuery("DROP TABLE IF EXISTS Customers");
                db.ExecNonQuery("CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT, City TEXT)");
                for (int i = 0; i < names.Length; i++)
                {
                    // Clears the previous row's three parameters first, so only this row's values
                    // are bound.
                    db.ClearParameters();
                    // The names do not bind to ? markers; values bind in the order they are added,
                    // so id, name and city must follow the column list.
                    db.AddParameter(new OdbcParameter("id", i + 1));
                    db.AddParameter(new OdbcParameter("name", names[i]));
                    db.AddParameter(new OdbcParameter("city", "Oslo"));
                    db.ExecNonQuery("INSERT INTO Customers (Id, Name, City) VALUES (?, ?, ?)");
                }
            }

            using (CustomerDb customers = new CustomerDb())
            {
                Print("all", customers.execQuery("all", "Customers"));
                // Start 2 is zero-based, so the page holds the third and fourth rows, Charlie and
                // Delta.
                Print("page of two from the third", customers.execQuery("all", "Customers", 2, 2));
                Console.WriteLine("count: " + customers.execScalar("count"));
                Console.WriteLine("moved: " + customers.Move(2, "Bergen"));
                Print("after the move", customers.execQuery("all", "Customers"));
            }
        }
    }
}
