/*
 * Shows a stun by setting the animator's Dizzy bool to true on apply and back to false on remove.
 * It adds no tick or damage of its own.
 */
using Data.Repositories.EffectRepository.Effects.Records;
using Rennotra.ProcessManagement;

namespace Data.Repositories.EffectRepository.Effects.Entities
{
	public class StunnedEffectEntity : EffectEntity
	{
		private StunnedEffectRecord Record { get; }

		public StunnedEffectEntity(StunnedEffectRecord record) : base(record)
		{
			Record = record;
		}

		protected override void Apply(Pawn pawn)
		{
			pawn.Skin.Animator.SetBool(AnimHash.Dizzy, true);
		}

		protected override void Remove(Pawn pawn)
		{
			pawn.Skin.Animator.SetBool(AnimHash.Dizzy, false);
		}
	}
}
