namespace Core
{
    /// <summary>
    /// This enum specifies what kind of value can be used in an attribute stat.
    /// </summary>
    public enum ValueType
    {
        // A flat value which is an actual number value that we can add or subtract to the base.
        Flat,
        // A percentage value of the base. 5% increase means the current value is 1.05 (base * (1 + 0.05)) where the decrease is 0.95.
        Percentage
    }
}
