/*
 * Declares on a class the result name of a joined view and the table its joins begin from.
 */
using System;

namespace Grove.ORM
{
    /// <summary>
    /// Maps an entity class to a view joined from several tables, starting with BeginWithTable
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RelationTableAttribute : Attribute
    {
        private string resultTableName;
        private string beginWithTable;
        /// <summary>
        /// Unlike RelationReflect's aliases, this stays null unless set; CustomerOrder sets none
        /// and refers to its begin table by the name Customers.
        /// </summary>
        private string beginWithTableAlias;

        public RelationTableAttribute(string resultTableName, string beginWithTable)
        {
            this.resultTableName = resultTableName;
            this.beginWithTable = beginWithTable;
        }

        public string ResultTableName
        {
            get { return resultTableName; }
        }

        public string BeginWithTable
        {
            get { return beginWithTable; }
        }

        public string BeginWithTableAlias
        {
            get { return beginWithTableAlias; }
            set { beginWithTableAlias = value; }
        }
    }
}
