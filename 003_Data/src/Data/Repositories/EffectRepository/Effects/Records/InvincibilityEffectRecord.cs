/*
 * Sealed record whose option flags choose what InvincibilityEffectEntity disables besides setting
 * Invincible. CreateEntity returns that entity type.
 */
using Data.Repositories.EffectRepository.Effects.Entities;
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
	[CreateAssetMenu(fileName = "InvincibilityEffect", menuName = "Records/Effects/Invincibility", order = 222)]
	public sealed class InvincibilityEffectRecord : EffectRecord
	{
		public override string Type => "InvincibilityEffectRecord";
		[SerializeField] private InvincibilityEffectOptions options;

		public InvincibilityEffectOptions Options => options;

		public override EffectEntity CreateEntity() => new InvincibilityEffectEntity(this);
	}
}
