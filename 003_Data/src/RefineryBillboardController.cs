/*
 * Per-player billboard controller for a refinery. New entities are pooled RefineryUI instances set
 * up like the other controllers. Entering the trigger also syncs that player's interacting-player
 * marker with whoever is currently using the refinery.
 */
using System.Linq;
using InputManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class RefineryBillboardController : BillboardController
{
    private Refinery _refinery;

    public void Initialize(Refinery refinery, System.Action onEntityInitialized = null, AssetReference assetReferenceOverride = null)
    {
        Initialize(onEntityInitialized, assetReferenceOverride);
        _refinery = refinery;
    }
    
    protected override void SetupNewEntity(Player player, InputUser user)
    {
        RefineryUI refineryUI = PoolManager.Spawn(BillboardUI, 8) as RefineryUI;

        if (refineryUI == null)
        {
            return;
        }
        
        refineryUI.Initialize(_refinery.Level, this, OnEntityInitialized);
        
        Transform refineryUITransform = refineryUI.transform;
        refineryUITransform.SetParent(transform);
        refineryUITransform.localPosition = Vector3.zero;
        refineryUI.gameObject.SetActive(true);
        
        refineryUI.Setup(_refinery, player);
        
        BillboardUIEntities.Add(user.Index, refineryUI);
    }

    protected override void OnTriggerEnter(Collider other)
    {
        // An inactive refinery ignores players entering its trigger.
        if (!_refinery.Active)
        {
            return;
        }
        
        if (!other.TryGetComponent(out Player player))
        {
            return;
        }
     
        // Switches the sphere trigger to its exit radius once a player has entered.
        sphereCollider.Value.radius = exitColliderRadius;

        // Marker state is applied without animation, so the UI starts in the right state: cleared
        // when nobody interacts, otherwise colored for the interacting player.
        GetEntity(player, (BillboardUI billboardUI) =>
        {
            if (billboardUI is not RefineryUI refineryUI)
            {
                return;
            }

            if (_refinery.InteractingPlayer == null)
            {
                refineryUI.RemoveInteractingPlayer(false);
            }
            else
            {
                refineryUI.SetInteractingPlayer(_refinery.InteractingPlayer, false);
            }
        });
    }
}
