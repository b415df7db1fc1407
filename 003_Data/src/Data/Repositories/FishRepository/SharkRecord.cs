/*
 * Fishing record whose entity is a SharkEntity, so claiming it also runs the shark-specific steps.
 */
using Data.Repositories.FishRepository.Entities;
using UnityEngine;

namespace Data.Repositories.FishRepository
{
    [CreateAssetMenu(fileName = "Shark", menuName = "Data/FishingMinigame/Shark", order = 0)]
    public class SharkRecord : FishingRecord
    {
        public override IFishingEntity CreateEntity()
        {
            return new SharkEntity(this);
        }
    }
}
