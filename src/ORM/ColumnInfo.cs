/*
 * Holds the mapping for one entity column: the column name, an alias, the CLR type and the
 * property name. It also carries an auto-identity flag and a value that starts as DBNull. TypeInfo
 * creates these objects from attributes, and SqlEntityParser reads them to write SQL text and
 * create parameters.
 */
using System;

namespace Grove.ORM
{
    /// <summary>
    /// column combine with property and table name
    /// if dataset be loaded cache callstack can be changed therefore use string combination
    ///just cache propertyname
    /// </summary>
    internal class ColumnInfo
    {
        private bool uniqueIdentity;
        private string name;
        private string alias;
        private string propertyName;
        private Type columnType;
        private object columnValue = DBNull.Value; 

        public ColumnInfo(string name, string alias, Type type, 
                            string propertyName)
        {
            this.ColumnName = name;
            this.Alias = alias;
            this.ColumnType = type;
            this.PropertyName = propertyName;
            this.uniqueIdentity = false;
        }

        #region Property

        /// <summary>
        /// TypeInfo sets this for keys whose KeyType is Simple. SqlEntityParser.BuildInsertCommand
        /// then leaves such columns out of the INSERT column list.
        /// </summary>
        internal bool AutoIdentitiy
        {
            get { return uniqueIdentity; }
            set { uniqueIdentity = value; }
        }

        /// <summary>
        /// Parameters are named "@" plus this value. TypeInfo strips the '@' to find the property
        /// to read, so this must stay the real property name.
        /// </summary>
        internal string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }
        internal string Alias
        {
            get { return alias; }
            set { alias = value; }
        }
        internal Type ColumnType
        {
            get { return columnType; }
            set { columnType = value; }
        }
        internal string ColumnName
        {
            get { return name; }
            set { name = value; }
        }

        internal object Value
        {
            get { return columnValue; }
            set { columnValue = value; }
        }
        #endregion
    }
}
