using UnityEngine;

namespace World
{
    /// <summary>
    /// Put on a collider that pawns should not treat as ground. Either every pawn ignores it, or only
    /// pawns whose type shares a flag with ignoredPawnTypes.
    /// </summary>
    public class PawnMoveCollisionIgnore : MonoBehaviour
    {
        [SerializeField] private bool ignoreAllPawns = true;
        [SerializeField] private PawnType ignoredPawnTypes = PawnType.None;

        /// <summary>
        /// A missing pawn or pawn data is never ignored.
        /// </summary>
        public bool Ignore(Pawn pawn)
        {
            if (pawn == null)
                return false;

            if (ignoreAllPawns)
                return true;

            if (pawn.Data == null)
                return false;

            return (ignoredPawnTypes & pawn.Data.Type) != 0;
        }
    }
}
