/*
 * Serves fishing entities by id, caching each loaded record so that later requests skip loading
 * and only build a new entity.
 */
using System;
using System.Collections.Generic;
using Data.Repositories.FishRepository.Entities;
using UnityEngine;

namespace Data.Repositories.FishRepository
{
    public class FishingRepository : IRepository<IFishingEntity>
    {
        private readonly Dictionary<string, FishingRecord> _cache = new Dictionary<string, FishingRecord>();

        public void Get(string id, Action<IFishingEntity> onLoad)
        {
            // On a cache hit, onLoad runs before Get returns and receives a fresh entity.
            if (_cache.TryGetValue(id, out var cachedRecord))
            {
                var entity = cachedRecord.CreateEntity();
                onLoad (entity);
                return;
            }

            // On a cache miss, the record is loaded from this address. If the load yields nothing,
            // an error is logged and onLoad is never called.
            var address = ("FishRecords/" + id) + ".asset";
            
            AssetManager.LoadAsset<FishingRecord>(address,(record) =>
            {
                if (record)
                {
                    OnRecordLoaded(record, onLoad);
                    return;
                }

                Debug.LogError($"Failed to load Ability record of address {address}.");
            });
        }

        private void OnRecordLoaded(FishingRecord record , Action<IFishingEntity> onLoad)
        {
            var entity = record.CreateEntity();
            
            // Guarded because Dictionary.Add throws on a key that is already present.
            if (!_cache.ContainsKey(record.Id))
            {
                _cache.Add(record.Id, record);
            }
            
            onLoad(entity);
        }
    }
}
