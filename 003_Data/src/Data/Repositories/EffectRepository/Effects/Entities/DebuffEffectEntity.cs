/*
 * Debuff effect that is refused when the pawn has immunity to the record's debuff type. On apply,
 * each set option flag freezes interactions, disables movement physics or turns off health
 * regeneration, and debuff particles play if the pawn's skin is set. While the effect is active, a
 * coroutine damages the pawn every DamageInterval seconds. Remove restores each flagged setting
 * and stops the particles.
 */
using System.Collections;
using Data.Repositories.EffectRepository.Effects.Records;
using Managers.Effect;
using UnityEngine;
using ValueType = Core.ValueType;

namespace Data.Repositories.EffectRepository.Effects.Entities
{
	public class DebuffEffectEntity : EffectEntity
	{
		private DebuffEffectRecord Record { get; }

		private Effect[] _activeVFX;

		public DebuffEffectEntity(DebuffEffectRecord record) : base(record)
		{
			Record = record;
		}
		
		public override bool CanBeApplied(Pawn pawn) => !pawn.Effects.HasImmunityEffect(Record.DebuffType);

		protected override void Apply(Pawn pawn)
		{
			if (Record.Options.HasFlag(DebuffEffectOptions.DisableInteractions)) 
				pawn.State.Frozen = true;
			
			if (Record.Options.HasFlag(DebuffEffectOptions.DisableMovement)) 
				pawn.Movement.TogglePhysics(false);
			
			if (Record.Options.HasFlag(DebuffEffectOptions.DisableHealthRegeneration)) 
				pawn.Health.RegenerationEnabled = false;

			if (pawn.SkinSet) 
				ApplyVFX(pawn);
		}

		protected override IEnumerator OnTick(Pawn pawn)
		{
			// An interval of zero means the debuff does no periodic damage.
			if (Record.DamageInterval == 0f) yield break;

			// A single WaitForSeconds instance is reused for every tick.
			WaitForSeconds tick = new(Record.DamageInterval);
			
			while (Active)
			{
				// The first hit lands at once when the process starts, before any wait.
				pawn.Combat.Damage(GetDamage(pawn), AttackType.Debuff, Source);
				
				yield return tick;
			}
		}

		protected override void Remove(Pawn pawn)
		{
			if (Record.Options.HasFlag(DebuffEffectOptions.DisableInteractions))
				pawn.State.Frozen = false;
			
			if (Record.Options.HasFlag(DebuffEffectOptions.DisableMovement))
				pawn.Movement.TogglePhysics(true);
			
			if (Record.Options.HasFlag(DebuffEffectOptions.DisableHealthRegeneration))
				pawn.Health.RegenerationEnabled = true;
			
			StopVFX();
		}

		private void ApplyVFX(Pawn pawn)
		{
			PawnParticles pawnParticles = pawn.Skin.PawnParticles;
			
			_activeVFX = pawnParticles.GetDebuffTypeParticles(Record.DebuffType);
			
			EffectManager.Play(_activeVFX);
		}

		private void StopVFX()
		{
			// _activeVFX stays null when the skin was not set at apply time, so there is nothing
			// to stop.
			if (_activeVFX is null) return;
			
			EffectManager.Stop(_activeVFX);
		}

		private float GetDamage(Pawn pawn)
		{
			float debuffResistance = pawn.Attributes.GetDebuffResistance(Record.DebuffType);

			// Resistance scales the damage down. With Value 10 and resistance 0.25, damage is 7.5.
			// With Percentage, Value 0.05 and resistance 0.2 give 0.04, and with HealthFull 500
			// the damage is 20.
			float damage = Record.Value - (Record.Value * debuffResistance);

			if (Record.ValueType == ValueType.Percentage) 
				damage *= pawn.Health.HealthFull;
			
			return damage;
		}
	}
}
