/*
 * Effect record with no fields of its own; CreateEntity returns a StunnedEffectEntity, which
 * drives the animator's Dizzy state.
 */
using Data.Repositories.EffectRepository.Effects.Entities;
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "StunnedEffect", menuName = "Records/Effects/Stunned", order = 222)]
	public class StunnedEffectRecord : EffectRecord
	{
		public override string Type => "StunnedEffectRecord";
		
		public override EffectEntity CreateEntity() => new StunnedEffectEntity(this);
	}
}
