/*
 * Applies an ability booster to a player. It finds each of the player's abilities whose Id appears
 * in the record's Abilities, adds the record's cooldown, radius and casting deltas to that
 * ability's modifiers, and appends its modifier and effect arrays. Those abilities are remembered
 * so Remove can subtract the same deltas and remove the appended items. Remove then clears the
 * list and lets the base destroy any first-apply VFX.
 */
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.AbilityRepository.Entities;
using Data.Repositories.BoosterRepository.Boosters;

namespace Data.Repositories.BoosterRepository.Entities
{
	public class AbilityBoosterEntity : BoosterEntity
	{
		private readonly AbilityBoosterRecord _record;
		private readonly List<IAbilityEntity> _boostedAbilities = new();

		public AbilityBoosterEntity(AbilityBoosterRecord record) : base(record)
		{
			_record = record;
		}

		public override void Apply(Player player)
		{
			player.Combat.Abilities.ForEach(ability =>
			{
				// All returns true on an empty sequence, so a record with no Abilities returns
				// here for every ability and boosts nothing.
				if (_record.Abilities.All(record => record.Id != ability.Id)) return;
			
				// An ability is recorded once per Apply call, and Remove undoes each recorded
				// entry once.
				_boostedAbilities.Add(ability);
				
				ability.Modifiers.InstantModifiers.AddRange(_record.InstantModifiers);
				ability.Modifiers.Cooldown += _record.CooldownModifier;
				ability.Modifiers.DamageZones.Radius += _record.DamageZoneRadiusModifier;
				ability.Modifiers.DamageZones.EffectsOnDamage.AddRange(_record.DamageZoneEffectsOnDamage);
				ability.Modifiers.Casting.Duration += _record.CastingDurationModifier;
				ability.Modifiers.Casting.InstantModifiers.AddRange(_record.CastingInstantModifiers);
			});
		}

		public override void Remove(Player player)
		{
			_boostedAbilities.ForEach(ability =>
			{
				ability.Modifiers.Cooldown -= _record.CooldownModifier;
				
				foreach (var attributeModifier in _record.InstantModifiers)
				{
					// List.Remove drops only the first item equal to the given modifier, so one
					// entry is taken off per modifier this booster added.
					ability.Modifiers.InstantModifiers.Remove(attributeModifier);
				}
				
				ability.Modifiers.DamageZones.Radius -= _record.DamageZoneRadiusModifier;
				
				foreach (var effectRecord in _record.DamageZoneEffectsOnDamage)
				{
					ability.Modifiers.DamageZones.EffectsOnDamage.Remove(effectRecord);
				}
				
				ability.Modifiers.Casting.Duration -= _record.CastingDurationModifier;
				
				foreach (var attributeModifier in _record.CastingInstantModifiers)
				{
					ability.Modifiers.Casting.InstantModifiers.Remove(attributeModifier);
				}
			});
			
			// Clearing the list keeps a later Remove from subtracting the deltas a second time.
			_boostedAbilities.Clear();
			
			base.Remove(player);
		}
	}
}
