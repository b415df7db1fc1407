/*
 * Booster record that targets the abilities listed in Abilities. AbilityBoosterEntity adds its
 * numeric fields as deltas to each matching ability's modifiers on Apply and appends its arrays to
 * that ability's lists. On Remove, the entity subtracts the same deltas and removes the same
 * items.
 */
using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.BoosterRepository.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using Pawns.Attributes;
using UnityEngine;

namespace Data.Repositories.BoosterRepository.Boosters
{
	[CreateAssetMenu(fileName = "AbilityBooster", menuName = "Records/Boosters/Ability")]
	public class AbilityBoosterRecord : BoosterRecord
	{
		[field: SerializeField] public List<AbilityRecord> Abilities { get; private set; }
		[field: Space]
		[field: SerializeField] public int CooldownModifier { get; private set; }
		[field: SerializeField] public AttributeModifier[] InstantModifiers { get; private set; }
		[field: SerializeField] public float DamageZoneRadiusModifier { get; private set; }
		[field: SerializeField] public EffectRecord[] DamageZoneEffectsOnDamage { get; private set; }
		[field: SerializeField] public float CastingDurationModifier { get; private set; }
		[field: SerializeField] public AttributeModifier[] CastingInstantModifiers { get; private set; }

		public override BoosterEntity CreateEntity() => new AbilityBoosterEntity(this);
		/// <summary>
		/// An empty list is returned, so this booster exposes no numbers through Values.
		/// </summary>
		protected override List<int> GetValues() { return new List<int>(); }
	}
}
