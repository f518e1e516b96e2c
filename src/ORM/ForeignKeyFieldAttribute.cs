namespace Grove.ORM
{
    /// <summary>
    /// Maps a property to a foreign-key column
    /// </summary>
    public class ForeignKeyFieldAttribute : BaseFieldAttribute
    {
        public ForeignKeyFieldAttribute(string columnName)
            : base(columnName)
        {
        }
    }
}
