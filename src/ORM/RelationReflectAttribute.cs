/*
 * Declares on a property which table joins to which, under which aliases and with which join word.
 * There is at most one per property, since AllowMultiple is not set.
 */
using System;

namespace Grove.ORM
{
    /// <summary>
    /// Joins TableName to SourceTableName in a RelationTable view; an alias not given is the
    /// table's own name
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RelationReflectAttribute : Attribute
    {
        private string tableName;
        private string tableAlias;
        private string sourceTableName;
        private string sourceTableAlias;
        /// <summary>
        /// INNERJOIN unless the property sets JoinType, as CustomerOrder does with LEFTOUTERJOIN.
        /// </summary>
        private TableJOINType joinType = TableJOINType.INNERJOIN;

        public RelationReflectAttribute(string tableName, string sourceTableName)
        {
            this.tableName = tableName;
            // Both aliases start as the table names, so they are never null unless a caller sets
            // null; setting TableAlias = "O" replaces only the alias.
            this.tableAlias = tableName;
            this.sourceTableName = sourceTableName;
            this.sourceTableAlias = sourceTableName;
        }

        public string TableName
        {
            get { return tableName; }
        }

        public string TableAlias
        {
            get { return tableAlias; }
            set { tableAlias = value; }
        }

        public string SourceTableName
        {
            get { return sourceTableName; }
        }

        public string SourceTableAlias
        {
            get { return sourceTableAlias; }
            set { sourceTableAlias = value; }
        }

        public TableJOINType JoinType
        {
            get { return joinType; }
            set { joinType = value; }
        }
    }
}
