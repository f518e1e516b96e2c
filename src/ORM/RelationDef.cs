/*
 * Holds one join of a relation query: the joined table, the table it joins to, their aliases, the
 * join word and its ON conditions.
 */
using System.Collections;

namespace Grove.ORM
{
    /// <summary>
    /// One join of a relation query and its RelationDetail conditions
    /// </summary>
    internal class RelationDef
    {
        private string tableName;
        private string sourceTableName;
        /// <summary>
        /// The aliases and the join word stay null until set; only the two table names come from
        /// the constructor.
        /// </summary>
        private string tableAlias;
        private string sourceTableAlias;
        private string joinType;
        /// <summary>
        /// Created here so RelationDetails is never null; the untyped list is meant to hold
        /// RelationDetail items, which nothing here checks.
        /// </summary>
        private ArrayList relationDetails = new ArrayList();

        public RelationDef(string tableName, string sourceTableName)
        {
            this.tableName = tableName;
            this.sourceTableName = sourceTableName;
        }

        internal string TabelName
        {
            get { return tableName; }
        }
        internal string SourceTableName
        {
            get { return sourceTableName; }
        }
        internal string TabelAlias
        {
            get { return tableAlias; }
            set { tableAlias = value; }
        }
        internal string SourceTableAlias
        {
            get { return sourceTableAlias; }
            set { sourceTableAlias = value; }
        }
        internal string JoinType
        {
            get { return joinType; }
            set { joinType = value; }
        }
        internal ArrayList RelationDetails
        {
            get { return relationDetails; }
        }
    }
}
