/*
 * Effect record whose value is a range rather than a fixed number.
 */
using Core;
using UnityEngine;
using ValueType = Core.ValueType;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "ResourceDamageIncreaseEffect", menuName = "Records/Effects/Resource Damage Increase", order = 111)]
	public class ResourceDamageIncreaseEffectRecord : EffectRecord
	{
		[SerializeField] private ValueType valueType;
		[SerializeField] private RangeF value;

		public override string Type => "ResourceDamageIncreaseEffectRecord";

		public override ValueType ValueType => valueType;

		/// <summary>
		/// Each read draws a new random number from the range, so two reads can differ.
		/// </summary>
		public override float Value => value.GetRandom();
	}
}
