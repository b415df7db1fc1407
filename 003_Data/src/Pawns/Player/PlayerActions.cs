/*
 * Drives a player pawn's automatic and button-driven actions on each physics tick. OnFixedUpdate
 * gathers colliders in a sphere around the skin and splits them into interactables and hostile
 * attack targets. Interactables are filtered by Available and ordered by type priority. It then
 * interacts, ends interactions that fell out of range, and attacks the closest visible target when
 * the attack button is held or, with automatic actions, whenever one exists. Input callbacks
 * registered in Initialize set UsingTool, track the held select button, attach or release
 * selectables and cast or use abilities.
 */
using Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Repositories.AbilityRepository.Entities;
using Data.Repositories.NavMeshRepository.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.InputSystem;
using World.Kraken;
using Collider = UnityEngine.Collider;

namespace Pawns.Player
{
    [Serializable]
    public class PlayerActions : PawnActions
    {
        [Space]
        [SerializeField] private bool manualActions;
        /// <summary>
        /// When set, GetToolForTarget keeps the equipped tool instead of choosing one per target.
        /// </summary>
        [SerializeField] private bool manualToolSwitch;
        
        /// <summary>
        /// Seconds after an unfinished ability cast is released before a new cast may start.
        /// </summary>
        [SerializeField] private float abilityCastingCooldown;

        public bool ManualActions => manualActions;
        public bool ManualToolSwitch => manualToolSwitch;
        
        /// <summary>
        /// Reused overlap buffer: OverlapSphereNonAlloc fills at most its 20 slots, so further
        /// colliders in range go unseen that tick.
        /// </summary>
        private Collider[] _nearbyColliders = new Collider[20];
        /// <summary>
        /// Rebuilt every tick; after sorting, its first entry is what select acts on and what
        /// Interact treats first.
        /// </summary>
        private List<IInteractable> _nearbyInteractions = new ();
        /// <summary>
        /// Pairs an attackable with the specific collider found, so an attackable with several
        /// colliders can appear once per collider and each collider is distance-tested.
        /// </summary>
        private HashSet<(IAttackable Attackable, Collider Collider)> _nearbyTargets = new ();
        /// <summary>
        /// Pawn types never targeted; player pawns are excluded separately.
        /// </summary>
        private List<PawnType> _friendlyPawnTypes = new() { PawnType.Player, PawnType.Friend, PawnType.Neutral };
        
        private global::Player _player;
        private int _actionsLayerMask;
        
        private bool _holdingSelect;

        /// <summary>
        /// Time.time before which a new ability cast is refused.
        /// </summary>
        private float _castingAvailableTime;

        /// <summary>
        /// Per-type priority of nearby interactions, lower first, in the order Available lists the
        /// types it treats apart.
        /// </summary>
        private static Dictionary<Type, int> _actionSortingOrder = new()
        {
            { typeof(Construction), 0 },
            { typeof(RotatableHandle), 1 },
            { typeof(Pickup), 2 },
            { typeof(Mountable), 3 },
            { typeof(Refinery), 4 }
        };
        /// <summary>
        /// Selectables that stay with the pawn once selected (the pawn is then WithAttachment): the
        /// carried object and the mount.
        /// </summary>
        private static List<Type> _attachables = new() { typeof(MovableObject), typeof(Mountable) };
        
        /// <summary>
        /// True while the attack button is held; it forces an attack each tick even with no target.
        /// </summary>
        public bool UsingTool { get; set; }
        /// <summary>
        /// While true, an attack press also sets ComboAction.
        /// </summary>
        public bool AcceptingCombo { get; set; }
        public bool ComboAction { get; set; }

        /// <summary>
        /// InteractWithRefinery refuses refineries while this list holds any mount.
        /// </summary>
        public List<Mountable> NearbyMounts { get; } = new();

        /// <summary>
        /// Static, so it gates ability input for every player at once.
        /// </summary>
        public static bool AbilityEnabled { get; set; }

        public override void Initialize(Pawn pawn)
        {
            base.Initialize(pawn);

            _player = (global::Player) pawn;
            
            // One mask holding both layers, used for the overlap query and for the visibility
            // checks on handles and kraken legs.
            _actionsLayerMask = (int) AssetManager.I.Assets.Layers.interactable |
                                (int) AssetManager.I.Assets.Layers.attackable;
            
            ApplySettings();
            
            _player.Controls.AddListener("ButtonLeft", OnAttackAction);
            _player.Controls.AddListener("ButtonRight", OnSelectAction);
            _player.Controls.AddListener("ButtonDown", OnAbilityAction);
        }

