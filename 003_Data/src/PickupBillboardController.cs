/*
 * Per-player billboard controller for a pickup: spawns a pooled PickupUI, initializes it with the
 * pickup's level, parents it at this controller's origin, sets it up and registers it under the
 * input user's index.
 */
using System.Linq;
using InputManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class PickupBillboardController : BillboardController
{
    private Pickup _pickup;
    
    public void Initialize(Pickup pickup, System.Action onEntityInitialized = null, AssetReference assetReferenceOverride = null)
    {
        Initialize(onEntityInitialized, assetReferenceOverride);
        _pickup = pickup;
    }

    protected override void SetupNewEntity(Player player, InputUser user)
    {
        // Unlike the other controllers, Spawn is called with only the prefab.
        PickupUI pickupUI = PoolManager.Spawn(BillboardUI) as PickupUI;

        if (pickupUI == null)
        {
            return;
        }
        
        pickupUI.Initialize(_pickup.Level, this, OnEntityInitialized);
        
        Transform pickupUITransform = pickupUI.transform;
        pickupUITransform.SetParent(transform);
        pickupUITransform.localPosition = Vector3.zero;
        pickupUI.gameObject.SetActive(true);
        
        pickupUI.Setup(_pickup, player);
        
        BillboardUIEntities.Add(user.Index, pickupUI);
    }
}
