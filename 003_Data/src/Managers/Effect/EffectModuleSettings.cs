/*
 * Both fields are nullable, so each can stay unset independently.
 */
using UnityEngine;

namespace Managers.Effect
{
	public struct EffectModuleSettings
	{
		public float? SimulationSpeed;
		public int? BurstCount;
	}
}
