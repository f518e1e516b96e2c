/*
 * Unit tests that pin the exact SQL text, parameter lists and error messages produced by the
 * Grove.ORM command builders, query parser, filter parser and type helpers for a few sample entity
 * types. Each test builds a TypeInfo or QueryParser or calls a static helper, then compares the
 * output string verbatim. Any change in spacing, bracketing or parameter order in the generated
 * SQL therefore fails a test. Describe flattens a command into one comparable string, and
 * NewCustomer and NewOrderLine supply the fixed values the expected strings are built from.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlTypes;
using System.Threading;
using Grove.ORM;
using Xunit;

namespace Program.Tests
{
    public class OrmTests
    {
        /// <summary>
        /// The command text, then each parameter as name=value, with NULL for DBNull.
        /// </summary>
        private static string Describe(SQLCommand cmd)
        {
            // The " |" separates the command text from the parameters, which are appended in
            // collection order, so every expected string also fixes parameter order, e.g. "...
            // WHERE [OrderID]=@OrderId | @OrderId=5".
            string text = cmd.CommandText + " |";
            foreach (IDataParameter parameter in cmd.Parameters)
            {
                text += " " + parameter.ParameterName + "=";
                // DBNull is printed as NULL so that a parameter sent as DBNull cannot be confused
                // with an empty string in the expected text.
                if (parameter.Value == DBNull.Value)
                    text += "NULL";
                else
                    text += parameter.Value;
            }
            return text;
        }

        private static Customer NewCustomer()
        {
            Customer customer = new Customer();
            customer.Id = 7;
            customer.City = "Oslo";
            return customer;
        }

        private static OrderLine NewOrderLine()
        {
            OrderLine line = new OrderLine();
            line.OrderId = 5;
            line.CustomerId = 7;
            line.ProductId = 9;
            // Each column gets a distinct value so parameters can be told apart; the decimal
            // prints through its culture-sensitive ToString in Describe.
            line.Amount = 12.5m;
            return line;
        }

        [Fact]
        public void Insert_LeavesOutSimpleKey_KeepsUniqueKey_SendsNullAsDBNull()
        {
            // The Customer insert expects no [CustomerID] column, while the OrderLine insert
            // includes [OrderID]; the double space after INSERT is part of the expected text.
            Assert.Equal("INSERT  INTO [Customers] ([CompanyName],[City]) VALUES (@Name,@City) | @Name=NULL @City=Oslo",
                Describe(new TypeInfo(typeof(Customer)).BuildInsertCommand(NewCustomer())));
            Assert.Equal("INSERT  INTO [OrderLines] ([OrderID],[CustomerID],[ProductID],[Amount]) VALUES (@OrderId,@CustomerId,@ProductId,@Amount) | @OrderId=5 @CustomerId=7 @ProductId=9 @Amount=12.5",
                Describe(new TypeInfo(typeof(OrderLine)).BuildInsertCommand(NewOrderLine())));
        }

        [Fact]
        public void Update_ByKey_NonClause_AndCustom()
        {
            TypeInfo info = new TypeInfo(typeof(Customer));
            // The key column moves out of SET into WHERE, and its parameter comes last.
            Assert.Equal("UPDATE [Customers] SET [CompanyName]=@Name,[City]=@City WHERE [CustomerID]=@Id | @Name=NULL @City=Oslo @Id=7",
                Describe(info.BuildUpdateCommand(NewCustomer())));
            // Every column, key included, lands in SET, and the text ends with an empty WHERE
            // clause.
            Assert.Equal("UPDATE [Customers] SET [CustomerID]=@Id,[CompanyName]=@Name,[City]=@City WHERE  | @Id=7 @Name=NULL @City=Oslo",
                Describe(info.BuildNonClauseUpdateCommand(NewCustomer())));
            // Both this.City and Customer.Name become columns, while the quoted 'this.Name' stays
            // literal; only CommandText is checked.
            Assert.Equal("UPDATE [Customers] SET [City] = 'this.Name',[CompanyName] = [City] WHERE ",
                info.BuildCustomUpdateCommand(new string[] { "this.City = 'this.Name'", "Customer.Name = this.City" }).CommandText);
        }

        [Fact]
        public void Delete_ByKey_ByForeignKeys_AndNonClause()
        {
            TypeInfo info = new TypeInfo(typeof(OrderLine));
            Assert.Equal("DELETE  FROM [OrderLines] WHERE [OrderID]=@OrderId | @OrderId=5",
                Describe(info.BuildDeleteCommand(NewOrderLine())));
            // The values bind in order to CustomerId then ProductId, so { 7, 9 } gives
            // @CustomerId=7 and @ProductId=9.
            Assert.Equal("DELETE  FROM [OrderLines] WHERE [CustomerID]=@CustomerId AND [ProductID]=@ProductId | @CustomerId=7 @ProductId=9",
                Describe(info.BuildDeleteByFKCommand(new object[] { 7, 9 })));
            Assert.Equal("DELETE  FROM [OrderLines] WHERE ", info.BuildNonClauseDeleteCommand(typeof(OrderLine)).CommandText);
        }

        [Fact]
        public void Select_ByKey_AndByForeignKeys()
        {
            TypeInfo info = new TypeInfo(typeof(OrderLine));
            // Key values are passed as an object array, here the single OrderId 5.
            Assert.Equal("SELECT [OrderID],[CustomerID],[ProductID],[Amount] FROM [OrderLines] WHERE [OrderID]=@OrderId | @OrderId=5",
                Describe(info.BuildSelectCommand(new object[] { 5 })));
            Assert.Equal("SELECT [OrderID],[CustomerID],[ProductID],[Amount] FROM [OrderLines] WHERE [CustomerID]=@CustomerId AND [ProductID]=@ProductId | @CustomerId=7 @ProductId=9",
                Describe(info.BuildSelectByFKCommand(new object[] { 7, 9 })));
        }

        [Fact]
        public void QueryString_OfTableEntity()
        {
            QueryParser parser = new QueryParser(typeof(Customer));
            string all = parser.GetQueryString(typeof(Customer), null);
            // A property whose column name differs gets an AS alias; City maps to a column of the
            // same name and gets none.
            Assert.Equal("SELECT [CustomerID] AS [Id],[CompanyName] AS [Name],[City] FROM [Customers] ", all);
            // Assert.Same requires a second parser for the same type to return the identical
            // string instance, so the result is shared between parser instances.
            Assert.Same(all, new QueryParser(typeof(Customer)).GetQueryString(typeof(Customer), null));
            // Naming one property limits the select list to that column, without an alias.
            Assert.Equal("SELECT [CompanyName] FROM [Customers] ", parser.GetQueryString(typeof(Customer), "Name"));

            parser.Distinction = true;
            Assert.Equal("SELECT DISTINCT [City] FROM [Customers] ", parser.GetQueryString(typeof(Customer), "City"));

            parser = new QueryParser(typeof(OrderLine));
            // Method suffixes map to aggregates (size to COUNT, sum, Max, min, avg) regardless of
            // case, and both the this. prefix and the type-name prefix are accepted.
            parser.Candidates.AddRange(new string[] { "this.OrderId.size()", "OrderLine.Amount.sum()", "this.Amount.Max()", "this.Amount.min()", "this.Amount.avg()" });
            Assert.Equal("SELECT COUNT([OrderID]),SUM([Amount]),MAX([Amount]),MIN([Amount]),AVG([Amount]) FROM [OrderLines] ",
                parser.GetQueryString(typeof(OrderLine), null));
        }

        [Fact]
        public void QueryString_OfRelationEntity()
        {
            // The joined table appears under the alias [O], columns are table-qualified, and the
            // ON clause carries an extra comparison beyond the key match.
            Assert.Equal("SELECT [Customers].[CompanyName] AS [Name],[O].[OrderID] AS [OrderId],[O].[Amount] FROM [Customers]"
                + " LEFT JOIN [OrderLines] [O] ON [O].[CustomerID] = [Customers].[CustomerID] AND [O].[Amount] <= [Customers].[CreditLimit]",
                new QueryParser(typeof(CustomerOrder)).GetQueryString(typeof(CustomerOrder), null));
        }

        [Fact]
        public void QueryStrings_FirstAskedFromManyThreadsAtOnce()
        {
            // The static cache is cleared each round so that every round goes through the
            // first-request path; 200 rounds raise the chance that requests overlap.
            for (int round = 0; round < 200; round++)
            {
                QueryParser.GetQueryCache().Clear();
                ArrayList failures = ArrayList.Synchronized(new ArrayList());
                // The barrier releases all eight threads together, and exceptions go into a
                // synchronized list because an exception on a worker thread would not fail the
                // test.
                Barrier barrier = new Barrier(8);
                Thread[] threads = new Thread[8];
                for (int i = 0; i < threads.Length; i++)
                {
                    // Declared inside the loop, so each delegate captures its own type; the
                    // threads alternate between two types so that two cache entries are built at
                    // once.
                    Type type = i % 2 == 0 ? typeof(Customer) : typeof(CustomerOrder);
                    threads[i] = new Thread(delegate()
                    {
                        barrier.SignalAndWait();
                        try
                        {
                            new QueryParser(type).GetQueryString(type, null);
                        }
                        catch (Exception e)
                        {
                            failures.Add(e);
                        }
                    });
                    threads[i].Start();
                }
                foreach (Thread thread in threads)
                    thread.Join();
                Assert.Empty(failures);
            }
        }

        [Fact]
        public void Filter_PropertiesAndOperatorsBecomeSql_QuotedTextStays()
        {
            // == becomes =, != becomes <>, && becomes AND and || becomes OR, while the quoted text
            // containing this.Name and && is left untouched.
            Assert.Equal("[CompanyName] = 'this.Name && x' AND [City] <> 'Paris' OR [CustomerID] = 3",
                FilterParser.ConvertPropertyToColumn(typeof(Customer), "this.Name == 'this.Name && x' && Customer.City != 'Paris' || this.Id == 3"));
            Assert.Equal("[Customers].[CompanyName] = [O].[Amount]",
                FilterParser.ConvertPropertyToColumn(typeof(CustomerOrder), "this.Name == CustomerOrder.Amount"));
            // The Untabled type yields unqualified columns, with IdCard mapped to [CardNo].
            Assert.Equal("[CardNo] = [Id]", FilterParser.ConvertPropertyToColumn(typeof(Untabled), "this.IdCard == this.Id"));
            Assert.Equal("[CardNo] = 'x' AND [Id] = 1", FilterParser.ConvertPropertyToColumn(typeof(Untabled), "Untabled.IdCard == 'x' && this.Id == 1"));
        }

        [Fact]
        public void Contains_BecomesInOrNotInSubQuery()
        {
            QueryParser parser = new QueryParser(typeof(Customer));
            ArrayList subsets = new ArrayList();
            subsets.Add(new Subset(typeof(OrderLine), "this.Amount > 100"));
            // Contains on a subset becomes an IN subquery over the subset's column and filter; the
            // argument this.Id is copied through unconverted.
            Assert.Equal("this.Id IN (SELECT [CustomerID] FROM [OrderLines]  WHERE [Amount] > 100)",
                FilterParser.EnsureFilterAvailable("OrderLine.CustomerId.Contains(this.Id)", subsets, parser));

            ArrayList coll = new ArrayList();
            coll.Add("OrderLine.CustomerId,this.Amount > 100");
            ArrayList types = new ArrayList();
            types.Add(typeof(OrderLine));
            // This overload takes "column,filter" strings with a parallel list of types, and a
            // leading ! turns the subquery into NOT IN.
            Assert.Equal("this.City == 'Oslo' &&  this.Id NOT IN (SELECT [CustomerID] FROM [OrderLines]  WHERE [Amount] > 100)",
                FilterParser.EnsureFilterAvailable("this.City == 'Oslo' && !OrderLine.CustomerId.Contains(this.Id)", coll, types, parser));

            Assert.Equal("7 IN (SELECT [CustomerID] FROM [OrderLines]  WHERE [Amount] > 100)",
                FilterParser.EnsureFilterAvailable("OrderLine.CustomerId.Contains(7)", subsets, parser));
            // Text following the Contains call, here the parenthesised condition, is kept as
            // written.
            Assert.Equal("7 IN (SELECT [CustomerID] FROM [OrderLines]  WHERE [Amount] > 100) && (this.Id == 1)",
                FilterParser.EnsureFilterAvailable("OrderLine.CustomerId.Contains(7) && (this.Id == 1)", coll, types, parser));
        }

        [Fact]
        public void ErrorPaths()
        {
            // A type with no table is rejected by both TypeInfo and QueryParser, and the message
            // names the type.
            Assert.Contains("Untabled", Assert.Throws<InvalidOperationException>(delegate { new TypeInfo(typeof(Untabled)); }).Message);
            Assert.Throws<InvalidOperationException>(delegate { new QueryParser(typeof(Untabled)); });
            Assert.Equal("KeyType,Nope", Assert.Throws<FormatException>(delegate { TypeHelper.EnumParse(typeof(KeyType), "Nope"); }).Message);
            Assert.Contains("System.TimeSpan", Assert.Throws<NotSupportedException>(delegate { SqlEntityParser.ToSqlDbType(typeof(TimeSpan)); }).Message);
            Assert.Contains("Customer,Missing", Assert.Throws<MissingMemberException>(delegate { TypeHelper.GetMemberInfo(typeof(Customer), "Missing"); }).Message);
        }

        [Fact]
        public void Rules_TypeMapping_PropertyValues_Identifiers()
        {
            Assert.Equal(KeyType.Unique, TypeHelper.EnumParse(typeof(KeyType), "unique"));
            Assert.Equal(SqlDbType.Int, SqlEntityParser.ToSqlDbType(typeof(KeyType)));
            Assert.Equal(SqlDbType.Money, SqlEntityParser.ToSqlDbType(typeof(SqlMoney)));
            Assert.Equal(SqlDbType.NVarChar, SqlEntityParser.ToSqlDbType(typeof(string)));

            Customer customer = NewCustomer();
            // The string "42" is converted to the int property, while DBNull leaves City unchanged
            // as "Oslo".
            TypeHelper.SetPropertyValue(customer, "Id", "42");
            TypeHelper.SetPropertyValue(customer, "City", DBNull.Value);
            Assert.Equal(42, customer.Id);
            Assert.Equal("Oslo", customer.City);

            // The dot splits schema and name, each part is bracketed, and a ] inside a name is
            // doubled.
            Assert.Equal("[dbo].[Order]]s]", SqlEntityParser.ValidateSqlIdentifier("dbo.Order]s"));
        }
    }
}
