namespace Grove.ORM
{
    /// <summary>
    /// Simple is an identity key, left out of INSERT; Unique is a key the caller assigns
    /// </summary>
    public enum KeyType
    {
        Simple,
        Unique
    }
}
