/*
 * Wraps an EffectUIRecord and exposes its id, text keys and value. The sprite is loaded
 * asynchronously through AssetManager.
 */
using System;

using Core;

using Data.Repositories.EffectRepository.Effects.Records;

using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Data.Repositories.EffectUIRepository
{
    public class EffectUIEntity : IEffectUIEntity
    {
        private EffectUIRecord _record;
        public EffectUIEntity(EffectUIRecord record)
        {
            _record = record;
        }

        public string Id => _record.Id;
        public string TitleKey => _record.TitleKey;
        public string DescriptionKey => _record.DescriptionKey;
        /// <summary>
        /// GetValue is called on each read, so for attribute records the value can change between
        /// reads.
        /// </summary>
        public int Value => _record.GetValue();

        public void GetSprite(Action<Sprite> callBack)
        {
            AssetManager.LoadAsset(_record.Sprite, callBack);
        }
    }
}
