/*
 * Holds a pawn's status flags: plain settable flags, and derived flags that are computed on every
 * read from the pawn's mount, movable object, health and combat component.
 */
using UnityEngine;

namespace Pawns
{
    public class PawnState : PawnComponent
    {
        public override int ExecutionOrder => -1;
        
        public bool Frozen { get; set; }
        public bool Teleporting { get; set; }
        public bool Paused { get; set; }

        public bool Mounted => Pawn.CurrentMountable != null;

        public bool MovingObject => Pawn.CurrentMovableObject != null;

        public bool InteractiveMotion { get; set; }
        
        public bool WithAttachment => Mounted || MovingObject;

        public bool Invincible { get; set; }

        /// <summary>
        /// False when Pawn is null or health is zero or below. The other derived flags read Pawn
        /// without a null check.
        /// </summary>
        public bool Alive => Pawn != null && Pawn.Health.HealthCurrent > 0;

        /// <summary>
        /// True while an ability is running or casting, or while a casted ability is still set.
        /// </summary>
        public bool CombatBusy => Pawn.Combat.AbilityInProgress || Pawn.Combat.AbilityInCasting || Pawn.Combat.CastedAbility != null;

        public bool CombatActive => Pawn.Combat.Active || CombatBusy;
    }
}
