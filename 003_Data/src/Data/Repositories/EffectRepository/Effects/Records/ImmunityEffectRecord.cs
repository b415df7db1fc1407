/*
 * Effect record holding one PawnDebuffType in ImmunityType, with no value or custom entity of its
 * own.
 */
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "ImmunityEffect", menuName = "Records/Effects/Immunity", order = 333)]
	public class ImmunityEffectRecord : EffectRecord
	{
		public override string Type => "ImmunityEffectRecord";
		[field: SerializeField] public PawnDebuffType ImmunityType { get; private set; }
	}
}
