/*
 * Adds the record's attribute modifiers to the player under the booster Id on Apply. On Remove, it
 * takes them off under the same Id and then lets the base destroy any first-apply VFX.
 */
using Data.Repositories.BoosterRepository.Boosters;

namespace Data.Repositories.BoosterRepository.Entities
{
	public class AttributeBoosterEntity : BoosterEntity
	{
		private readonly AttributeBoosterRecord _record;
		
		public AttributeBoosterEntity(AttributeBoosterRecord record) : base(record)
		{
			_record = record;
		}

		public override void Apply(Player player)
		{
			player.Attributes.Add(Id, _record.AttributeModifiers);
		}

		public override void Remove(Player player)
		{
			player.Attributes.Remove(Id, _record.AttributeModifiers);
			
			base.Remove(player);
		}
	}
}
