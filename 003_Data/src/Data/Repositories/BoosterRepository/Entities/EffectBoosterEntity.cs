/*
 * Adds the record's effect to the player's effects, with the player as source and the Boosters
 * save context. On Remove, it takes that effect off and then lets the base clear VFX.
 */
using Data.Repositories.BoosterRepository.Boosters;
using Data.Repositories.EffectRepository;

namespace Data.Repositories.BoosterRepository.Entities
{
	public class EffectBoosterEntity : BoosterEntity
	{
		private readonly EffectBoosterRecord _record;
		
		public EffectBoosterEntity(EffectBoosterRecord record) : base(record)
		{
			_record = record;
		}

		public override void Apply(Player player)
		{
			EffectApplicationContext context = new()
			{
				source = player,
				saveContext = EffectSaveContext.Boosters
			};
			
			player.Effects.Add(_record.EffectRecord, context);
		}

		public override void Remove(Player player)
		{
			player.Effects.Remove(_record.EffectRecord);
			
			base.Remove(player);
		}
	}
}
