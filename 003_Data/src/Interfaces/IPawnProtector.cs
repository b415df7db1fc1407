using UnityEngine.Events;

namespace Interfaces
{
    /// <summary>
    /// Interface for protector, which means please keep distance to <see cref="ProtectType.Protectee"/>.
    /// </summary>
    public interface IPawnProtector
    {
        #region Properties

        /// <summary>
        /// A reference to the <see cref="Pawns.PawnProtectController"/>, which is setup only for the <see cref="ProtectType.Protector"/>.
        /// </summary>
        Pawns.PawnProtectController ProtectController { get; }

        /// <summary>
        /// Gets the on start protect event.
        /// </summary>
        /// <value>The on start protect.</value>
        UnityEvent<IPawnProtector> OnStartProtect { get; }

        /// <summary>
        /// Gets the on stop protect event.
        /// </summary>
        /// <value>The on stop protect.</value>
        UnityEvent<IPawnProtector> OnStopProtect { get; }

        #endregion

        #region API

        /// <summary>
        /// This method must be throw implementation to store a reference of the <see cref="Pawns.PawnProtectController"/>.
        /// This makes controller could initialize the event listener correctly.
        /// </summary>
        /// <param name="protectController">The protect controller.</param>
        void InitializeProtector(Pawns.PawnProtectController protectController);

        #endregion
    }
}
