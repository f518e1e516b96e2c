namespace Grove.ORM
{
    /// <summary>
    /// The join word of a RelationReflect
    /// </summary>
    public enum TableJOINType
    {
        INNERJOIN,
        LEFTOUTERJOIN,
        RIGHTOUTERJOIN,
        FULLOUTERJOIN
    }
}
