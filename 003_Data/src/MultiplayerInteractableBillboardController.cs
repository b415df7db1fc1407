/*
 * Per-player billboard controller for a multiplayer interactable. It builds pooled
 * MultiplayerInteractableUI entities the same way as the other billboard controllers. It can also
 * release a single UI by unregistering it and returning it to the pool after it hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InputManagement;
using UI.World;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class MultiplayerInteractableBillboardController : BillboardController
{
    private MultiplayerInteractable _interactable;
    
    public  void Initialize(MultiplayerInteractable interactable, Action onEntityInitialized = null, AssetReference assetReferenceOverride = null)
    {
        Initialize(onEntityInitialized, assetReferenceOverride);
        _interactable = interactable;
    }
    
    protected override void SetupNewEntity(Player player, InputUser user)
    {
        MultiplayerInteractableUI multiplayerInteractableUI = PoolManager.Spawn(BillboardUI, 4) as MultiplayerInteractableUI;

        if (multiplayerInteractableUI == null)
        {
            return;
        }
        
        // The level is taken from LevelManager's current level, not from the interactable.
        multiplayerInteractableUI.Initialize(LevelManager.I.CurrentLevel, this, OnEntityInitialized);
        
        Transform multiplayerInteractableUITransform = multiplayerInteractableUI.transform;
        multiplayerInteractableUITransform.SetParent(transform);
        multiplayerInteractableUITransform.localPosition = Vector3.zero;
        multiplayerInteractableUI.gameObject.SetActive(true);
        
        multiplayerInteractableUI.Setup(_interactable, player);
        
        BillboardUIEntities.Add(user.Index, multiplayerInteractableUI);
    }

    public void ReleaseBillboardEntity(BillboardUI billboardUI, bool animate = true)
    {
        // ToList snapshots the matches so removing keys does not disturb the enumeration; every
        // key mapped to this UI is removed.
        foreach (KeyValuePair<int, BillboardUI> entity in BillboardUIEntities.Where(entity => entity.Value == billboardUI).ToList())
        {
            BillboardUIEntities.Remove(entity.Key);
        }
        
        // Returning to the pool waits for the hide callback, so the UI is not reused while still
        // animating out.
        billboardUI.Hide(animate, () =>
        {
            PoolManager.Return(BillboardUI, billboardUI);
        });
    }
}
