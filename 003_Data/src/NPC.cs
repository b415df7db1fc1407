/*
 * Drives a non-player pawn by swapping between behaviour objects, updating the active one each
 * frame, and pausing or despawning itself depending on how close any player is. Initialization
 * waits for the skin prefab before running the base setup, then installs an idle behaviour unless
 * the pawn is locked. When a living player kills it, it awards experience scaled by the player's
 * experience boosts and rolls a loot table, merging the player's bounty effects into the drop
 * amounts. Each drop grants its reward at once, throws pooled pickups that fly to the killer, and
 * shows a popup to every player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.Repositories.EffectRepository.Effects.Records;
using Pawns.Behaviours;
using Sirenix.OdinInspector;
using UnityEngine;
using ValueType = Core.ValueType;
using Time = UnityEngine.Time;

public class NPC : Pawn
{
    #region NPC

    [Header("NPC")]
    [SerializeField]
    protected string currentBehaviourName;

    [NonSerialized]
    protected NPCActions actions;

    [NonSerialized]
    protected NPCMovement movement;

    [NonSerialized]
    protected NPCInventory inventory;

    private NPCBehaviour _currentBehaviour;
    /// <summary>
    /// Squared radius around players inside which this NPC stays spawned; a value of zero or less
    /// counts as unset, and Initialize then takes the level's value.
    /// </summary>
    private float _pawnToggleDistanceSqr;
    /// <summary>
    /// Minimum wait between non-forced behaviour changes. It is so small that one late update with
    /// an ordinary frame delta clears it (0.016 - 0.00001 &lt; 0), so in practice it blocks a
    /// second plain change within the same frame.
    /// </summary>
    private const float BehaviourChangeInterval = 0.00001f;
    private float _behaviourChangeTimer;

    public bool Idle => _currentBehaviour is IdleBehaviour;

    public bool Locked => _currentBehaviour is LockedBehaviour;

    /// <summary>
    /// SpawnPosition plane distance
    /// </summary>
    public float HomeDistanceSqr =>
        transform.InverseTransformPoint(Movement.SpawnPosition).SetY(0f).sqrMagnitude;

    public float MoveSpeed { get; set; }

    public NPCData Data { get; private set; }

    private bool Visible { get; set; }
    #endregion
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        _currentBehaviour?.OnDestroy();
    }

    public override void SetData(PawnData data)
    {
        base.SetData(data);
        // The cast throws InvalidCastException for PawnData that is not NPCData.
        Data = (NPCData)data;
    }

    /// <summary>
    /// Needs to be initialized after skin was set!
    /// </summary>
    public override void Initialize(Level level, Action onInitialized = null)
    {
        Level = level;
        InitialParent = transform.parent;
        // Keeps a distance already given through SetToggleDistance; only a non-positive value is
        // replaced by the level's.
        if (_pawnToggleDistanceSqr <= 0f)
        {
            _pawnToggleDistanceSqr = level.PawnToggleDistanceSqr.Value;
        }

        // Cached typed views of the base components; a component of another type makes the cast
        // throw.
        actions = (NPCActions)Actions;
        movement = (NPCMovement)Movement;
        inventory = (NPCInventory)Inventory;

        // Appended after the caller's callback, so the caller runs first and idle is then forced
        // in past the change timer; a pawn that is already locked keeps its lock.
        onInitialized += () =>
        {
            if (!Locked)
            {
                SetBehaviour(new IdleBehaviour(), true);
            }
        };

        // Level and the typed components are set right away, but base initialization and the skin
        // only once the prefab arrives.
        pawnData.GetPawnSkinPrefab(
            prefab =>
            {
                base.Initialize(level, onInitialized);
                SetSkin(prefab, false);
            }
        );
    }

    public override void OnLateUpdate(float deltaTime, bool force)
    {
        // When force is true, the availability check is skipped and the update always runs.
        if (!force && !UpdateAvailable())
        {
            return;
        }

        // Without a behaviour nothing else runs, including the change timer and the base late
        // update.
        if (_currentBehaviour == null)
        {
            return;
        }

        if (!State.Paused)
        {
            _currentBehaviour.OnLateUpdate(deltaTime);
        }

        // Counts down even while paused, so a pause does not hold back the next behaviour change.
        _behaviourChangeTimer -= deltaTime;

        // Passes true because availability was already checked above.
        base.OnLateUpdate(deltaTime, true);
    }

    public override void OnFixedUpdate(float fixedDeltaTime, bool force)
    {
        if (!force && !UpdateAvailable())
        {
            return;
        }

        // Recomputed every tick: true if any player is within the toggle radius of the skin,
        // compared as squared distances, so a value of 900 means 30 units.
        Visible = false;

        foreach (Player player in Level.Players)
        {
            if ((player.transform.position - Skin.transform.position).sqrMagnitude <= _pawnToggleDistanceSqr)
            {
                Visible = true;
                break;
            }
        }

        if (!Visible)
        {
            // With no player in range the NPC despawns instead of pausing, and the rest of this
            // tick is skipped.
            Despawn();
            return;
        }

        // Pauses when the level has paused all pawns and resumes otherwise; repeated calls with
        // the current state do nothing.
        TogglePawnPause(Level.PawnsPaused || !Visible);

        if (State.Paused)
        {
            return;
        }

        _currentBehaviour?.OnFixedUpdate(fixedDeltaTime);

        base.OnFixedUpdate(fixedDeltaTime, true);
    }

    public override void Death(AttackType attackType, Pawn killer = default)
    {
        // Only a living player killer gets experience and loot, but the NPC is locked whoever the
        // killer is.
        if (killer is Player player && player.State.Alive)
        {
            HandleEXP(player);
            HandleLootDrops(player);
        }
    
        // LockedBehaviour is exempt from the change timer, so the lock goes in even right after
        // another change; it is set before base.Death runs.
        SetBehaviour(new LockedBehaviour(), false);
        base.Death(attackType, killer);
    }

    /// <summary>
    /// Percentage boosts scale the rolled base and flat boosts add to it, all summed. For example,
    /// base 10 with a 0.5 percentage boost and a flat 3 gives a bonus of 5 + 3 = 8, for 18 in
    /// total. Percentages are fractions.
    /// </summary>
    private void HandleEXP(Player player)
    {
        List<ExperienceBoostEffectRecord> expEffects = player.Effects.Get<ExperienceBoostEffectRecord>();
        int baseValue = Data.ExperienceForKilling.GetRandom();
        float modifiedValue = 0;

        expEffects.ForEach(effect =>
        {
            ValueType effectValueType = effect.ValueType;
            float effectValue = effect.Value;

            if (effectValueType == ValueType.Percentage)
            {
                modifiedValue += baseValue * effectValue;
            }
            else
            {
                modifiedValue += effectValue;
            }
        });

        // The bonus is truncated toward zero before the base is added, so a bonus of 7.9 counts as
        // 7.
        player.Attributes.Experience += (int)modifiedValue + baseValue;
    }

    /// <summary>
    /// Pausing turns physics off and requests idle unless the pawn is locked; that request is not
    /// forced and can be refused by the change timer.
    /// </summary>
    public override void TogglePawnPause(bool enable)
    {
        if (State.Paused == enable)
        {
            return;
        }

        State.Paused = enable;

        if (enable)
        {
            TogglePhysics(false, true);

            if (!Locked)
            {
                SetBehaviour(new IdleBehaviour());
            }
        }
        else
        {
            TogglePhysics(true, true);
        }
    }

    /// <summary>
    /// Stores the value unchanged in the squared-distance field, where it is compared against
    /// squared distances, so callers pass the squared radius.
    /// </summary>
    public void SetToggleDistance(float toggleDistance)
    {
        _pawnToggleDistanceSqr = toggleDistance;
    }

    /// <summary>
    /// Rejects null and the behaviour already active; unless forced, any change other than to
    /// LockedBehaviour is refused while the timer is positive. The outgoing behaviour is torn down
    /// before the alive check, so a dead pawn ends with no behaviour and the new one is never
    /// initialized.
    /// </summary>
    public void SetBehaviour(NPCBehaviour behaviour, bool force = false)
    {
        if (behaviour == null)
        {
            Debug.LogError($"Null behaviours aren't supported, please use {nameof(LockedBehaviour)} instead!", 
                this.gameObject);
            return;
        }

        if (behaviour == _currentBehaviour)
        {
            Debug.LogWarning($"Behaviour is already set to {behaviour}!", this.gameObject);
            return;
        }

        if (force == false)
        {
            if (_behaviourChangeTimer > 0f && behaviour.GetType() != typeof(LockedBehaviour))
            {
                return;
            }
        }

        _currentBehaviour?.OnDestroy();

        if (!State.Alive)
        {
            _currentBehaviour = null;
            currentBehaviourName = string.Empty;
            return;
        }

        _currentBehaviour = behaviour;
        currentBehaviourName = behaviour.ToString();
        // Restarts the window in which plain requests are refused.
        _behaviourChangeTimer = BehaviourChangeInterval;

        _currentBehaviour.Initialize(this);

        // Gives the new behaviour one late update right away, using the frame delta.
        if (UpdateAvailable())
        {
            _currentBehaviour.OnLateUpdate(Time.deltaTime);
        }
    }

    /// <summary>
    /// Grants and shows one loot entry. count stacks the popups, so the nth drop rises n + 1 units
    /// above the spawn point: the first at 2 units, the second at 3. Without a skin there is no
    /// spawn point, so it returns.
    /// </summary>
    private void DropLoot(PawnLootDrop lootDrop, Pawn killer, int count)
    {
        if (Skin == null)
        {
            return;
        }

        // -------------------------------------------------------

        Vector3 spawnPosition = Skin.CenterPoint.position;
        // A Transform rather than a position, so the pickups fly to wherever the killer's center
        // point is when they arrive.
        Transform targetPoint = killer.Skin.CenterPoint;

        // -------------------------------------------------------

        AssetData.GetProductData(lootDrop.ProductKey, AssetData.GetType(lootDrop.ProductKey), productData =>
        {
            // Rolled once and shared by the reward, the pickup count and the popup text; the cast
            // truncates, so a roll of 2.7 gives 2.
            int dropAmount = (int)lootDrop.AmountRange.GetRandom();

            // -------------------------------------------------------

            if (productData.ResourceData && killer is Player && productData.ResourceData.Type != ResourceType.EventCoin)
            {
                // Resources are credited at once, not when a pickup lands, and event coins are
                // never credited here.
                SaveManager.I.Resources.AddResource(productData.ResourceData.Type, dropAmount);
            }

            // Tools and armor are unlocked by name and type; the amount plays no part.
            if (productData.ToolData)
            {
                SaveManager.I.Items.UnlockTool(productData.ToolData.name, productData.ToolData.Type);
            }

            if (productData.ArmorData)
            {
                SaveManager.I.Items.UnlockArmor(productData.ArmorData.name, productData.ArmorData.Type);
            }

            // -------------------------------------------------------

            productData.GetPickupPrefab(pickupPrefab =>
            {
                Vector3 originalScale = pickupPrefab.transform.localScale;
                // Pickup count is the amount capped at 2: an amount of 5 throws 2, 1 throws 1, and
                // 0 or less throws none. The rewards above do not depend on them.
                int durationModifier = Mathf.Min(dropAmount, 2);

                // -------------------------------------------------------

                for (int i = 0; i < durationModifier; i++)
                {
                    PickupObject pickupObject =
                        PoolManager.Spawn<PickupObject>(
                            pickupPrefab);

                    pickupObject.Initialize(
                        Level,
                        pickupPrefab,
                        spawnPosition,
                        UnityEngine.Random.rotation,
                        originalScale);

                    // Random sideways spread in [-1, 1] with an upward part of 3, taken in the
                    // NPC's local frame and normalized, so every throw leans mostly upward; it is
                    // then scaled by 12.
                    Vector3 throwDirection = transform.TransformVector(new Vector3(
                        UnityEngine.Random.Range(-1f, 1f), 
                        3f, 
                        UnityEngine.Random.Range(-1f, 1f))).normalized;
                    
                    pickupObject.Throw(throwDirection * 12f, UnityEngine.Random.rotation.eulerAngles * 2f,
                        0, 0, 0.6f, () =>
                        {
                            // When the throw ends, the pickup animates onto the killer over 0.25
                            // and then returns to the pool of the prefab it was spawned from.
                            pickupObject.Animate(targetPoint, 0.25f, Curves.easeIn, false, false, () =>
                            {
                                PoolManager.Return(pickupPrefab, pickupObject);
                            });
                        });
                }

                // -------------------------------------------------------

                string infoText = $"+{dropAmount}";

                // Resource and tool popups wait for their sprite asset and then append it as an
                // inline sprite tag; other products show only "+amount". Each player gets a popup
                // facing its own camera, on that camera's layer.
                if (productData.ResourceData)
                {
                    AssetManager.LoadSpriteAsset(
                        $"SpriteAssets/LevelResources/{productData.ResourceData.SpriteAsset}Overlay.asset",
                        () =>
                        {
                            infoText = $"+{dropAmount}<sprite=\"{productData.ResourceData.SpriteAsset}Overlay\" index=0>";

                            // Players come from LevelManager's current level, while the popup is
                            // spawned through this NPC's Level.
                            foreach (Player player in LevelManager.I.CurrentLevel.Players)
                            {
                                Level.SpawnWorldPopup(
                                    infoText,
                                    spawnPosition + Vector3.up * (count + 1),
                                    player.CameraController.Rotation, 
                                    player.CameraController.gameObject.layer, 
                                    player);
                            }
                        }
                    );
                }
                else if (productData.ToolData)
                {
                    productData.ToolData.GetToolSpriteAsset(spriteAsset =>
                    {
                        infoText = $"+{dropAmount}<sprite=\"{spriteAsset.name}\" index=0>";

                        foreach (Player player in LevelManager.I.CurrentLevel.Players)
                        {
                            Level.SpawnWorldPopup(
                                infoText,
                                spawnPosition + Vector3.up * (count + 1),
                                player.CameraController.Rotation, 
                                player.CameraController.gameObject.layer, 
                                player);
                        }
                    });
                }
                else
                {
                    foreach (Player player in LevelManager.I.CurrentLevel.Players)
                    {
                        Level.SpawnWorldPopup(
                            infoText,
                            spawnPosition + Vector3.up * (count + 1),
                            player.CameraController.Rotation, 
                            player.CameraController.gameObject.layer, 
                            player);
                    }
                }
            });
        });
    }

    /// <summary>
    /// Rolls one loot entry, which may be none. The player's bounty effects, grouped by product
    /// key, are then applied to matching drops, and the leftovers become extra drops. lootCount is
    /// passed by ref so the extra drops continue the popup order.
    /// </summary>
    private void HandleLootDrops(Player player)
    {
        if (!Data.LootDrops.Enabled)
        {
            return;
        }

        PawnLootDrops chosenLootDrop = Data.LootDrops.Value.GetRandomOrDefault();

        if (chosenLootDrop == null) // Allow cases when no drop will appear
        {
            return;
        }

        // -------------------------------------------------------

        int lootCount = 0;
        Dictionary<string, List<BountyEffectRecord>> productBountyEffects = GetProductBountyEffects(player);

        // Matched bounties are removed here, so the next call only sees bounties for products this
        // entry did not drop.
        AddBountyBonusToLootDrops(player, chosenLootDrop.lootDrops, ref productBountyEffects, ref lootCount);
        CreateLootDropsFromBounty(player, productBountyEffects, lootCount);
    }

    private void AddBountyBonusToLootDrops(Player player, 
        IEnumerable<PawnLootDrop> lootDrops, ref Dictionary<string, List<BountyEffectRecord>> productBountyEffects, ref int lootCount)
    {
        foreach (PawnLootDrop lootDrop in lootDrops)
        {
            string key = lootDrop.ProductKey;
            RangeF range = lootDrop.AmountRange;

            if (productBountyEffects.TryGetValue(key, out List<BountyEffectRecord> productBountyEffect))
            {
                range = GetAmountWithBountyEffects(productBountyEffect, lootDrop.AmountRange);
                productBountyEffects.Remove(key);
            }
            
            // Every table entry drops whether or not a bounty matched, and lootCount is
            // incremented first, so the first drop gets count 1.
            DropLoot(new(key, range), player, ++lootCount);
        }
    }

    /// <summary>
    ///  Needs to be after default drops, since it mutates <see cref="productBountyEffects"/>
    /// </summary>
    private void CreateLootDropsFromBounty(Player player, 
        Dictionary<string, List<BountyEffectRecord>> productBountyEffects, int lootCount)
    {
        foreach ((string key, List<BountyEffectRecord> productBountyEffect) in productBountyEffects)
        {
            RangeF range = GetAmountWithBountyEffects(productBountyEffect);
            
            // Starting from the default zero range, only flat bounties give a product outside the
            // table an amount; percentage bounties alone scale zero to zero, and the drop is
            // skipped.
            if (!range.IsDefault())
            {
                DropLoot(new(key, range), player, ++lootCount);
            }
        }
    }

    /// <summary>
    /// Groups the player's bounty effects by product resource key; several effects on one key share
    /// a list, in the order they were returned.
    /// </summary>
    private Dictionary<string, List<BountyEffectRecord>> GetProductBountyEffects(Player player)
    {
        var productBountyEffects = new Dictionary<string, List<BountyEffectRecord>>();

        List<BountyEffectRecord> playerBountyEffects = player.Effects.Get<BountyEffectRecord>();

        foreach (BountyEffectRecord playerBountyEffect in playerBountyEffects)
        {
            if (productBountyEffects.TryGetValue(playerBountyEffect.ProductDataResourceKey, out var bountyList))
            {
                bountyList.Add(playerBountyEffect);
                continue;
            }

            productBountyEffects.Add(playerBountyEffect.ProductDataResourceKey, new() { playerBountyEffect });
        }

        return productBountyEffects;
    }

    /// <summary>
    /// Flat bounties shift both ends first, and the summed percentage fractions then scale the
    /// shifted range. For example, 2 to 4 with a flat +1 and two 0.25 bounties becomes 3 to 5, plus
    /// a percentage part of 1.5 to 2.5.
    /// </summary>
    private RangeF GetAmountWithBountyEffects(List<BountyEffectRecord> bountyEffects, 
        RangeF currentDropAmount = default)
    {
        float bountyEffectValue = 0f;

        foreach (BountyEffectRecord bountyEffect in bountyEffects)
        {
            if (bountyEffect.ValueType == ValueType.Percentage)
            {
                bountyEffectValue += bountyEffect.Value;
                continue;
            }

            currentDropAmount.min += bountyEffect.Value;
            currentDropAmount.max += bountyEffect.Value;
        }

        // Effect count towards percentage bounty addition, thus cannot be mutated previously
        return currentDropAmount + new RangeF(currentDropAmount.min * bountyEffectValue, 
            currentDropAmount.max * bountyEffectValue);
    }

    /// <summary>
    /// Fills the typed fields from child components rather than casting the base ones as Initialize
    /// does, before base.ForceSetup runs.
    /// </summary>
    public override void ForceSetup()
    {
        actions = GetComponentInChildren<NPCActions>();
        movement = GetComponentInChildren<NPCMovement>();
        inventory = GetComponentInChildren<NPCInventory>();

        base.ForceSetup();
    }
}
