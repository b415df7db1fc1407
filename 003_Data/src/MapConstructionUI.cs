/*
 * Builds a billboard label listing what the current stage of an unlocked, unfinished construction
 * still needs: each outstanding resource's remaining amount followed by an inline sprite tag. The
 * first pass collects outstanding resources and their formatted amounts. The second pass resolves
 * each sprite asset name, either from an enabled override or through an asynchronous resource-data
 * load, and the local function then loads every sprite asset. The label is written only when the
 * last of those loads calls back, so all callbacks share the captured lists, text and counters.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class MapConstructionUI : BillboardUI
{
    [SerializeField]
    private TextMeshProUGUI requirementsText;

    public void UpdateRequirements(Construction construction)
    {
        // Locked or completed constructions, and a stage index past the defined requirements,
        // leave the label as it was.
        if (!construction.Unlocked || construction.Completed ||
            construction.CurrentStage >= construction.StageRequirements.Length)
        {
            return;
        }
        
        ResourceInfo[] resources = construction.StageRequirements[construction.CurrentStage].resources;

        List<ResourceInfo> infos = new List<ResourceInfo>();
        List<string> amounts = new List<string>();
        
        for (int i = 0; i < resources.Length; i++)
        {
            ResourceInfo info = resources[i];

            if (info.Type == ResourceType.None)
            {
                continue;
            }
            
            Construction.RequiredResource resource = construction.CurrentResources[info.Type];
            // Remaining need is total minus confirmed; for example total 10 with 7 confirmed shows
            // 3, and once confirmed reaches the total the resource is left out.
            int requiredAmount = resource.totalAmount - resource.confirmedAmount;
            
            if (requiredAmount < 1)
            {
                continue;
            }
            
            infos.Add(info);
            
            amounts.Add(MathExt.FormatNumber(requiredAmount, RoundingType.Up));
        }

        string text = "";

        int amount = 0;
        int spriteAssetAmount = 0;

        int count = infos.Count;
        
        string[] sprites = new string[count];

        for (int i = 0; i < count; i++)
        {
            // Copied per iteration so each load callback fills its own slot, keeping sprites
            // aligned with infos and amounts whatever order the loads finish in.
            int index = i;

            ResourceInfo resourceInfo = infos[i];
            
            if (resourceInfo.overrideSprite != null && resourceInfo.overrideSprite.Enabled)
            {
                spriteAssetAmount++;
                
                sprites[index] = resourceInfo.overrideSprite.Value;

                // Either branch may finish last, so both test the shared counter; with no
                // outstanding resources neither runs and the label is not updated.
                if (spriteAssetAmount == count)
                {
                    OnSpriteAssetsLoaded(amounts.ToArray(), sprites);
                }
                
                continue;
            }
            
            AssetData.LoadResourceData(resourceInfo.Type, resourceData =>
            {
                spriteAssetAmount++;
                
                sprites[index] = resourceData.SpriteAsset;

                if (spriteAssetAmount == count)
                {
                    OnSpriteAssetsLoaded(amounts.ToArray(), sprites);
                }
            });
        }

        void OnSpriteAssetsLoaded(string[] amountKeys, string[] spriteKeys)
        {
            for (int i = 0; i < count; i++)
            {
                ResourceInfo resourceInfo = infos[i];
                
                if (resourceInfo.overrideSprite != null && resourceInfo.overrideSprite.Enabled)
                {
                    text += $"<sprite=\"{spriteKeys[i]}\" index=0>\n";
                }
                else
                {
                    text += $"{amountKeys[i]}<sprite=\"{spriteKeys[i]}\" index=0>\n";
                }

                AssetManager.LoadSpriteAsset(
                    $"SpriteAssets/LevelResources/{spriteKeys[i]}.asset",
                    () =>
                    {
                        amount++;

                        if (amount == count)
                        {
                            requirementsText.text = text;
                        }
                    });
            }
        }
    }
}
