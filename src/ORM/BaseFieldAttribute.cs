using System;

namespace Grove.ORM
{
    /// <summary>
    /// Base of the attributes that map a property to a column; TableName is null unless set
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class BaseFieldAttribute : Attribute
    {
        private string columnName;
        private string tableName;

        protected BaseFieldAttribute(string columnName)
        {
            this.columnName = columnName;
        }

        public string ColumnName
        {
            get { return columnName; }
        }

        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }
    }
}
