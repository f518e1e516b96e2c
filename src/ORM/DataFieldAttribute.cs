namespace Grove.ORM
{
    /// <summary>
    /// Maps a property to a column
    /// </summary>
    public class DataFieldAttribute : BaseFieldAttribute
    {
        public DataFieldAttribute(string columnName)
            : base(columnName)
        {
        }
    }
}