        public void ApplySettings()
        {
            manualActions = SaveManager.I.Settings.ManualActionsEnabled;
            manualToolSwitch = SaveManager.I.Settings.ManualSwitchTool;
        }

        public override void OnFixedUpdate(float fixedDeltaTime)
        {
            // Dead, teleporting, busy, frozen or collider-disabled pawns skip the whole tick, so
            // the nearby lists and Interactions keep their previous contents.
            if (
                !Pawn.State.Alive ||
                Pawn.State.Teleporting ||
                Pawn.State.CombatBusy ||
                Pawn.State.Frozen ||
                !Pawn.Collider.enabled
            )
                return;

            _nearbyInteractions.Clear();
            _nearbyTargets.Clear();

            // Carrying or riding something, or owning no tool, disables attacking; target
            // collection is then skipped too.
            bool attackUnavailable = Pawn.State.WithAttachment || !Pawn.Inventory.HasAnyTool();

            HandleNearbyColliders(attackUnavailable);
            SortNearbyInteractions();

            // Interact runs before HandleInteractionExit, so interactables still in range stay,
            // while those missing from this tick's list get OnInteractionExit.
            Interact();
            HandleInteractionExit();

            if (attackUnavailable)
                return;

            (IAttackable Attackable, Collider Collider) closestTarget = GetClosestTarget();

            // A held attack button attacks even with a null target; otherwise automatic mode
            // attacks only when a target exists.
            if (UsingTool || (!ManualActions && closestTarget.Attackable != null))
                Attack(closestTarget.Attackable);
        }

        private void HandleNearbyColliders(bool attackUnavailable)
        {
            Transform t = Pawn.Skin.transform;

            // The sphere centre is the skin position plus InteractionBodyOffset converted from
            // skin-local to world space, so the offset turns and scales with the skin.
            int collidersCount = Physics.OverlapSphereNonAlloc(t.position + t.TransformVector(Pawn.Data.InteractionBodyOffset), Pawn.Data.InteractionRadius, _nearbyColliders, _actionsLayerMask);

            for (int i = 0; i < collidersCount; i++)
            {
                Collider col = _nearbyColliders[i];

                // Skips empty entries and the pawn's own attackable colliders.
                if (col == null || Pawn.Skin.AttackableCollidersContains(col))
                    continue;

                // Interactables on the collider's object or any parent are collected; the Contains
                // check stops duplicates when several colliders of one object overlap.
                foreach (IInteractable interactable in col.GetComponentsInParent<IInteractable>())
                    if (!_nearbyInteractions.Contains(interactable) && Available(interactable))
                        _nearbyInteractions.Add(interactable);

                if (attackUnavailable)
                    continue;
                
                IAttackable attackable = col.GetComponentInParent<IAttackable>();

                switch (attackable)
                {
                    case null:
                        continue;
                    // Skin targets are skipped when the skin has no pawn, belongs to any player,
                    // or its pawn type is Player, Friend or Neutral.
                    case PawnSkin pawnSkin when pawnSkin.Pawn == null || ((pawnSkin.Pawn is global::Player) || _friendlyPawnTypes.Contains(pawnSkin.Pawn.Data.Type)):
                        continue;
                }

                _nearbyTargets.Add((attackable, col));
            }
        }
        
        private void SortNearbyInteractions()
        {
            if (_nearbyInteractions.Count <= 0)
                return;
            
            // Lower values come first, and types missing from _actionSortingOrder get 100 and go
            // last; for example Pickup (2) precedes Mountable (3), which precedes an unlisted type
            // (100). List.Sort is not stable, so entries with equal values may swap.
            _nearbyInteractions.Sort((x, y) =>
            {
                Type xType = x.GetType();
                Type yType = y.GetType();
                
                int xSort = _actionSortingOrder.ContainsKey(xType) ? _actionSortingOrder[xType] : 100;
                int ySort = _actionSortingOrder.ContainsKey(yType) ? _actionSortingOrder[yType] : 100;
                
                return xSort.CompareTo(ySort);
            });
        }

        private void HandleInteractionExit()
        {
            // Walks backward because entries are removed while iterating.
            for (int i = Interactions.Count - 1; i >= 0; i--)
            {
                IInteractable interactable = Interactions[i];

                if (_nearbyInteractions.Contains(interactable) != false)
                    continue;
                
                interactable.OnInteractionExit(Pawn);
                Interactions.Remove(interactable);
            }
        }

        public void ExitNearbyInteractions()
        {
            // Ends every current interaction regardless of range.
            for (int i = Interactions.Count - 1; i >= 0; i--)
            {
                IInteractable interactable = Interactions[i];
                
                interactable.OnInteractionExit(Pawn);
                Interactions.Remove(interactable);
            }
        }
        
