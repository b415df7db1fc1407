/*
 * Inspector-authored data for one catchable fish in the fishing minigame, covering key timing,
 * reward, display, weight range and score values, plus a gib asset reference. CreateEntity is the
 * factory for its runtime entity. It is virtual so that SharkRecord can return a shark variant.
 */
using Data.Repositories.FishRepository.Entities;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Data.Repositories.FishRepository
{
    [CreateAssetMenu(fileName = "Cod", menuName = "Data/FishingMinigame/Fish", order = 0)]
    public class FishingRecord : ScriptableObject
    {
        [SerializeField] private RangeF keyDelay;
        [SerializeField] private float keyDelayStep = 5f;
        [SerializeField] private DelayType delayType;
        [SerializeField] private float keySpeed;
        [SerializeField] private ResourceType resourceType = ResourceType.FishOil;
        /// <summary>
        /// Reward per 100 weight; FishingEntity.Claim scales it by the caught weight.
        /// </summary>
        [SerializeField] private int amount;
        /// <summary>
        /// Defaults to a range of exactly one key.
        /// </summary>
        [SerializeField] private RangeI keyAmount = new RangeI(1,1);
        [SerializeField] private string title;
        [SerializeField] private Sprite sprite;
        [SerializeField] private RangeI weight;
        [SerializeField] private int randomizerWeight;
        [SerializeField] private int perfectValue;
        [SerializeField] private int goodValue;
        [SerializeField] private int failValue;
        [SerializeField] private int winAmount = 100;
        [SerializeField] private float gibScaleFactor = 1f;
        [SerializeField] private AssetReference fishGibReference;

        public RangeF KeyDelay => keyDelay;
        public float KeyDelayStep => keyDelayStep;
        public DelayType DelayType => delayType;
        public float KeySpeed => keySpeed;
        public ResourceType ResourceType => resourceType;
        public int Amount => amount;
        public RangeI KeyAmount => keyAmount;
        public string Title => title;
        public Sprite Sprite => sprite;
        public RangeI Weight => weight;
        public int RandomizerWeight => randomizerWeight; 
        /// <summary>
        /// The Id is the asset name. It has to match the id used in the repository's load address
        /// for later cached lookups to hit.
        /// </summary>
        public string Id => name;
        public int PerfectValue => perfectValue;
        public int GoodValue => goodValue;
        public int FailValue => failValue;
        public int WinAmount => winAmount;
        public float GibScaleFactor => gibScaleFactor;
        public AssetReference FishGibReference => fishGibReference;

        /// <summary>
        /// Returns a new entity on every call, so the record is shared while entities are not.
        /// </summary>
        public virtual IFishingEntity CreateEntity()
        {
            return new FishingEntity(this);
        }
    }
}
