using System;
using Pawns.Attributes;
using Pawns.Behaviours;
using UnityEngine;

/// <summary>
/// Pawn data of an NPC: how it reacts to threats, how far it sees, chases and strays from home,
/// how fast it speeds up, the experience a player gets for killing it, the loot it can drop, and
/// how its attributes scale with the number of players. Distances are set in units and read
/// squared where the behaviours compare squared distances.
/// </summary>
[CreateAssetMenu(fileName = "NPC", menuName = "Data/Pawns/NPC", order = 1)]
public class NPCData : PawnData
{
    [Header("NPC")]
    [SerializeField] private NPCBehaviourData behaviourData;
    [SerializeField] private bool npcGatherResourcesOnAggro;
    [SerializeField] private float aggroRange = 6f;
    [SerializeField] private float chaseDistance = 12f;
    [SerializeField] private float homeDistanceMax = 20f;
    [SerializeField] private float homeRange = 1f;
    [SerializeField] private float moveAcceleration = 2f;

    [Header("Rewards")]
    [SerializeField] private RangeI experienceForKilling = new RangeI(1, 1);
    [SerializeField] private Optional<PawnLootDrops[]> lootDrops = new Optional<PawnLootDrops[]>(Array.Empty<PawnLootDrops>(), false);

    [Header("Scaling")]
    [SerializeField] private AttributeScalingRecord attributeScaling;

    public NPCBehaviourData BehaviourData => behaviourData;
    /// <summary>
    /// Whether resources in range count while looking for targets; they are then added as
    /// targets.
    /// </summary>
    public bool NpcGatherResourcesOnAggro => npcGatherResourcesOnAggro;
    /// <summary>
    /// Radius in which an idle or attacking NPC looks for targets.
    /// </summary>
    public float AggroRange => aggroRange;
    public float ChaseDistanceSqr => chaseDistance * chaseDistance;
    /// <summary>
    /// Squared distance from the spawn point beyond which the NPC turns back home.
    /// </summary>
    public float HomeDistanceMaxSqr => homeDistanceMax * homeDistanceMax;
    /// <summary>
    /// Squared distance from the spawn point within which the NPC counts as home.
    /// </summary>
    public float HomeRangeSqr => homeRange * homeRange;
    /// <summary>
    /// Move speed gained per second while accelerating, up to 1.
    /// </summary>
    public float MoveAcceleration => moveAcceleration;
    public RangeI ExperienceForKilling => experienceForKilling;
    /// <summary>
    /// When enabled, one outcome is picked at random per kill by a player.
    /// </summary>
    public Optional<PawnLootDrops[]> LootDrops => lootDrops;
    public AttributeScalingRecord AttributeScaling => attributeScaling;
}
