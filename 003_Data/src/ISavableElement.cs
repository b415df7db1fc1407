/// <summary>
/// A level element whose state is stored in the level save under its ElementIndex, so the index
/// must be unique within a level and stay the same between sessions.
/// </summary>
public interface ISavableElement
{
    int ElementIndex { get; }
    void SetElementIndex(int index);
}
