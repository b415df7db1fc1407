namespace Elmero.Vibrations
{
    ///<summary>
    /// Enums to control the haptic feedback's strength on iOS devices
    /// For older Android devices - vibration length/pattern still controlled manually
    /// </summary>
    public enum ImpactFeedback
    {
        /// <summary>
        /// Light is the zero value and the default strength.
        /// </summary>
        Light,
        Medium,
        Heavy
    }
}
