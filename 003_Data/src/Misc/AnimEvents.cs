/*
 * String names for animation events, grouped into smash, spin, charge, idle and ability sections.
 * Each constant's value spells its own identifier, so renaming a constant leaves the string it
 * carries unchanged; the value has to be edited separately.
 */
namespace Misc
{
    /// <summary>
    /// All members are const, so their strings are compiled into every caller, and a changed value
    /// needs those callers rebuilt.
    /// </summary>
    public static class AnimEvents
    {
		//---------------------------------------------------------
		// Smash Anim Events
		//---------------------------------------------------------
		public const string SmashJumpPausePoint = "SmashJumpPausePoint";
		public const string SmashJumped = "SmashJumped";
		public const string SmashAttackImpact = "SmashAttackImpact";

		//---------------------------------------------------------
		// Spin Anim Events
		//---------------------------------------------------------
		public const string SpinAttackStarted = "SpinAttackStarted";

		//---------------------------------------------------------
		// Charge Anim Events
		//---------------------------------------------------------
		public const string ChargeAttackStarted = "ChargeAttackStarted";

		//---------------------------------------------------------
		// Idle Anim Events
		//---------------------------------------------------------
		public const string IdleCycle = "IdleCycle";

		//---------------------------------------------------------
		// Ability Anim Event
		//---------------------------------------------------------
		public const string AbilityStarted = "AbilityStarted";
        /// <summary>
        /// Comparing these with == in C# is ordinal and case-sensitive, so the event text must
        /// match exactly.
        /// </summary>
        public const string AbilityEnded = "AbilityEnded";
    }
}
