namespace Pawns.Attributes
{
    /// <summary>
    /// This interface specifies the required methods to call to modify an attribute, we use interface so that we can have multiple implementations.
    /// <see cref="MovementIncreaseOnWaterAttribute"/> for a specific implementation we use for movement.
    /// </summary>
    public interface IAttribute
    {
        /// <summary>
        /// Type is the attribute that this instance handles.
        /// </summary>
        AttributeModifierType Type { get; } 
        void Add(PawnAttributeModifier modifier);
        void Remove(PawnAttributeModifier modifier);
        /// <summary>
        /// Removes every modifier that was added under the given key.
        /// </summary>
        void RemoveAll(string key);
        void UpdateBaseAttribute(BaseAttribute attribute);
        void Reset();
    }
}
