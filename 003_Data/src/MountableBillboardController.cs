/*
 * For each player that needs a billboard, spawns a pooled MountableUI from the BillboardUI prefab,
 * initializes it with the mountable's level, places it at this controller's origin, sets it up for
 * the mountable and player, and records it under the input user's index.
 */
using System;
using System.Linq;
using InputManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class MountableBillboardController : BillboardController
{
    private Mountable _mountable;
    
    public void Initialize(Mountable mountable, Action onEntityInitialized = null, AssetReference assetReferenceOverride = null)
    {
        Initialize(onEntityInitialized, assetReferenceOverride);
        _mountable = mountable;
    }

    protected override void SetupNewEntity(Player player, InputUser user)
    {
        // A pooled object that is not a MountableUI gives null and no entity is made.
        MountableUI mountableUI = PoolManager.Spawn(BillboardUI, 4) as MountableUI;

        if (mountableUI == null)
        {
            return;
        }
        
        mountableUI.Initialize(_mountable.Level, this, OnEntityInitialized);
        
        Transform mountableUITransform = mountableUI.transform;
        mountableUITransform.SetParent(transform);
        mountableUITransform.localPosition = Vector3.zero;
        mountableUI.gameObject.SetActive(true);
        
        mountableUI.Setup(_mountable, player);
        
        BillboardUIEntities.Add(user.Index, mountableUI);
    }
}
