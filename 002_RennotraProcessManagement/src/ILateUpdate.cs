namespace Rennotra.ProcessManagement
{
    /// <summary>
    /// Ticked once per frame after every <see cref="IUpdate"/> has run.
    /// </summary>
    public interface ILateUpdate : IExecutableElement
    {
        /// <summary>
        /// force has the same meaning as in <see cref="IUpdate.OnUpdate"/>: false from the owner, true
        /// to skip the implementer's own availability check.
        /// </summary>
        void OnLateUpdate(float deltaTime, bool force = false);
    }
}
