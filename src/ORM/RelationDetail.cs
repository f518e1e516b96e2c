/*
 * Holds one ON condition of a join: a field, the source field it is compared with, and the
 * operator.
 */
namespace Grove.ORM
{
    /// <summary>
    /// One ON condition of a RelationDef
    /// </summary>
    internal class RelationDetail
    {
        private string fieldName;
        private string sourceFieldName;
        /// <summary>
        /// When left unset it is IsEqual, because that is the first CompareOption member and so the
        /// default value 0.
        /// </summary>
        private CompareOption compare;

        public RelationDetail(string fieldName, string sourceFieldName)
        {
            this.fieldName = fieldName;
            this.sourceFieldName = sourceFieldName;
        }

        internal string FieldName
        {
            get { return fieldName; }
        }
        internal string SourceFieldName
        {
            get { return sourceFieldName; }
        }
        internal CompareOption Compare
        {
            get { return compare; }
            set { compare = value; }
        }
    }
}
