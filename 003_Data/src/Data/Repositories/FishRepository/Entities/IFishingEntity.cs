/*
 * Describes one fishable entity by Id: key timing (delay range, delay step, delay mode, key
 * speed), a resource type and amount, weight and key amount ranges, a randomizer weight, perfect,
 * good and fail values, a gib scale and asset reference. Claim takes a weight, and GetWeight
 * returns one.
 */
using Data.Repositories;
using UnityEngine;
using UnityEngine.AddressableAssets;
namespace Data.Repositories.FishRepository.Entities
{
	public interface IFishingEntity : IEntity
	{
		RangeF KeyDelay { get; }
		float KeyDelayStep { get; }
		DelayType DelayType { get; }
		float KeySpeed { get; }
        ResourceType ResourceType { get; }
		int Amount { get; }
		string Title { get; }
		Sprite Sprite { get; }
		RangeI Weight { get; }
		RangeI KeyAmount { get; }
		int RandomizerWeight { get; }
		int PerfectValue { get; }
		int GoodValue { get; }
		int FailValue { get; }
		int WinAmount { get; }
		float GibScaleFactor { get; }
		AssetReference FishGibReference { get; }
		void Claim(int weight);
		int GetWeight();
	}
}
