namespace Rennotra.ProcessManagement
{
    /// <summary>
    /// An element that is ticked in a fixed order. Lists of elements are kept sorted by
    /// <see cref="ExecutionOrder"/>, lowest first, so an element with order 0 runs before one with
    /// order 1.
    /// </summary>
    public interface IExecutableElement
    {
        int ExecutionOrder { get; }
    }
}
