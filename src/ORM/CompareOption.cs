namespace Grove.ORM
{
    /// <summary>
    /// The operator that joins a RelationField to its source field
    /// </summary>
    public enum CompareOption
    {
        IsEqual,
        IsLessThan,
        IsLessThanOrEqual,
        IsMoreThan,
        IsMoreThanOrEqual,
        IsNotEqual,
        IsNotSimilarThan,
        IsSimilarThan
    }
}
