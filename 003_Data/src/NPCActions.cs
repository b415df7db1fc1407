/*
 * Lets an NPC attack on its own. On each physics tick, if it is free to act and holds an attack
 * tool, it gathers colliders in a sphere around its body. It keeps living players, NPCs of other
 * gangs and, when allowed, resources as targets. If it can see the nearest target, it uses its
 * equipped tool and enters combat.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class NPCActions : PawnActions
{
    /// <summary>
    /// Reused buffer for the overlap query, so at most 20 colliders are considered per tick.
    /// </summary>
    protected Collider[] nearbyColliders = new Collider[20];
    /// <summary>
    /// Rebuilt every tick; a pair of the same attackable and collider is kept once.
    /// </summary>
    private HashSet<(IAttackable, Collider)> _nearbyTargets = new();
    private NPC _npc;
    private int _actionsLayerMask;
    /// <summary>
    /// Without a tool of one of these types, the NPC does not look for targets at all.
    /// </summary>
    protected static readonly ToolType[] AttackToolTypes = 
    {
        ToolType.Sword,
        ToolType.Axe,
        ToolType.Pickaxe,
        ToolType.Universal
    };

    public override void Initialize(Pawn pawn)
    {
        base.Initialize(pawn);
        _npc = (NPC)pawn;
        // Attackable and interactable layers combined, used both for the overlap and for the
        // line-of-sight check.
        _actionsLayerMask = AssetManager.I.Assets.Layers.attackable | AssetManager.I.Assets.Layers.interactable;
    }

    public override void OnFixedUpdate(float fixedDeltaTime)
    {
        _nearbyTargets.Clear();

        // Any of these states skips the scan, as does the cooldown before actionAvailableTime.
        if (!actionAvailable || _npc.State.Frozen ||
            _npc.State.WithAttachment || _npc.State.CombatBusy || !_npc.State.Alive || Time.time < actionAvailableTime || _npc.State.Paused || !Pawn.Inventory.HasTool(AttackToolTypes))
        {
            return;
        }

        Transform pawnTransform = Pawn.Skin.transform;

        // The sphere is centered at the body offset in skin space, and its radius is the attack
        // range.
        int enemiesCount = Physics.OverlapSphereNonAlloc(
            pawnTransform.position + pawnTransform.TransformVector(_npc.Data.InteractionBodyOffset),
            _npc.Attributes.AttackRange.Value, nearbyColliders, _actionsLayerMask);

        for (int index = 0; index < enemiesCount; index++)
        {
            Collider enemyCollider = nearbyColliders[index];

            // Colliders of the NPC's own skin are skipped, so it never targets itself.
            if (enemyCollider != null && Pawn.Skin.AttackableCollidersContains(enemyCollider))
            {
                continue;
            }

            IAttackable attackable = enemyCollider.GetComponentInParent<IAttackable>();

            switch (attackable)
            {
                case PawnSkin skin when !skin.Pawn: // Sanity check
                    continue;
                
                case PawnSkin skin: // sanity for pawn types
                    switch (skin.Pawn)
                    {
                        case Player _:
                            // Players count only while alive and not teleporting.
                            if (!skin.Pawn.State.Alive || skin.Pawn.State.Teleporting)
                            {
                                break;
                            }
                            _nearbyTargets.Add((attackable, enemyCollider));
                            break;
                        
                        case NPC _:
                            // Should pursue any other npc of another gangs
                            
                            if (skin.Pawn != null 
                                && skin.Pawn.Gang != _npc.Data.Gang 
                                && skin.Pawn.Data.Type != PawnType.Friend) // No need to protect friends
                            {
                                _nearbyTargets.Add((attackable, enemyCollider));
                            }
                            break;
                    }
                    break;

                // Resources are added as targets when gathering on aggro is enabled.
                case Resource _ when _npc.Data.NpcGatherResourcesOnAggro:
                    _nearbyTargets.Add((attackable, enemyCollider));
                    break;
            }
        }

        // -------------------------------------------------------

        if (_nearbyTargets.Count <= 0)
        {
            return;
        }

        Vector3 pawnOrigin = pawnTransform.position;
        float nearestTargetDistance = float.MaxValue;
        (IAttackable, Collider) targetData = (null, null);

        foreach ((IAttackable attackable, Collider collider) in _nearbyTargets)
        {
            Vector3 closestPoint = collider.ClosestPoint(pawnOrigin); // Prevents cases when pivot is a trigger
            
            float distance = (closestPoint - pawnOrigin).sqrMagnitude;

            // Squared distances are compared, and anything no nearer than the best so far is
            // skipped before the sight test, so sight is only checked for improvements.
            if (distance >= nearestTargetDistance)
            {
                continue;
            }

            // A target counts as seen if either its closest point or its collider is visible.
            bool canSee = Pawn.CanSee(closestPoint) || Pawn.CanSee(collider, _actionsLayerMask);

            if (canSee)
            {
                nearestTargetDistance = distance;
                targetData = (attackable, collider);
            }
        }

        // -------------------------------------------------------  

        if (targetData.Item1 == null || !_npc.Inventory.ToolEquipped)
        {
            return;
        }

        // UseTool is given only the equipped tool's type; the chosen target just decides that an
        // attack happens. Combat is then activated with 3.
        _npc.Inventory.UseTool(_npc.Inventory.Tool.ToolData.Type);
        _npc.Combat.ActivateCombat(3f);
    }
}