        public void ExitNearbyInteractionsExceptMountable()
        {
            for (int i = Interactions.Count - 1; i >= 0; i--)
            {
                IInteractable interactable = Interactions[i];

                // Mountables stay in Interactions and receive no exit call.
                if (interactable is Mountable)
                    continue;
                
                interactable.OnInteractionExit(Pawn);
                Interactions.Remove(interactable);
            }
        }

        private (IAttackable Attackable, Collider Collider) GetClosestTarget()
        {
            (IAttackable, Collider) result = (null, null);
                
            if (_nearbyTargets.Count <= 0)
                return result;
            
            Vector3 pawnPosition = Pawn.Skin.transform.position;

            float closestDistanceSqr = float.MaxValue;

            foreach ((IAttackable, Collider) target in _nearbyTargets)
            {
                // Distance is measured to the nearest point on the collider rather than its
                // centre, so a large collider counts as close when any part of it is near.
                Vector3 closestPoint = target.Item2.ClosestPoint(pawnPosition);
                
                float distanceSqr = (closestPoint - pawnPosition).sqrMagnitude;
                
                // The cheap distance test comes first, so the visibility checks run only for
                // candidates that would beat the current best.
                if (distanceSqr >= closestDistanceSqr)
                    continue;

                // A target needs a clear line to its closest point; a kraken leg gets a second
                // chance through a collider visibility check with the action layer mask.
                if (!Pawn.CanSee(closestPoint) && (target.Item1 is not KrakenLeg || !Pawn.CanSee(target.Item2, _actionsLayerMask)))
                    continue;

                closestDistanceSqr = distanceSqr;
                result = target;
            }

            return result;
        }

        private void Attack(IAttackable target)
        {
            ToolType toolType = GetToolForTarget(target);

            // The tool switches even when the attack below is then refused.
            if (toolType != Pawn.Inventory.EquippedToolType)
                Pawn.Inventory.EquipTool(toolType);
            
            if (!ActionAvailable ||
                Pawn.State.CombatBusy ||
                Pawn.State.WithAttachment ||
                Pawn.State.Teleporting ||
                Pawn.State.InteractiveMotion)
                return;
            
            // The cooldown is checked for the equipped tool type.
            if (Pawn.Combat.AttackHasCooldown(Pawn.Inventory.EquippedToolType))
                return;
            
            Pawn.Inventory.UseTool(Pawn.Inventory.EquippedToolType);
        }

        private ToolType GetToolForTarget(IAttackable target)
        {
            // Choice order: manual switching keeps the current tool, kraken legs and active combat
            // force the sword, resources ask for their own tool type, and anything else, including
            // a null target, keeps the equipped tool.
            if (ManualToolSwitch)
                return Pawn.Inventory.EquippedToolType;

            if (target is KrakenLeg)
                return ToolType.Sword;

            if (Pawn.Combat.Active)
                return ToolType.Sword;

            return target is Resource target_resource
                ? target_resource.ResourceData.ToolType
                : Pawn.Inventory.EquippedToolType;
        }
        
        private void OnAbilityAction(InputAction.CallbackContext context)
        {
            if (!AbilityEnabled)
                return;
            
            // On release, a set CastedAbility fires. Otherwise the cast is cancelled, and if
            // casting had begun the cooldown starts: with a cooldown of 0.5 and release at time
            // 10, new casts are blocked until 10.5.
            if (context.canceled)
            {
                if (Pawn.Combat.CastedAbility != null)
                {
                    Pawn.Combat.UseAbility(Pawn.Combat.CastedAbility);
                    return;
                }

                if (Pawn.Combat.AbilityInCasting)
                    _castingAvailableTime = Time.time + abilityCastingCooldown;
                
                Pawn.Combat.CancelCastingAbility();
                return;
            }

            if (Time.time < _castingAvailableTime)
                return;
            
            // HasAvailableAbility also supplies the ability used below.
            if (
                Pawn.State.WithAttachment ||
                Pawn.State.CombatBusy ||
                Pawn.State.InteractiveMotion ||
                Pawn.Movement.MovementType == MovementType.Swimming || 
                !Pawn.Combat.HasAvailableAbility(out IAbilityEntity ability)
            )
                return;

            // Every press that passes the checks, including the started phase, stops tool use,
            // ends pickup interactions and finishes the current action.
            UsingTool = false;
            
            ClearInteractions(typeof(Pickup));
            FinishCurrentAction();
            
            // Cast-type abilities start casting on performed and fire on release; other abilities
            // fire immediately on performed.
            if (context.performed && ability is ICastAbilityEntity)
            {
                Pawn.Combat.CastAbility(ability);
                return;
            }
            
            if (!context.performed)
                return;
            
            Pawn.Combat.UseAbility(ability);
        }

