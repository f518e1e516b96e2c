/*
 * Mapped classes for the ORM attributes; each property's column is given by an attribute and may
 * differ from the property name. Customer and OrderLine map plain tables: Customer with a default
 * Simple key, OrderLine with a caller-assigned Unique key and two foreign keys. CustomerOrder maps
 * a view that begins at Customers and left-joins OrderLines as O on two conditions. Untabled has
 * field attributes but no table attribute.
 */
using Grove.ORM;

namespace Program.Tests
{
    [DataTable("Customers")]
    public class Customer
    {
        private int id;
        private string name;
        private string city;

        /// <summary>
        /// No KeyType is given, so this key is Simple.
        /// </summary>
        [KeyField("CustomerID")]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataField("CompanyName")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataField("City")]
        public string City
        {
            get { return city; }
            set { city = value; }
        }
    }

    [DataTable("OrderLines")]
    public class OrderLine
    {
        private int orderId;
        private int customerId;
        private int productId;
        private decimal amount;

        /// <summary>
        /// Unique, so OrderId is set by the caller.
        /// </summary>
        [KeyField("OrderID", KeyType = KeyType.Unique)]
        public int OrderId
        {
            get { return orderId; }
            set { orderId = value; }
        }

        [ForeignKeyField("CustomerID")]
        public int CustomerId
        {
            get { return customerId; }
            set { customerId = value; }
        }

        [ForeignKeyField("ProductID")]
        public int ProductId
        {
            get { return productId; }
            set { productId = value; }
        }

        [DataField("Amount")]
        public decimal Amount
        {
            get { return amount; }
            set { amount = value; }
        }
    }

    [RelationTable("CustomerOrders", "Customers")]
    public class CustomerOrder
    {
        private string name;
        private int orderId;
        private decimal amount;

        /// <summary>
        /// TableName names the begin table directly, since RelationTable sets no alias.
        /// </summary>
        [DataField("CompanyName", TableName = "Customers")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// TableName "O" matches the join's TableAlias; the join is repeated on Amount so that each
        /// property carries its own RelationField.
        /// </summary>
        [DataField("OrderID", TableName = "O")]
        [RelationReflect("OrderLines", "Customers", TableAlias = "O", JoinType = TableJOINType.LEFTOUTERJOIN)]
        [RelationField("CustomerID", "CustomerID")]
        public int OrderId
        {
            get { return orderId; }
            set { orderId = value; }
        }

        [DataField("Amount", TableName = "O")]
        [RelationReflect("OrderLines", "Customers", TableAlias = "O", JoinType = TableJOINType.LEFTOUTERJOIN)]
        [RelationField("Amount", "CreditLimit", Compare = CompareOption.IsLessThanOrEqual)]
        public decimal Amount
        {
            get { return amount; }
            set { amount = value; }
        }
    }

    public class Untabled
    {
        private int id;
        private string idCard;

        [DataField("Id")]
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataField("CardNo")]
        public string IdCard
        {
            get { return idCard; }
            set { idCard = value; }
        }
    }
}
