namespace Interfaces
{
    /// <summary>
    /// This interface determines that pawn can interact with this object, this is implemented mostly on Interactable scripts.
    /// </summary>
    public interface IInteractable
    {
        /// <summary>
        /// The Enter, Stay and Exit calls follow the lifecycle of one interaction with a pawn.
        /// </summary>
        void OnInteractionEnter(Pawn pawn);
        void OnInteractionStay(Pawn pawn);
        void OnInteractionExit(Pawn pawn);
    }
}
