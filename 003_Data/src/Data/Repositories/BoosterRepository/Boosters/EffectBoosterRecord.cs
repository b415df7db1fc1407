/*
 * Booster record that wraps one EffectRecord, which EffectBoosterEntity adds to the player's
 * effects.
 */
using System.Collections.Generic;
using Data.Repositories.BoosterRepository.Entities;
using Data.Repositories.EffectRepository.Effects.Records;
using UnityEngine;
using Core;

namespace Data.Repositories.BoosterRepository.Boosters
{
	[CreateAssetMenu(fileName = "EffectBooster", menuName = "Records/Boosters/Effect")]
	public class EffectBoosterRecord : BoosterRecord
	{
		[field: SerializeField] public EffectRecord EffectRecord { get; private set; }

		public override BoosterEntity CreateEntity() => new EffectBoosterEntity(this);
		
		protected override List<int> GetValues()
		{
			float effectValue = EffectRecord.Value;
			
			// Percentage values are scaled by 100 before truncation, so 0.25 becomes 25; a flat
			// 7.9 becomes 7.
			if (EffectRecord.ValueType == ValueType.Percentage) effectValue *= 100;
			
			return new List<int> { (int)effectValue };
		}
	}
}
