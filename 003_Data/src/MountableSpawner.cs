/*
 * Spawns pooled mountables for one level element and keeps the level save data in step with them.
 * Initialize rebuilds the spawner's saved mountables, dropping saved ones inside the spawn radius
 * once one already exists. Spawn takes the next free save index, places the mountable at its saved
 * pose or a spawn point, and records it. The _mountables dictionary, keyed by save index, is
 * shared by spawning, the distance checks and the kill choice. When respawnOnPlayerRespawn is set,
 * a player respawn event swaps one idle mountable for a new one at that player's spawn point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class MountableSpawner : LevelElement,
    ISavableElement
{
    [SerializeField] private int elementIndex;

    [Space]
    [SerializeField] private MountableData mountableData;
    [SerializeField] private float closestMountableAllowed = 5f;
    [SerializeField] private Transform[] spawnPoints;

    [Space] [SerializeField] private UnityEvent onMountableSpawned;
    [SerializeField] private bool respawnOnPlayerRespawn = false;

    private readonly Dictionary<int, Mountable> _mountables = new();
    private readonly Dictionary<Player, Transform> _respawnPoints = new();
    private Refinery _refinery;

    public int ElementIndex => elementIndex;
    public bool RespawnOnPlayerRespawn => respawnOnPlayerRespawn;

    public void SetElementIndex(int index) => elementIndex = index;

    public override void Initialize(Level level, Action onInitialized = null)
    {
        if (!mountableData)
        {
            gameObject.SetActive(false);
            return;
        }

        Level = level;

        var saveData = SaveManager.I.CurrentLevel.GetMountableSpawnerSaveData(elementIndex);
        var currentMountableIndexes = saveData.MountableIndexes;

        // Walks the saved indexes from the end, so removing entries from this list during the loop
        // would not shift the ones still to visit.
        for (var i = currentMountableIndexes.Count - 1; i >= 0; i--)
        {
            var mountableIndex = currentMountableIndexes[i];
            var mountableSaveData = SaveManager.I.CurrentLevel.GetMountableSaveData(mountableIndex);

            // A saved mountable inside the spawn radius is discarded from the save, but only once
            // at least one mountable is already spawned, so the first one is always restored.
            if (IsNear(mountableSaveData.Position) && _mountables.Count > 0)
            {
                SaveManager.I.CurrentLevel.RemoveMountable(mountableIndex);
                SaveManager.I.CurrentLevel.RemoveMountableSpawnerMountable(elementIndex, mountableIndex);
            }
            else SpawnMountable(mountableIndex, killPrevious: false);
        }

        base.Initialize(level, onInitialized);
        _refinery = GetRefinery();

        // The listener is added only when respawning is enabled, which is why OnDestroy checks the
        // same flag before removing it.
        if (!respawnOnPlayerRespawn) return;

        EventManager.Events.OnPlayerRespawn.AddListener(Respawn);
    }

    public void SpawnMountable() => Spawn();

    private void Spawn(Player player = null, bool killPrevious = true)
    {
        // A fresh save index is one above the highest in use, for example 7 when the highest is 6.
        var mountableIndex = SaveManager.I.CurrentLevel.GetHighestMountableIndex() + 1;
        var mountable = SpawnMountable(mountableIndex, killPrevious, player);

        // A null result means the index was already spawned, and nothing is saved then.
        if (mountable)
        {
            SaveManager.I.CurrentLevel.UpdateMountable(mountableIndex, mountable.transform.position,
                mountable.transform.rotation);
            SaveManager.I.CurrentLevel.AddMountableSpawnerMountable(elementIndex, mountableIndex);
        }
    }

    public Mountable SpawnMountable(int mountableIndex, bool killPrevious = true, Player player = null)
    {
        if (_mountables.ContainsKey(mountableIndex)) return null;

        // The candidate to kill is the unmounted mountable nearest the spawner, so the spawner
        // keeps a bounded supply of idle ones.
        var mountableToKill = GetMountableToKill();
        if (mountableToKill != null && killPrevious)
            mountableToKill.Kill(save: true);

        var mountable = PoolManager.Spawn(mountableData.Prefab);
        var mountableSaveData = SaveManager.I.CurrentLevel.GetMountableSaveData(mountableIndex);
        // A zero position is read as "never saved", so the mountable goes to a spawn point
        // instead.
        var positionDefined = mountableSaveData.Position != Vector3.zero;

        mountable.transform.SetParent(transform);

        if (positionDefined)
        {
            mountable.transform.position = mountableSaveData.Position;
            mountable.transform.rotation = mountableSaveData.Rotation;
        }
        else
        {
            var spawnPoint = GetSpawnPoint(player);
            mountable.transform.position = spawnPoint.position;
            mountable.transform.rotation = spawnPoint.rotation;
        }

        mountable.SetData(mountableData);
        mountable.Initialize(Level);
        mountable.Setup(this, mountableIndex);
        _mountables.Add(mountableIndex, mountable);

        try
        {
            onMountableSpawned.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError(
                $"MountableSpawner's OnMountableSpawned event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}",
                gameObject);
        }

        return mountable;
    }

    public void RemoveMountable(int index) => _mountables.Remove(index);

    /// <summary>
    /// With checkPawn set, only mounted mountables count. The spawner is unavailable when any
    /// counted one lies inside closestMountableAllowed, compared in squared units: 5 gives 25, so
    /// one 4 units away (16) blocks it.
    /// </summary>
    public bool SpawnerAvailable(bool checkPawn = true)
    {
        var sqrClosestMountableAllowed = Mathf.Pow(closestMountableAllowed, 2f);

        foreach (var mountable in _mountables)
        {
            if (checkPawn && mountable.Value.Pawn == null)
                continue;

            var sqrMagnitude = (mountable.Value.transform.position - transform.position).sqrMagnitude;
            if (sqrMagnitude < sqrClosestMountableAllowed) return false;
        }

        return true;
    }

    private bool IsNear(Vector3 position)
    {
        var sqrClosestMountableAllowed = Mathf.Pow(closestMountableAllowed, 2f);
        var sqrMagnitude = (position - transform.position).sqrMagnitude;
        return sqrMagnitude < sqrClosestMountableAllowed;
    }

    private Mountable GetMountableToKill()
    {
        // Only mountables with no Pawn are candidates, sorted by squared distance to the spawner,
        // nearest first.
        var list = _mountables.Values.Where(mountable => mountable.Pawn == null).ToList();
        if (list.IsNullOrEmpty()) return null;

        var spawnerPosition = transform.position;
        list.Sort((x, y) =>
        {
            var xSqrMagnitude = (x.transform.position - spawnerPosition).sqrMagnitude;
            var ySqrMagnitude = (y.transform.position - spawnerPosition).sqrMagnitude;

            return xSqrMagnitude.CompareTo(ySqrMagnitude);
        });

        return list.First();
    }

    public void SetRespawnPoint(Player player, Transform respawnPoint)
    {
        RemoveRedundantRespawnPoints();

        if (_respawnPoints.ContainsKey(player))
            _respawnPoints[player] = respawnPoint;
        else _respawnPoints.Add(player, respawnPoint);
    }

    private Transform GetSpawnPoint(Player player = null)
    {
        RemoveRedundantRespawnPoints();

        // The player's own respawn point is used only when respawning is enabled and one is
        // registered. Otherwise a random non-null spawn point is used, falling back to the spawner
        // itself.
        if (respawnOnPlayerRespawn &&
            player &&
            _respawnPoints.TryGetValue(player, out var spawnPoint))
            return spawnPoint;

        if (!spawnPoints.WithoutNulls().IsNullOrEmpty())
            return spawnPoints.WithoutNulls().GetRandomElement();

        return transform;
    }

    private void RemoveRedundantRespawnPoints()
    {
        var redundantPlayers = _respawnPoints
            .Where(kvp => Redundant(kvp.Key))
            .ToList();

        foreach (var kvp in redundantPlayers)
            _respawnPoints.Remove(kvp.Key);
    }

    /// <summary>
    /// An entry is stale when the player object is gone, its weakly held input user is no longer
    /// alive, or that user has left.
    /// </summary>
    private bool Redundant(Player player) =>
        player == null
        || !player.User.TryGetTarget(out var inputUser)
        || !inputUser.Joined;

    /// <summary>
    /// Does nothing unless this spawner belongs to a refinery listed as free in the game save. It
    /// then replaces the first unmounted mountable not last ridden by a different player, killing
    /// it here so the new spawn does not kill another.
    /// </summary>
    public void Respawn(Player player)
    {
        if (!_refinery) return;
        if (!SaveManager.I.Game.FreeRefineries.Contains(_refinery.Data.Key)) return;

        foreach (var mountable in _mountables.Values)
        {
            if (mountable.Pawn) continue;

            if (mountable.PreviousPawn is Player previousPlayer && previousPlayer != player)
                continue;

            mountable.PreviousPawn = null;
            mountable.Kill(save: true);

            Spawn(player, killPrevious: false);
            break;
        }
    }

    public bool Contains(int mountableIndex) => _mountables.ContainsKey(mountableIndex);

    private Refinery GetRefinery()
    {
        var refineryCache = LevelManager.I.CurrentLevel.RefineryCache;
        var isRaft = refineryCache.TryGetValue(RefineryType.Raft, out var mountSpotsRaft);
        var isShip = refineryCache.TryGetValue(RefineryType.Ship, out var mountSpotsShip);

        // Ship refineries are appended to the raft list so one search covers both kinds. If
        // neither kind is cached, there is no refinery.
        if (isRaft && isShip) mountSpotsRaft.AddRange(mountSpotsShip);
        else if (isShip) mountSpotsRaft = mountSpotsShip;
        else if (!isRaft) return null;

        return mountSpotsRaft.FirstOrDefault(refinery => refinery.GetCompletedMountableSpawner() == this);
    }

    private void OnDestroy()
    {
        if (!respawnOnPlayerRespawn) return;

        EventManager.Events.OnPlayerRespawn.RemoveListener(Respawn);
    }
}
