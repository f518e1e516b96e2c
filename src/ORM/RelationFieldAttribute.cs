/*
 * Declares one join condition and its operator on a property. AllowMultiple is not set, so a
 * property carries at most one, and a second condition for the same join must go on another
 * property.
 */
using System;

namespace Grove.ORM
{
    /// <summary>
    /// One ON condition of a RelationReflect: FieldName compared with SourceFieldName
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RelationFieldAttribute : Attribute
    {
        private string fieldName;
        private string sourceFieldName;
        /// <summary>
        /// Set explicitly to IsEqual, which CompareOption's default value would also give.
        /// </summary>
        private CompareOption compare = CompareOption.IsEqual;

        public RelationFieldAttribute(string fieldName, string sourceFieldName)
        {
            this.fieldName = fieldName;
            this.sourceFieldName = sourceFieldName;
        }

        public string FieldName
        {
            get { return fieldName; }
        }

        public string SourceFieldName
        {
            get { return sourceFieldName; }
        }

        public CompareOption Compare
        {
            get { return compare; }
            set { compare = value; }
        }
    }
}
