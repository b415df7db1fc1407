/*
 * Serves booster entities by id. A record already in the cache produces a new entity at once.
 * Otherwise the record is loaded asynchronously from an address built from the id, cached under
 * its own Id, and turned into an entity for the callback. Every successful call returns a new
 * entity, while records are shared through the cache.
 */
using System;
using System.Collections.Generic;
using Data.Repositories.BoosterRepository.Boosters;
using Data.Repositories.BoosterRepository.Entities;
using UnityEngine;

namespace Data.Repositories.BoosterRepository
{
	public class BoosterRepository : IRepository<BoosterEntity>
	{
		private readonly Dictionary<string, BoosterRecord> _cache = new();

		public void Get(string id, Action<BoosterEntity> onLoad)
		{
			if (_cache.TryGetValue(id, out BoosterRecord cachedRecord))
			{
				BoosterEntity entity = cachedRecord.CreateEntity();
				
				onLoad.Invoke(entity);
				
				return;
			}
			
			string address = $"BoosterRecords/{id}.asset";
			
			AssetManager.LoadAsset<BoosterRecord>(address, OnLoaded);
			return;

			void OnLoaded(BoosterRecord record)
			{
				if (record != null)
				{
					OnRecordLoaded(record, onLoad);
					return;
				}
				
				// A failed load only logs the error, and onLoad is not invoked on this path.
				Debug.LogError($"Failed to load Booster record of address {address}.");
			}
		}

		private void OnRecordLoaded(BoosterRecord record, Action<BoosterEntity> onLoad)
		{
			BoosterEntity entity = record.CreateEntity();
			
			// The key is the record's own Id (its asset name), so later Get calls hit the cache
			// only when that name equals the requested id.
			if (!_cache.ContainsKey(record.Id))
				_cache.Add(record.Id, record);
			
			onLoad.Invoke(entity);
		}
	}
}
