/*
 * Holds the UI data for one effect: an addressable sprite, localization keys and the linked
 * EffectRecord. Its Id is the linked effect's Id, so UI entries are looked up by effect id.
 */
using Data.Repositories.EffectRepository.Effects.Records;

using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Data.Repositories.EffectUIRepository
{
    [CreateAssetMenu(fileName = "EffectUIRecord", menuName = "Records/EffectUIRecord")]
    public class EffectUIRecord : ScriptableObject
    {
        [SerializeField] private AssetReferenceT<Sprite> sprite;
        [SerializeField] protected EffectRecord effectRecord;
        [SerializeField] private string titleKey;
        [SerializeField] private string descriptionKey;

        public string Id => effectRecord.Id;
        public string TitleKey => titleKey;
        public string DescriptionKey => descriptionKey;
        public AssetReferenceT<Sprite> Sprite => sprite;

        public EffectUIEntity CreateEntity()
        {
            return new EffectUIEntity(this);
        }

        /// <summary>
        /// A flat value is truncated to an int. A percentage is scaled by 100, so 0.25 shows as 25.
        /// Any other ValueType gives 0.
        /// </summary>
        public virtual int GetValue()
        {
            switch(effectRecord.ValueType)
            {
                case Core.ValueType.Flat:
                    return (int)effectRecord.Value;
                case Core.ValueType.Percentage:
                    return (int)(effectRecord.Value * 100);
            }

            return 0;
        }
    }
}
