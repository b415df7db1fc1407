namespace Elmero.Vibrations
{
    /// <summary>
    /// Enums to control the desired notification success feedback type.
    /// </summary>
    public enum NotificationFeedback
    {
        /// <summary>
        /// Success is the zero value and the default type.
        /// </summary>
        Success,
        Warning,
        Error
    }
}
