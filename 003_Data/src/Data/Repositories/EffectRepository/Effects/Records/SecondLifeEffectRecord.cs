/*
 * Effect record with no fields of its own; here only its Type string identifies it.
 */
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "SecondLifeEffect", menuName = "Records/Effects/Second Life", order = 222)]
	public class SecondLifeEffectRecord : EffectRecord
	{
		public override string Type => "SecondLifeEffectRecord";
	}
}
