namespace InputManagement
{
    /// <summary> Available devices for the PC(Windows/Mac) platform. </summary>
    public enum PCDeviceType
    {
        /// <summary>
        /// Keyboard is the zero value and the default device.
        /// </summary>
        Keyboard,
        XBoxGamepad,
        PSGamepad,
        GenericGamepad
    }
}
