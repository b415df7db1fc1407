namespace InputManagement
{
    /// <summary>
    /// Device types under the names the UI compares against.
    /// </summary>
    public static class DeviceTypeInput
    {
        /// <summary>
        /// Keyboard and mouse share one device type.
        /// </summary>
        public const PCDeviceType DeviceTypeKeyboardMouse = PCDeviceType.Keyboard;
    }
}
