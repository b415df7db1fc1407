/*
 * Names a tracked property and reports whether it has changed.
 */
namespace UberUtilities
{
    public interface IPropertyTracker
    {
        string PropertyName { get; }
        bool HasChanged();
    }
}
