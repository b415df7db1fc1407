/*
 * Produces ability entities by id, loading the record asset on first request and caching the
 * record afterwards. Each call creates a fresh entity from the record. A cache hit calls back
 * synchronously, while a miss calls back once the asset manager finishes loading. A failed load
 * logs an error and does not invoke the callback.
 */
using System;
using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.AbilityRepository.Entities;
using UnityEngine;

namespace Data.Repositories.AbilityRepository
{
    public class AbilityRepository : IRepository<IAbilityEntity>
    {
        private readonly Dictionary<string, AbilityRecord> _cache = new();

        public void Get(string id, Action<IAbilityEntity> onLoad)
        {
            if (_cache.TryGetValue(id, out var cachedRecord))
            {
                var cachedEntity = cachedRecord.CreateEntity();
                onLoad(cachedEntity);
                return;
            }

            // Example: id "Dash" maps to the address "AbilityRecords/Dash.asset".
            var address = "AbilityRecords/" + id + ".asset";

            AssetManager.LoadAsset<AbilityRecord>(address, OnLoad);

            return;

            void OnLoad(AbilityRecord record)
            {
                if (record)
                {
                    OnRecordLoaded(record, onLoad);
                    return;
                }

                Debug.LogError($"Failed to load Ability record of address {address}.");
            }
        }

        private void OnRecordLoaded(AbilityRecord record, Action<IAbilityEntity> onLoad)
        {
            var entity = record.CreateEntity();

            // Guards against two overlapping loads of the same id both adding to the cache; the
            // key is the record's own id, not the requested one.
            if (!_cache.ContainsKey(record.Id))
            {
                _cache.Add(record.Id, record);
            }

            onLoad(entity);
        }
    }
}
