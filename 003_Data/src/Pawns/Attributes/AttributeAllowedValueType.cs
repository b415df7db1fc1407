namespace Pawns.Attributes
{
    /// <summary> This enum sets which types can be used during the modification process.</summary>
    public enum AttributeAllowedValueType
    {
        /// <summary>
        /// Both is the zero value, so an unset field uses both flat and percentage values.
        /// </summary>
        Both,
        // We only take into account the flat value while processing.
        Flat,
        // We only take into account the percentage value while processing.
        Percentage
    }
}
