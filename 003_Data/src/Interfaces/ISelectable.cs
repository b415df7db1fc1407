namespace Interfaces
{
    /// <summary>
    /// This interface defines that is the behaviour for selecting an item.
    /// </summary>
    public interface ISelectable
    {
        /// <summary>
        /// Called when a pawn selects this item.
        /// </summary>
        /// <param name="pawn">The pawn which selects the item.</param>
        void Select(Pawn pawn);

        /// <summary>
        /// Called when the object is being deselected.
        /// </summary>
        void Deselect();
    }
}
