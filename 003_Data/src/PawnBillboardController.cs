using System.Linq;
using InputManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Spawns one PawnUI per player. No initialised callback is passed, so the billboard stays active.
/// </summary>
public class PawnBillboardController : BillboardController
{
    private Pawn _pawn;
    
    public void Initialize(Pawn pawn, AssetReference assetReferenceOverride = null)
    {
        // Must pass null here, since onEntityInitialized will only be called once, and we want to keep the Billboard active after that.
        base.Initialize(null, assetReferenceOverride);
        _pawn = pawn;
    }
    
    protected override void SetupNewEntity(Player player, InputUser user)
    {
        PawnUI pawnUI = PoolManager.Spawn(BillboardUI, 10) as PawnUI;

        if (pawnUI == null)
        {
            return;
        }
        
        // null is passed here for the same reason as in Initialize.
        pawnUI.Initialize(_pawn.Level, this, null);
        
        Transform pawnUITransform = pawnUI.transform;
        pawnUITransform.SetParent(transform);
        pawnUITransform.localPosition = Vector3.zero;
        pawnUI.gameObject.SetActive(true);
        
        pawnUI.Setup(_pawn, player);
        
        // Dictionary.Add throws on a duplicate user index.
        BillboardUIEntities.Add(user.Index, pawnUI);
    }
}
