namespace InputManagement
{
    /// <summary>
    /// This is the interface for initiating a new input service that handles inputs.
    /// </summary>
    public interface IInputService
    {
        /// <summary>
        /// The number of paired gamepads.
        /// </summary>
        int PairedGamepadCount { get; }

        /// <summary>
        /// Called when the input service is disabled.
        /// </summary>
        void OnDisable();

        /// <summary>
        /// This method should be overriden to unbind events that is not unbind during the <see cref="OnDisable"/> method.
        /// </summary>
        void OnDestroy();
    }
}
