/*
 * Effect record with no fields of its own; here only its Type string sets it apart.
 */
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "PacifistEffect", menuName = "Records/Effects/Pacifist", order = 222)]
	public class PacifistEffectRecord : EffectRecord
	{
		public override string Type => "PacifistEffectRecord";
	}
}
