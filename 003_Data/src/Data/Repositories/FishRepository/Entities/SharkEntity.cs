/*
 * Shark catch: pays the normal fish reward, then records the catch in the save cache, disables the
 * shark on the current level and raises OnSharkCought.
 */
namespace Data.Repositories.FishRepository.Entities
{
    public class SharkEntity : FishingEntity
    {
        public SharkEntity(FishingRecord record) : base(record)
        {
            _record = record;
        }

        public override void Claim(int weight)
        {
            base.Claim(weight);
            
            SaveDataCache.I.UpdateSharkCought();
            SaveManager.I.CurrentLevel.DisableShark();
            
            EventManager.Events.OnSharkCought.Invoke();
        }
    }
}
