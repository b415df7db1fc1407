namespace Rennotra.ProcessManagement
{
    /// <summary>
    /// Ticked on every physics step with the fixed delta time.
    /// </summary>
    public interface IFixedUpdate : IExecutableElement
    {
        /// <summary>
        /// force has the same meaning as in <see cref="IUpdate.OnUpdate"/>: false from the owner, true
        /// to skip the implementer's own availability check.
        /// </summary>
        void OnFixedUpdate(float fixedDeltaTime, bool force = false);
    }
}
