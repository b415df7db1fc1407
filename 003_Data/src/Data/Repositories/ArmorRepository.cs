/*
 * Loads ArmorData assets through AssetManager, either by an address built from the armor type and
 * level or by a bare asset key under the Armors folder. Each loaded asset gets Setup(0) before the
 * caller's optional callback receives it.
 */
using System;

using UnityEngine;

namespace Data.Repositories
{
    public class ArmorRepository : Repository<ArmorStatsData>
    {
        public void LoadArmorData(ArmorType type, int level, Action<ArmorData> callback = null, bool isEvent = false)
        {
            // Unity's implicit bool check skips Setup when the load returns null or a destroyed
            // object, but the callback is still invoked with that result.
            Action<ArmorData> localCallback = (armorData) =>
            {
                // For getting initial stats updated on ArmorData
                if (armorData) armorData.Setup(0);

                callback?.Invoke(armorData);
            };

            // For level 3 the address is "Armors/ArmorData" followed by the type name, then
            // "3.asset".
            var addressKey = $"Armors/ArmorData{type}{level}.asset";
            AssetManager.LoadAsset(addressKey, localCallback);
        }

        public void LoadArmorData(string key, Action<ArmorData> callback = null)
        {
            Action<ArmorData> localCallback = (armorData) =>
            {
                if (armorData) armorData.Setup(0);
                callback?.Invoke(armorData);
            };

            // The key is an asset name only, without folder or extension.
            AssetManager.LoadAsset("Armors/" + key + ".asset", localCallback);
        }
    }
}
