/*
 * Booster record whose attribute modifiers AttributeBoosterEntity adds to the player under the
 * booster Id.
 */
using System.Collections.Generic;
using System.Linq;
using Data.Repositories.BoosterRepository.Entities;
using Pawns.Attributes;
using UnityEngine;

namespace Data.Repositories.BoosterRepository.Boosters
{
	[CreateAssetMenu(fileName = "AttributeBooster", menuName = "Records/Boosters/Attribute")]
	public class AttributeBoosterRecord : BoosterRecord
	{
		[field: SerializeField] public AttributeModifier[] AttributeModifiers { get; private set; }

		public override BoosterEntity CreateEntity() => new AttributeBoosterEntity(this);
		/// <summary>
		/// Each modifier's Value.min is truncated to int, in array order; for example, a min of 4.7
		/// yields 4.
		/// </summary>
		protected override List<int> GetValues() => AttributeModifiers.Select(modifier => (int)modifier.Value.min).ToList();
	}
}
