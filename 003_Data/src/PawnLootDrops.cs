using System;

/// <summary>
/// One possible loot outcome of an NPC: every drop in it is dropped together. An NPC lists several
/// outcomes and one is picked at random per kill.
/// </summary>
[Serializable]
public class PawnLootDrops
{
    public PawnLootDrop[] lootDrops = Array.Empty<PawnLootDrop>();
}
