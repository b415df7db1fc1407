/*
 * Maps an int key to a list of booster records. Odin serialization is used because Unity's
 * built-in serializer does not store dictionaries.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Data.Repositories.BoosterRepository.Boosters
{
	[CreateAssetMenu(fileName = "PlayerLevelBoosters", menuName = "Records/Boosters/Player Level Boosters", order = 999)]
	public class PlayerLevelBoostersRecord : SerializedScriptableObject
	{
		[OdinSerialize] public Dictionary<int, List<BoosterRecord>> Boosters { get; private set; } = new();
	}
}
