/*
 * A billboard controller for a construction site. It stores the construction after base
 * initialization and spawns ConstructionUI panels set up with that construction and its level,
 * rather than with the current level.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public class ConstructionBillboardController : BillboardController
{
    private Construction _construction;

    public void Initialize(Construction construction, System.Action onEntityInitialized = null, AssetReference assetReferenceOverride = null)
    {
        Initialize(onEntityInitialized, assetReferenceOverride);
        _construction = construction;
    }

    protected override void SetupNewEntity(Player player, InputManagement.InputUser user)
    {
        // If the pooled instance is not a ConstructionUI, nothing is initialized or registered.
        if (PoolManager.Spawn(BillboardUI, 4) is not ConstructionUI entity) return;
        entity.Initialize(_construction.Level, this, OnEntityInitialized);
        Transform entityTransform = entity.transform;
        entityTransform.SetParent(transform);
        entityTransform.localPosition = Vector3.zero;
        entity.gameObject.SetActive(true);
        entity.Setup(_construction, player);
        BillboardUIEntities.Add(user.Index, entity);
    }
}
