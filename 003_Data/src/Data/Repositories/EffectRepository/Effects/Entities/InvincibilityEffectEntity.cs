/*
 * Sets Invincible on apply and, per option flag, disables the body collider, movement physics or
 * attackable colliders. Remove clears Invincible and re-enables only the flagged parts.
 */
using Data.Repositories.EffectRepository.Effects.Records;

namespace Data.Repositories.EffectRepository.Effects.Entities
{
	public class InvincibilityEffectEntity : EffectEntity
	{
		private InvincibilityEffectRecord Record { get; }

		public InvincibilityEffectEntity(InvincibilityEffectRecord record) : base(record)
		{
			Record = record;
		}
		
		protected override void Apply(Pawn pawn)
		{
			pawn.State.Invincible = true;

			if (Record.Options.HasFlag(InvincibilityEffectOptions.DisableCollider)) 
				pawn.ToggleBodyCollider(false);
			
			if (Record.Options.HasFlag(InvincibilityEffectOptions.DisableMovement))
				pawn.Movement.TogglePhysics(false);

			if (Record.Options.HasFlag(InvincibilityEffectOptions.CantBeAttacked))
				pawn.Skin.ToggleAttackableColliders(false);
		}

		protected override void Remove(Pawn pawn)
		{
			// Invincible is cleared unconditionally, whatever else may have set it.
			pawn.State.Invincible = false;
			
			if (Record.Options.HasFlag(InvincibilityEffectOptions.DisableCollider))
				pawn.ToggleBodyCollider(true);
			
			if (Record.Options.HasFlag(InvincibilityEffectOptions.DisableMovement))
				pawn.Movement.TogglePhysics(true);

			if (Record.Options.HasFlag(InvincibilityEffectOptions.CantBeAttacked))
				pawn.Skin.ToggleAttackableColliders(true);
		}
	}
}
