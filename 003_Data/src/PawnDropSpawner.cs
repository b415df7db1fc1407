using UnityEngine;

/// <summary>
/// LevelElement that spawns objects around pawn based on his movement and animation states.
/// </summary>
public class PawnDropSpawner : ObjectSpawner
{
    /// <summary>
    /// Spawn object even if there is a "special" animation state active - for example a dash.
    /// </summary>
    [Space]
    [Header("Spawning Conditions")]
    [SerializeField]
    private bool spawnOnSpecialAttack = true;
    
    /// <summary>
    /// Spawn only when moving, so no spawns when spamming dash forward in the same position.
    /// </summary>
    [SerializeField]
    private bool spawnOnlyWhenMoving = true;
    
    /// <summary>
    /// Pawn will be used to check the animator state and the movement speed of the owner.
    /// </summary>
    [Space]
    [Header("Pawn Skin")]
    [SerializeField]
    private PawnSkin skin;

    /// <summary>
    /// Checks availability in the update. 
    /// </summary>
    public override void OnUpdate(float deltaTime, bool force)
    {
        if (!SpawnAvailable())
        {
            return;
        }
        
        SpawnObjectCheck();
    }
    
    /// <summary>
    /// Check all spawn conditions, method should be called first in update after availability is passed.
    /// </summary>
    private void SpawnObjectCheck()
    {
        // Speeds below 0.1 count as standing still.
        if (skin.Pawn.Movement.LocalVelocity.magnitude < 0.1 && spawnOnlyWhenMoving)
        {
            return;
        }
        
        // The special animator flag blocks spawning only when spawnOnSpecialAttack is off.
        if (skin.Animator.GetBool(AnimHash.Special) && !spawnOnSpecialAttack)
        {
            return;
        }
        
        // Spawning goes through the base SpawnObject, so its looping cooldown or self-disable
        // still applies after each drop.
        SpawnObject(spawnParent);
    }
}