        private void OnAttackAction(InputAction.CallbackContext context)
        {
            // Any phase other than performed, including started and canceled, clears UsingTool.
            UsingTool = context.performed;

            if (context.performed && AcceptingCombo)
                ComboAction = true;
        }

        private void OnSelectAction(InputAction.CallbackContext context)
        {
            // Set before the combat check so the held state stays right while busy; Interact reads
            // it for constructions.
            _holdingSelect = context.performed;
            
            if (Pawn.State.CombatBusy)
                return;
            
            // Pressing select while attached releases the attachment instead of selecting
            // something new.
            if (Pawn.Attachment != null && context.performed)
            {
                Pawn.Attachment.Deselect();
                Pawn.Attachment = null;
                return;
            }
            
            // Only the highest-priority nearby interactable is considered; if it is not
            // selectable, nothing is selected even when a later entry is.
            if (context.phase != InputActionPhase.Performed ||
                _nearbyInteractions.FirstOrDefault() is not ISelectable selectable)
                return;

            UsingTool = false;

            selectable.Select(Pawn);

            // Exact type match, so subclasses of MovableObject or Mountable are selected but not
            // attached.
            if (_attachables.Contains(selectable.GetType()))
                Pawn.Attachment = selectable;
        }

        private void Interact()
        {
            if (Pawn.State.CombatBusy || Pawn.State.InteractiveMotion)
                return;
            
            // Every nearby interactable of exactly type Pickup is interacted with each tick, even
            // during active combat.
            foreach (IInteractable interactable in _nearbyInteractions.Where(interactable => interactable.GetType() == typeof(Pickup)))
                Interact(interactable);

            if (Pawn.State.CombatActive)
                return;

            // Only one non-pickup interactable, the first in sort order, is handled per tick.
            IInteractable firstInteractable = _nearbyInteractions.FirstOrDefault(interactable => interactable.GetType() != typeof(Pickup));

            if (firstInteractable == null)
                return;

            switch (firstInteractable)
            {
                case Construction construction:
                    Interact(construction);
                    
                    // Construction progresses while select is held, or on every tick in automatic
                    // mode.
                    if (_holdingSelect || !ManualActions)
                        construction.Construct(Pawn);
                break;
                default:
                    Interact(firstInteractable);
                    break;
            }
        }

        private bool Available(IInteractable interactable)
        {
            // Decides per type whether an interactable enters the nearby list; pickups always
            // qualify, and unlisted types need the pawn free of attachments.
            return interactable switch
            {
                Construction construction => InteractWithConstruction(construction),
                RotatableHandle handle => InteractWithRotatableHandle(handle),
                Pickup => true,
                Mountable mountable => InteractWithMountable(mountable),
                Refinery refinery => InteractWithRefinery(refinery),
                _ => InteractByDefault()
            };
        }
        
        private bool InteractWithConstruction(Construction construction)
        {
            // Requires an unfinished construction and the pawn within reach; the tolerance passed
            // is 0.65 * 0.65 = 0.4225.
            return !construction.Completed &&
                   Pawn.PositionReached(construction.Interactable.transform.position, 0.65f * 0.65f,
                       out _);
        }

        private bool InteractWithPortal(Portal portal)
        {
            return portal.Enabled &&
                   !Pawn.State.WithAttachment && 
                   !Pawn.State.CombatBusy;
        }
        
        private bool InteractWithRotatableHandle(RotatableHandle handle)
        {
            // The handle must be within its own DistanceError of its centre point, visible and not
            // returning, and the pawn must be unattached.
            return Pawn.PositionReached(handle.HandleCenterPoint.position, handle.DistanceError, out _) && 
                   !Pawn.State.WithAttachment && 
                   Pawn.CanSee(handle.InteractableCollider, _actionsLayerMask) &&
                   !handle.Returning;
        }
        
        private bool InteractWithMountable(Mountable mountable)
        {
            // Mounts that are already active are excluded.
            return InteractByDefault() && !mountable.Active;
        }
        
        private bool InteractWithRefinery(Refinery refinery)
        {
            return InteractByDefault() && Pawn.CanSee(refinery.transform.position, 280f) && NearbyMounts.Count == 0;
        }

        private bool InteractByDefault()
        {
            // Both the state flag and the Attachment reference must be clear.
            return !Pawn.State.WithAttachment && Pawn.Attachment == null;
        }
    }
}
