namespace Rennotra.ProcessManagement
{
    /// <summary>
    /// Lightweight reference for <see cref="Process"/> tracking with the <see cref="ProcessManager"/>
    /// </summary>
    public sealed class ProcessHandle
    {
        public readonly string Name;

        public ProcessHandle(string name) => Name = name;

        /// <summary>
        /// Yields the name of the process
        /// </summary>
        public override string ToString() => Name;
    }
}
