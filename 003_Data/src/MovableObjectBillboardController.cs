/*
 * Per-player billboard controller for a movable object: each new entity is a pooled
 * MovableObjectUI initialized with the object's level, parented at this controller's origin, set
 * up for the object and player, and stored under the input user's index.
 */
using System;
using System.Linq;
using InputManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class MovableObjectBillboardController : BillboardController
{
    private MovableObject _movableObject;
    
    public void Initialize(MovableObject movableObject, Action onEntityInitialized = null, AssetReference assetReferenceOverride = null)
    {
        Initialize(onEntityInitialized, assetReferenceOverride);
        // SetupNewEntity dereferences this field, so this Initialize overload must be used before
        // entities are created.
        _movableObject = movableObject;
    }

    protected override void SetupNewEntity(Player player, InputUser user)
    {
        MovableObjectUI movableObjectUI = PoolManager.Spawn(BillboardUI, 4) as MovableObjectUI;

        if (movableObjectUI == null)
        {
            return;
        }
        
        movableObjectUI.Initialize(_movableObject.Level, this, OnEntityInitialized);
        
        Transform movableObjectUITransform = movableObjectUI.transform;
        movableObjectUITransform.SetParent(transform);
        movableObjectUITransform.localPosition = Vector3.zero;
        movableObjectUI.gameObject.SetActive(true);
        
        movableObjectUI.Setup(_movableObject, player);
        
        BillboardUIEntities.Add(user.Index, movableObjectUI);
    }
}
