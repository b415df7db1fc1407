/*
 * Shows one pooled billboard panel per local input user near this object, keyed by the user's
 * index. Initialize starts loading the panel prefab and hooks player events. Trigger enter and
 * exit, or GetEntity, then call AddBillboardEntity, which spawns a panel from the pool through
 * SetupNewEntity once the prefab is loaded; ReleaseBillboardEntity hides a panel and returns it to
 * the pool. The entity dictionary and the pending set are shared by these paths and by the
 * asynchronous load callback, so a release that lands before the load finishes stops the spawn.
 * Subclasses override SetupNewEntity to give their panel type extra context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class BillboardController : MonoBehaviour
{
    [SerializeField] protected AssetReference assetReference;
    [SerializeField] protected Optional<SphereCollider> sphereCollider;
    /// <summary>
    /// Resting trigger radius; Initialize replaces this value with the collider's own radius. With
    /// radii 7 and 8, a player enters at 7 and must move past 8 to leave, so standing near the edge
    /// does not toggle the panel every frame.
    /// </summary>
    [SerializeField] protected float defaultColliderRadius = 7.0f;
    [SerializeField] protected float exitColliderRadius = 8.0f;
    protected readonly Dictionary<int, BillboardUI> BillboardUIEntities = new Dictionary<int, BillboardUI>();
    /// <summary>
    /// User indices whose panel was requested while the prefab was still loading; the load callback
    /// spawns only for indices still in this set.
    /// </summary>
    private readonly HashSet<int> pendingUserIndices = new HashSet<int>();
    protected BillboardUI BillboardUI;
    protected Action OnEntityInitialized;
    private bool SphereColliderEnabled => sphereCollider.Enabled;

    public void Initialize(Action onEntityInitialized = null, AssetReference assetReferenceOverride = null)
    {
        EventManager.Events.OnPlayerDisconnected.AddListener(OnPlayerDisconnected);
        if (assetReferenceOverride != null)
            assetReference = assetReferenceOverride;
        // Loads the prefab asynchronously. Until the callback runs, BillboardUI is null and
        // AddBillboardEntity takes its own loading path.
        AssetManager.LoadAsset<GameObject>(assetReference, loadedBillboardUI => BillboardUI = loadedBillboardUI.GetComponent<BillboardUI>());
        OnEntityInitialized = onEntityInitialized;

        if (!sphereCollider.Enabled) return;
        sphereCollider.Value.enabled = true;
        // The collider's configured radius becomes the resting radius that OnTriggerExit restores.
        defaultColliderRadius = sphereCollider.Value.radius;

        // Starting to fish is handled like death, and both release this player's panel. These two
        // listeners exist only when the collider is enabled, which matches the check in OnDestroy.
        EventManager.Events.OnPlayerFishing.AddListener(OnPlayerDeath);
        EventManager.Events.OnPlayerDeath.AddListener(OnPlayerDeath);
    }

    public void ReleaseBillboardEntity(Player player, bool animate = true)
    {
        if (!player.User.TryGetTarget(out InputManagement.InputUser user)) return;
        // Clearing the pending entry first cancels a spawn still waiting on the prefab load, even
        // when no panel exists yet.
        pendingUserIndices.Remove(user.Index);
        if (!BillboardUIEntities.ContainsKey(user.Index)) return;

        BillboardUI entityToRemove = BillboardUIEntities[user.Index];
        // The entry is removed at once, so the player can request a panel again while the old one
        // is still animating out. The old instance goes back to the pool only when Hide reports
        // that it has finished.
        BillboardUIEntities.Remove(user.Index);

        entityToRemove.Hide(animate, () => PoolManager.Return(BillboardUI, entityToRemove));
    }

    public void ReleaseAll(bool animate = true)
    {
        // Each panel is returned to the pool after its own hide animation, while the dictionary is
        // cleared right away rather than in those callbacks.
        foreach (BillboardUI entityToRemove in BillboardUIEntities.Values)
            entityToRemove.Hide(animate, () => PoolManager.Return(BillboardUI, entityToRemove));

        BillboardUIEntities.Clear();
        pendingUserIndices.Clear();
    }

    /// <summary>
    /// Hands the player's panel to the callback: at once if it exists, otherwise after
    /// AddBillboardEntity creates it, which can be later while the prefab is still loading. If the
    /// player has no live input user, the callback is never invoked.
    /// </summary>
    public void GetEntity(Player player, Action<BillboardUI> onUILoaded = null)
    {
        if (!player.User.TryGetTarget(out InputManagement.InputUser user)) return;
        if (BillboardUIEntities.ContainsKey(user.Index))
        {
            onUILoaded?.Invoke(BillboardUIEntities[user.Index]);
            return;
        }

        AddBillboardEntity(player, onUILoaded);
    }

    public BillboardUI[] GetAllEntities()
    {
        return BillboardUIEntities.Values.ToArray();
    }

    public void DisableCollider()
    {
        if (sphereCollider.Enabled)
            sphereCollider.Value.enabled = false;
    }

    /// <summary>
    /// Spawns a pooled instance, initializes it with the current level, parents it at this object's
    /// origin, activates it and binds it to the player, which shows it. It is registered last, and
    /// AddBillboardEntity reads that dictionary entry right after this call.
    /// </summary>
    protected virtual void SetupNewEntity(Player player, InputManagement.InputUser user)
    {
        BillboardUI entity = PoolManager.Spawn(BillboardUI);
        entity.Initialize(LevelManager.I.CurrentLevel, this, OnEntityInitialized);
        Transform entityTransform = entity.transform;
        entityTransform.SetParent(transform);
        entityTransform.localPosition = Vector3.zero;
        entity.gameObject.SetActive(true);
        entity.Setup(player);

        BillboardUIEntities.Add(user.Index, entity);
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (!other.TryGetComponent(out Player player)) return;
        // Widening the radius on entry creates the exit hysteresis described on the radius fields.
        sphereCollider.Value.radius = exitColliderRadius;
        AddBillboardEntity(player);
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        if (!other.TryGetComponent(out Player player)) return;
        sphereCollider.Value.radius = defaultColliderRadius;
        ReleaseBillboardEntity(player);
    }

    protected virtual void OnDestroy()
    {
        EventManager.Events.OnPlayerDisconnected.RemoveListener(OnPlayerDisconnected);
        if (sphereCollider.Enabled)
        {
            EventManager.Events.OnPlayerFishing.RemoveListener(OnPlayerDeath);
            EventManager.Events.OnPlayerDeath.RemoveListener(OnPlayerDeath);
        }
    }

    private void AddBillboardEntity(Player player, Action<BillboardUI> onUILoaded = null)
    {
        if (!player.User.TryGetTarget(out InputManagement.InputUser user)) return;
        // A player who already has a panel is ignored, so repeated enters do not spawn duplicates.
        if (BillboardUIEntities.ContainsKey(user.Index)) return;

        if (BillboardUI)
        {
            SetupNewEntity(player, user);
            onUILoaded?.Invoke(BillboardUIEntities[user.Index]);
            return;
        }

        // Marks the request so that a release before the load finishes can cancel it.
        pendingUserIndices.Add(user.Index);
        AssetManager.LoadAsset<GameObject>(assetReference, loadedBillboardUI =>
        {
            BillboardUI = loadedBillboardUI.GetComponent<BillboardUI>();
            // Another request may have created the panel while this load was in flight; that panel
            // is handed over instead of spawning a second one.
            if (BillboardUIEntities.ContainsKey(user.Index))
            {
                onUILoaded?.Invoke(BillboardUIEntities[user.Index]);
                return;
            }
            // Remove returns false when ReleaseBillboardEntity or ReleaseAll cleared the index in
            // the meantime, so nothing is spawned for a player who has left.
            if (!pendingUserIndices.Remove(user.Index)) return;
            SetupNewEntity(player, user);
            onUILoaded?.Invoke(BillboardUIEntities[user.Index]);
        });
    }

    private void OnPlayerDeath(Player player)
    {
        ReleaseBillboardEntity(player);
    }

    private void OnPlayerDisconnected(Player disconnectedPlayer)
    {
        // A disconnect hides the panel without animation.
        ReleaseBillboardEntity(disconnectedPlayer, false);
    }
}
