using Rennotra.ProcessManagement;

/// <summary>
/// A level element that needs a setup pass once the level has registered all of its elements.
/// The level calls Setup on each of them in ExecutionOrder, lowest first.
/// </summary>
public interface ISetup : IExecutableElement
{
    void Setup();
}
