/*
 * Runtime wrapper around a fishing record. It exposes the record's values through read-only
 * properties, rolls a catch weight, and converts a caught weight into a resource reward. Claim is
 * virtual, so subclasses can add steps after the base payout.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Data.Repositories.FishRepository.Entities
{
    public class FishingEntity : IFishingEntity
    {
        protected FishingRecord _record;

        public string Id => _record.Id;
        public RangeF KeyDelay => _record.KeyDelay;
        public float KeyDelayStep => _record.KeyDelayStep;
        public DelayType DelayType => _record.DelayType;
        public float KeySpeed => _record.KeySpeed;
        public ResourceType ResourceType => _record.ResourceType;
        public int Amount => _record.Amount;
        public string Title => _record.Title;
        public Sprite Sprite => _record.Sprite;
        public RangeI Weight => _record.Weight;
        public RangeI KeyAmount => _record.KeyAmount;
        public int RandomizerWeight => _record.RandomizerWeight;
        public int GoodValue => _record.GoodValue;
        public int PerfectValue => _record.PerfectValue;
        public int FailValue => _record.FailValue;
        public int WinAmount => _record.WinAmount;
        public float GibScaleFactor => _record.GibScaleFactor;
        public AssetReference FishGibReference => _record.FishGibReference;

        public FishingEntity(FishingRecord record)
        {
            _record = record;
        }

        public virtual void Claim(int weight)
        {
            // Amount is treated as the reward per 100 weight. For example, weight 150 with Amount
            // 20 gives 30, and RoundToInt rounds exact halves to the even integer.
            var amount = Mathf.RoundToInt(weight * Amount * 0.01f);
            SaveManager.I.Resources.AddResource(ResourceType, amount,true,true,true);
        }

        public int GetWeight()
        {
            // Draws a weight from the record's range, in the same units that Claim expects.
            return Weight.GetRandom();
        }
    }
}
