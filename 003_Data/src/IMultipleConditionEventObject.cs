using System.Collections.Generic;

/// <summary>
/// An object whose events can be wired to a <see cref="MultipleConditionEvent"/>. It registers
/// itself as one tracked condition with every such event that its serialized events target.
/// </summary>
public interface IMultipleConditionEventObject
{
    void RegisterMultipleConditionEventObject();
    List<MultipleConditionEvent> GetMultipleConditionEvents();
}
