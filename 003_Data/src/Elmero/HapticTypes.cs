namespace Elmero
{
    /// <summary>
    /// An enum that specifies the haptic type, implies kind of intensive we can perceive.
    /// </summary>
    public enum HapticTypes
    {
        /// <summary>
        /// None is the last member rather than zero, so a default field reads as Selection.
        /// </summary>
        Selection,
        Success,
        Warning,
        Failure,
        LightImpact,
        MediumImpact,
        HeavyImpact,
        None,
    }
}
