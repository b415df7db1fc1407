/*
 * Effect record holding one serialized flat value.
 */
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "SleepyHeadEffect", menuName = "Records/Effects/Sleepy Head", order = 222)]
	public class SleepyHeadEffectRecord : EffectRecord
	{
		[SerializeField] private float flatValue;
		
		public override string Type => "SleepyHeadEffectRecord";

		/// <summary>
		/// Value returns flatValue unchanged, and ValueType is not overridden here.
		/// </summary>
		public override float Value => flatValue;
	}
}
