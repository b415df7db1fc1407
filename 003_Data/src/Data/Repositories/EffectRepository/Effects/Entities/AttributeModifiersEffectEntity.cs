/*
 * Effect that adds its record's attribute modifiers to the pawn under the effect Id when started.
 * When stopped, it removes them under the same Id.
 */
using Data.Repositories.EffectRepository.Effects.Records;

namespace Data.Repositories.EffectRepository.Effects.Entities
{
	public class AttributeModifiersEffectEntity : EffectEntity
	{
		private AttributeModifiersEffectRecord Record { get; }

		public AttributeModifiersEffectEntity(AttributeModifiersEffectRecord record) : base(record)
		{
			Record = record;
		}

		protected override void Apply(Pawn pawn)
		{
			pawn.Attributes.Add(Id, Record.AttributeModifiers);
		}

		protected override void Remove(Pawn pawn)
		{
			pawn.Attributes.Remove(Id, Record.AttributeModifiers);
		}
	}
}
