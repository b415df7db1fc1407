/*
 * Rarity asset that takes its Id from the asset name and holds a Color.
 */
using UnityEngine;

namespace Data.Repositories.BoosterRepository.Boosters
{
	[CreateAssetMenu(fileName = "BoosterRarity", menuName = "Records/Boosters/Rarity", order = 888)]
	public class BoosterRarityRecord : ScriptableObject
	{
		public string Id => name;
		[field: SerializeField] public Color Color { get; protected set; }
	}
}
