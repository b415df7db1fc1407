/*
 * Caches EffectRecord assets by their Id and, on each Get, creates a new EffectEntity from the
 * record, so callers never share an entity instance. Save and Delete forward an entity to the
 * player save for the given player index.
 */
using System;
using System.Collections.Generic;

using Data.Repositories.EffectRepository.Effects.Entities;
using Data.Repositories.EffectRepository.Effects.Records;

using UnityEngine;

namespace Data.Repositories.EffectRepository
{
    public class EffectRepository : IRepository<EffectEntity>
    {
        /// <summary>
        /// Records are cached rather than entities, so every request gets a freshly created entity.
        /// </summary>
        private readonly Dictionary<string, EffectRecord> _cache = new();

        public void Get(string id, Action<EffectEntity> onLoad)
        {
            if (_cache.TryGetValue(id, out EffectRecord value))
            {
                EffectEntity entity = value.CreateEntity();
                onLoad(entity);
                return;
            }

            string addressKey = $"EffectRecords/{id}.asset";

            // OnLoad is a local function, so it can be used here even though it is declared below.
            AssetManager.LoadAsset<EffectRecord>(addressKey, OnLoad);

            // On a failed load only an error is logged and onLoad is never invoked, so the caller
            // receives no result.
            void OnLoad(EffectRecord record)
            {
                if (record != null)
                {
                    OnRecordLoaded(record, onLoad);
                    return;
                }

                Debug.LogError("Failed to load Effect record of address " + addressKey + ".");
            }
        }

        private void OnRecordLoaded(EffectRecord record, Action<EffectEntity> onLoad)
        {
            EffectEntity entity = record.CreateEntity();

            // The ContainsKey guard keeps overlapping loads of the same record from throwing on a
            // duplicate Add.
            if (!_cache.ContainsKey(record.Id))
            {
                _cache.Add(record.Id, record);
            }

            onLoad(entity);
        }

        public void Save(int playerIndex, EffectEntity effect)
        {
            SaveManager.I.Player.AddEffect(playerIndex, effect);
        }

        public void Delete(int playerIndex, EffectEntity effect)
        {
            SaveManager.I.Player.RemoveEffect(playerIndex, effect);
        }
    }
}
