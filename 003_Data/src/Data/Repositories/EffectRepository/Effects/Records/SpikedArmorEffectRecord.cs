/*
 * Effect record whose value type is always Percentage.
 */
using Core;
using UnityEngine;
using ValueType = Core.ValueType;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "SpikedArmorEffect", menuName = "Records/Effects/Spiked Armor", order = 222)]
	public class SpikedArmorEffectRecord : EffectRecord
	{
		[SerializeField] private float percentageValue;
		
		public override string Type => "SpikedArmorEffectRecord";

		public override ValueType ValueType => ValueType.Percentage;

		/// <summary>
		/// The stored whole percentage is converted to a fraction, so 30 reads as 0.3.
		/// </summary>
		public override float Value => percentageValue / 100;
	}
}
