/*
 * Loads ChallengeRecord assets by id through AssetManager and turns each one into a
 * ChallengeEntity, merging in a remote override when one exists for the record's Id. Entities are
 * cached by asset name. Remote overrides are parsed once in the constructor, so they must be
 * available before the first Get call.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using UnityEngine;

namespace Data.Repositories
{
    public sealed class ChallengeRepository : IRepository<ChallengeEntity>
    {
        private Dictionary<string, ChallengeEntity>     _cache   = new Dictionary<string, ChallengeEntity>();
        private Dictionary<string, ChallengeRemoteRecord> _remotes = new Dictionary<string, ChallengeRemoteRecord>();

        public ChallengeRepository() => InitializeRemotes();

        /// <summary>
        /// On a cache hit, onLoad runs synchronously. Otherwise it runs later from the asset load
        /// callback.
        /// </summary>
        public void Get(string id, Action<ChallengeEntity> onLoad)
        {
            if (_cache.TryGetValue(id, out ChallengeEntity value))
            {
                onLoad(value);
                return;
            }

            string addressKey = $"ChallengeRecords/{id}.asset";

            // If the asset fails to load, the error is logged and onLoad still receives
            // default(ChallengeEntity), whose Id, Title and arrays are null.
            void OnLoad(ChallengeRecord record)
            {
                if (record != null)
                {
                    OnRecordLoaded(record, onLoad);
                    return;
                }

                Debug.LogError("Failed to load Challenge's Record!");
                onLoad(default);
            }

            AssetManager.LoadAsset<ChallengeRecord>(addressKey, OnLoad);
        }

        private void OnRecordLoaded(ChallengeRecord localRecord, Action<ChallengeEntity> onLoad)
        {
            // The cache is checked again because two Get calls for the same id can both miss
            // before either load finishes. Without this check the second Add would throw on the
            // duplicate key.
            if (_cache.TryGetValue(localRecord.name, out ChallengeEntity value))
            {
                onLoad(value);
                return;
            }

            var entity = CreateEntity(localRecord);
            _cache.Add(localRecord.name, entity);
            onLoad(entity);
        }


        // Remotes:

        private void InitializeRemotes()
        {
            string result = GetRemotes();

            if (string.IsNullOrEmpty(result))
                return;

            // Expects a JSON array of remote records.
            var remotes = JsonConvert.DeserializeObject<List<ChallengeRemoteRecord>>(result);

            foreach (var record in remotes)
            {
                // When an Id appears twice, the first record is kept and each later one is only
                // logged.
                if (_remotes.ContainsKey(record.Id))
                {
                    Debug.LogError($"Duplicate remote found: {record.Id}");
                    continue;
                }

                _remotes.Add(record.Id, record);
            }
        }

        private string GetRemotes() => string.Empty;

        // Entity:
        private ChallengeEntity CreateEntity(ChallengeRecord localRecord)
        {
            // Matching uses the local asset name, so a remote record's k value must equal that
            // name.
            if (_remotes.TryGetValue(localRecord.Id, out var remoteRecord))
 	        {
 	            return new ChallengeEntity(localRecord, remoteRecord);
 	        }

            return new ChallengeEntity(localRecord);
        }
    }
}
