/*
 * Effect record holding a value and its value type.
 */
using Core;
using UnityEngine;
using ValueType = Core.ValueType;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "RainbowFarmerEffect", menuName = "Records/Effects/Rainbow Farmer", order = 111)]
	public class RainbowFarmerEffectRecord : EffectRecord
	{
		[SerializeField] private ValueType valueType;
		[SerializeField] private float value;

		public override string Type => "RainbowFarmerEffectRecord";

		public override ValueType ValueType => valueType;

		/// <summary>
		/// Flat values are returned as stored, and other types are divided by 100, so 15 becomes
		/// 0.15.
		/// </summary>
		public override float Value => valueType == ValueType.Flat ? value : value / 100;
	}
}
