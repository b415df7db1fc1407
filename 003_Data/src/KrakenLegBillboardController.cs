/*
 * A billboard controller for one kraken leg. It spawns KrakenLegUI panels tied to that leg and to
 * the kraken's level, and passes no entity-initialized callback.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using World.Kraken;

public class KrakenLegBillboardController : BillboardController
{
    private KrakenLeg _krakenLeg;

    public void Initialize(KrakenLeg krakenLeg, AssetReference assetReferenceOverride = null)
    {
        base.Initialize(null, assetReferenceOverride);
        _krakenLeg = krakenLeg;
    }

    protected override void SetupNewEntity(Player player, InputManagement.InputUser user)
    {
        // If the pooled instance is not a KrakenLegUI, nothing is registered for the user.
        if (PoolManager.Spawn(BillboardUI, 4) is not KrakenLegUI entity) return;
        entity.Initialize(_krakenLeg.Kraken.Level, this);
        Transform entityTransform = entity.transform;
        entityTransform.SetParent(transform);
        entityTransform.localPosition = Vector3.zero;
        entity.gameObject.SetActive(true);
        entity.Setup(_krakenLeg, player);
        BillboardUIEntities.Add(user.Index, entity);
    }
}
