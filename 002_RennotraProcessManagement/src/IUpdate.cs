namespace Rennotra.ProcessManagement
{
    /// <summary>
    /// Ticked once per frame by its owner instead of through its own Update message.
    /// </summary>
    public interface IUpdate : IExecutableElement
    {
        /// <summary>
        /// The owner passes only the frame's delta time, so force is false there. An implementer that
        /// gates its work (for example on distance to a player) skips that check when force is true,
        /// which is how a subclass forces the base update to run.
        /// </summary>
        void OnUpdate(float deltaTime, bool force = false);
    }
}
