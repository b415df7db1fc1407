/*
 * Effect record that names a resource type and holds a value with its value type. Both value and
 * type are returned exactly as serialized, without scaling.
 */
using Core;
using UnityEngine;
using ValueType = Core.ValueType;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "GatherIncreaseEffect", menuName = "Records/Effects/Gather Increase", order = 111)]
	public class GatherIncreaseEffectRecord : EffectRecord
	{
		[SerializeField] private ResourceType resourceType;
		[SerializeField] private ValueType valueType;
		[SerializeField] private float value;

		public override string Type => "GatherIncreaseEffectRecord";

		public ResourceType ResourceType => resourceType;

		public override ValueType ValueType => valueType;

		public override float Value => value;
	}
}
