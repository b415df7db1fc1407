/*
 * Base class for runtime boosters. It holds the record and exposes its Id. FirstApply spawns the
 * record's one-time VFX at the player skin's center point, under a key built from the player's
 * name and index. Remove destroys effects by that key.
 */
using System;
using System.Linq;
using Data.Repositories.BoosterRepository.Boosters;
using Managers.Effect;
using UnityEngine;

namespace Data.Repositories.BoosterRepository.Entities
{
	public abstract class BoosterEntity : IEntity
	{
		private readonly BoosterRecord _record;

		public string Id => _record.Id;

		private string _uniqueEffectKey = String.Empty; // To kill the VFX when the booster is removed

		protected BoosterEntity(BoosterRecord record)
		{
			_record = record;
		}

		public virtual void FirstApply(Player player)
		{
			if (!_record.FirstApplyVFX.Any()) return;
			
			// Boosters applied to the same player build the same key from name and index.
			_uniqueEffectKey = player.name + "_" + player.Index;
			
			Transform pawnCenterPoint = player.Skin.CenterPoint;

			// The center point is passed in the settings along with its position and rotation.
			EffectManager.Spawn(new EffectBuilder(
				_record.FirstApplyVFX,
				_uniqueEffectKey,
				new EffectSettings(pawnCenterPoint.position, pawnCenterPoint.rotation, default, pawnCenterPoint)));
		}

		public virtual void Remove(Player player)
		{
			EffectManager.Destroy(_uniqueEffectKey);
		}
		
		public abstract void Apply(Player player);
	}
}
