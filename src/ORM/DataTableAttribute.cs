using System;

namespace Grove.ORM
{
    /// <summary>
    /// Maps an entity class to a database table
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataTableAttribute : Attribute
    {
        private string tableName;

        public DataTableAttribute(string tableName)
        {
            this.tableName = tableName;
        }

        public string TableName
        {
            get { return tableName; }
        }
    }
}
