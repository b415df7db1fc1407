/*
 * Billboard controller for a vehicle. For each new player and input user it spawns a pooled
 * VehicleUI under itself, sets it up with the vehicle and player, and stores it by the user's
 * index.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public class VehicleBillboardController : BillboardController
{
    private Vehicle _vehicle;
    
    public void Initialize(Vehicle vehicle, System.Action onEntityInitialized = null,
        AssetReference assetReferenceOverride = null)
    {
        Initialize(onEntityInitialized, assetReferenceOverride);
        
        _vehicle = vehicle;
    }

    protected override void SetupNewEntity(Player player, InputManagement.InputUser user)
    {
        // If the pooled object is not a VehicleUI, nothing is set up or stored for this user.
        if (PoolManager.Spawn(BillboardUI) is not VehicleUI billboardUI) return;

        billboardUI.Initialize(_vehicle.Level, this, OnEntityInitialized);

        var billboardUITransform = billboardUI.transform;
        billboardUITransform.SetParent(transform);
        billboardUITransform.localPosition = Vector3.zero;
        // The object is activated before Setup, so the UI update that Setup triggers runs on an
        // active object.
        billboardUI.gameObject.SetActive(true);
        
        billboardUI.Setup(_vehicle, player);
        BillboardUIEntities.Add(user.Index, billboardUI);
    }
}
