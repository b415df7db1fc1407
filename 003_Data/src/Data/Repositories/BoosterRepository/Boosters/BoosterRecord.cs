/*
 * Abstract base for booster assets. Identity comes from the asset name, and shared serialized
 * fields hold rarity, text, sprite, a duplicate cap, drop chance and first-apply VFX. Each
 * subclass supplies the entity it creates and the numbers exposed through Values.
 */
using System.Collections.Generic;
using Data.Repositories.BoosterRepository.Entities;
using Managers.Effect;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Data.Repositories.BoosterRepository.Boosters
{
	public abstract class BoosterRecord : ScriptableObject
	{
		public string Id => name;
		/// <summary>
		/// Values calls GetValues on every read, so each access builds a new list.
		/// </summary>
		public List<int> Values => GetValues();
		[field: Space]
		[field: SerializeField] public BoosterRarityRecord Rarity { get; protected set; }
		[field: SerializeField] public string Title { get; protected set; }
		[SerializeField] public string Description;
		[field: SerializeField] public AssetReference Sprite { get; protected set; }
		[field: SerializeField] public int MaxDuplicates { get; protected set; } = 1;
		/// <summary>
		/// The Range attribute limits the inspector to values from 0 to 100.
		/// </summary>
		[field: SerializeField, Range(0f, 100f)] public float DropChance { get; protected set; } = 100f;
		[field: SerializeField] public Effect[] FirstApplyVFX { get; protected set; } = System.Array.Empty<Effect>();
		
		public abstract BoosterEntity CreateEntity();
		protected abstract List<int> GetValues();
	}
}
