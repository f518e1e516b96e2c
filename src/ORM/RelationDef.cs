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
        private string tableAlias;
        private string sourceTableAlias;
        private string joinType;
        private ArrayList relationDetails = new ArrayList();

        public RelationDef(string tableName, string sourceTableName)
        {
            this.tableName = tableName;
            this.sourceTableName = sourceTableName;
        }

        internal string TabelName
        {
            get { return tableName; }
            set { tableName = value; }
        }
        internal string SourceTableName
        {
            get { return sourceTableName; }
            set { sourceTableName = value; }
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
