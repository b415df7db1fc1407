/*
 * Abstract record for debuff effects. Subclasses name the debuff type, while the tick interval,
 * value type, value and option flags come from serialized fields.
 */
using Core;
using Data.Repositories.EffectRepository.Effects.Entities;
using Managers.Effect;
using UnityEngine;
using ValueType = Core.ValueType;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	public abstract class DebuffEffectRecord : EffectRecord
	{
		/// <summary>
		/// A value of zero makes DebuffEffectEntity skip periodic damage entirely.
		/// </summary>
		[SerializeField] private float damageInterval;
		[SerializeField] private ValueType valueType;
		[SerializeField] private float value;
		[SerializeField] private DebuffEffectOptions options;
		
		public abstract PawnDebuffType DebuffType { get; }
		
		public override string Type => "DebuffEffectRecord";
		
		public float DamageInterval => damageInterval;

		public override ValueType ValueType => valueType;

		/// <summary>
		/// The value is returned as stored; DebuffEffectEntity applies resistance and Percentage
		/// scaling.
		/// </summary>
		public override float Value => value;

		public DebuffEffectOptions Options => options;
	}
}
