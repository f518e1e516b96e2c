namespace Grove.ORM
{
    /// <summary>
    /// Maps a property to a key column; KeyType is Simple unless set
    /// </summary>
    public class KeyFieldAttribute : BaseFieldAttribute
    {
        private KeyType keyType = KeyType.Simple;

        public KeyFieldAttribute(string columnName)
            : base(columnName)
        {
        }

        public KeyType KeyType
        {
            get { return keyType; }
            set { keyType = value; }
        }
    }
}
