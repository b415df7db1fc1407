/*
 * Turns a level element into a one-time collectible whose state is saved by element index.
 * Initialize records the start poses of its pickup objects, may spawn a billboard and loads the
 * collected state, and a collected pickup fires onCompleted and hides. Interaction enter and exit
 * resize the active collider and show or release the player's billboard. Select calls
 * ExecutePickup, which grants the looked-up product, animates each pickup object, fires events and
 * effects, saves progress and scales the pickup out. Setup replays onComplete for collected
 * pickups whose Unlock target is still locked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rennotra.Achievements;
using Rennotra.Achievements.Commands;
using Rennotra.ProcessManagement;
using Managers;
using Managers.Effect;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class Pickup : LevelElement, ISetup, IExecutableElement, ISavableElement, Interfaces.IInteractable, Interfaces.ISelectable
{
    #region Serialize Fields
    [SerializeField]
    private int elementIndex;

    [Space]
    [SerializeField]
    private bool scaleInteractColliderOnEnter = true;

    [Space]
    [SerializeField]
    private ProductInfo product;

    [Space]
    [SerializeField]
    private GameObject opaqueObject;
    [SerializeField]
    private GameObject fadedObject;

    [Space]
    [SerializeField]
    private Transform[] pickupObjectPoints;
    [SerializeField]
    private PickupObject[] pickupObj;

    [Space]
    [SerializeField]
    private Optional<Transform> billboard;
    [SerializeField]
    private Optional<AssetReference> pickupUIOverride;
    [SerializeField]
    private Collider interactionInactiveCollider;
    [SerializeField]
    private Collider interactionActiveCollider;

    [Header("Effects")]
    [SerializeField]
    protected Optional<Effect[]> completeEffects;

    [SerializeField]
    private AnimationCurve appearCurve;

    [Header("Events")]
    [SerializeField]
    protected UnityEvent onPickup;
    [SerializeField]
    protected UnityEvent onComplete;
    [SerializeField]
    protected UnityEvent onCompleted;

    [SerializeField]
    private bool minimalHierarchy;
    [SerializeField]
    private PickupObject pickupObjectForMinimalHierarchy;

    /// <summary>
    /// Start world poses, one per non-null pickup object, in array order. ExecutePickup reads them
    /// by pickupObj index, so every pickupObj entry must be non-null for the two to line up.
    /// </summary>
    private readonly List<(Vector3 position, Quaternion rotation)> _startPosAndRot = new List<(Vector3 position, Quaternion rotation)>();

    private PickupBillboardController _pickupBillboardController;

    /// <summary>
    /// Loaded from save data in Initialize and set in ExecutePickup. It blocks a second pickup and
    /// makes OnEnable keep a collected pickup hidden.
    /// </summary>
    private bool _collected;
    /// <summary>
    /// Holds the delayed scale-out started after a pickup, so OnDisable and OnDestroy can stop it.
    /// </summary>
    private Coroutine _collectedTransition;

    /// <summary>
    /// Radii read from the two interaction colliders by CacheInteractColliderSizes. They stay 0 for
    /// colliders that are neither spheres nor capsules.
    /// </summary>
    private float _activeColliderSize;
    private float _inactiveColliderSize;

    /// <summary>
    /// Shared by the appear animation in OnEnable and the scale-out after a pickup; OnDisable and
    /// OnDestroy kill it.
    /// </summary>
    private readonly ProcessHandle _animationProcess = new ProcessHandle("Pickup/Animation");
    #endregion

    #region Properties
    public int ElementIndex => elementIndex;
	public ProductInfo Product => product;

    #endregion

    #region Functions - OnEnable
    public override void OnEnable()
    {
        // Enables that happen before Initialize are ignored.
        if (!Initialized) return;

        // A collected pickup turns itself back off here, but the rest of the method still runs.
        gameObject.SetActive(!_collected);

        // Scales from zero to full size over 0.3 seconds along appearCurve.
        var animate = new TransitionLocalScale(
                transform,
                .3f,
                Vector3.zero,
                Vector3.one,
                appearCurve
            ).GetTransition();

        ProcessManager.Run(_animationProcess, animate);

        // Registers with the level again on each enable after initialization.
        Level.AddLevelElement(this);
    }

    #endregion

    #region Functions - OnDestroy
    protected virtual void OnDestroy()
    {
        if (!Initialized) return;

        // Stops the pending scale-out and the animation process for this pickup.
        CoroutineExt.Stop(ref _collectedTransition, this);
        ProcessManager.Kill(_animationProcess);
    }

    #endregion

    #region Function - OnDisable
    public override void OnDisable()
    {
        base.OnDisable();

        // base.OnDisable runs even before initialization; only the cleanup below needs
        // Initialized.
        if (!Initialized) return;

        CoroutineExt.Stop(ref _collectedTransition, this);
        ProcessManager.Kill(_animationProcess);
    }
    #endregion

    #region Functions - SetElement
    public void SetElementIndex(int index)
    {
        elementIndex = index;
    }

    #endregion

    #region Function - Initialize
    public override void Initialize(Level level, Action onInitialized = null)
    {
		base.Initialize(level, onInitialized);

        // With a minimal hierarchy, the single assigned object replaces the whole array before
        // start poses are recorded.
        if (minimalHierarchy)
        {
            pickupObj = new []{ pickupObjectForMinimalHierarchy };
        }

        foreach (var pickup in pickupObj)
        {
            if (pickup == null) continue;

            // World-space pose, restored to each object before and after its pickup animation.
            _startPosAndRot.Add((pickup.transform.position, pickup.transform.rotation));
        }

        if (billboard.Enabled)
        {
            // The controller is parented to the billboard transform, or to this pickup when none
            // is set, and gets the same onInitialized callback as the base.
            _pickupBillboardController = Instantiate(AssetManager.I.Assets.PickupBillboardController, billboard.Value != null ? billboard.Value : transform);
            _pickupBillboardController.Initialize(this, onInitialized, pickupUIOverride.Enabled ? pickupUIOverride.Value : null);
        }

        // Save entries are keyed by elementIndex, so two pickups with the same index share one
        // collected state.
        var pickupSaveData = SaveManager.I.CurrentLevel.GetPickupSaveData(ElementIndex);

        _collected = pickupSaveData.Completed;

		if (fadedObject)
			fadedObject.SetActive(false);

        if (_collected)
        {
            //for completed pickups we call the event immediately

            try
            {
                // A failing listener is only logged, so the pickup still deactivates below.
                onCompleted.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Pickup's OnCompleted event is broken ({level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
            }

            // Returning here skips the collider setup, since a collected pickup stays hidden.
            gameObject.SetActive(false);

            return;
        }

        if (scaleInteractColliderOnEnter)
        {
            // Enables the active collider and shrinks it to the inactive radius.
            CacheInteractColliderSizes();
        }
        else
        {
            // Without scaling, only the inactive collider is enabled for interactions.
            interactionInactiveCollider.enabled = true;
            interactionActiveCollider.enabled = false;
        }
    }

    public void SetRemotes(ResourcePickupData remoteData)
    {
        // Changes the amount that ExecutePickup later grants and shows.
        product.amount = remoteData.Amount;
    }

    public void Setup()
    {
        ValidateCompletion();
    }

    #endregion

    #region Interactions
    public void OnInteractionEnter(Pawn pawn)
    {
        if (scaleInteractColliderOnEnter)
        {
            // Grows the active collider to its own radius while a pawn is inside; exit restores
            // the inactive radius.
            SetColliderSize(_activeColliderSize);
        }

        if (_pickupBillboardController == null) return;

        if (pawn is not Player player) return;

        // Billboards appear only for players with physics enabled, while exit releases them
        // without this check.
        if (!player.PhysicsEnabled) return;

        _pickupBillboardController.GetEntity(player);
    }

    public void OnInteractionStay(Pawn pawn)
    {

    }

	public void OnInteractionExit(Pawn pawn)
    {
        if (scaleInteractColliderOnEnter)
        {
            SetColliderSize(_inactiveColliderSize);
        }

        if (_pickupBillboardController == null) return;

        if (pawn is not Player player) return;

        SoundManager.I.PopUpHide();
        _pickupBillboardController.ReleaseBillboardEntity(player, true);
    }

    private void CacheInteractColliderSizes()
    {
        interactionActiveCollider.enabled = true;
        interactionInactiveCollider.enabled = false;

        // Example: an inactive sphere of radius 1 and an active sphere of radius 2 cache 1 and 2.
        // The active collider is then set to 1, grows to 2 on enter and returns to 1 on exit.
        // Other collider types keep the previously cached value.
        _inactiveColliderSize = interactionInactiveCollider switch
        {
            SphereCollider sphereCollider => sphereCollider.radius,
            CapsuleCollider capsuleCollider => capsuleCollider.radius,
            _ => _inactiveColliderSize
        };

        _activeColliderSize = interactionActiveCollider switch
        {
            SphereCollider sphereCollider => sphereCollider.radius,
            CapsuleCollider capsuleCollider => capsuleCollider.radius,
            _ => _activeColliderSize
        };

        SetColliderSize(_inactiveColliderSize);
    }

    private void SetColliderSize(float radius)
    {
        // Only the active collider is resized, and other collider types are left unchanged.
        switch (interactionActiveCollider)
        {
            case SphereCollider sphereCollider:
                sphereCollider.radius = radius;
                break;
            case CapsuleCollider capsuleCollider:
                capsuleCollider.radius = radius;
                break;
        }
    }

    #endregion

    #region Functions - Select
    public void Select(Pawn pawn)
    {
        // Selecting runs the pickup at once.
        ExecutePickup(pawn);
    }

    public void Deselect()
    {

    }

	#endregion

	#region Function - Pickup
	public virtual void ExecutePickup(Pawn pawn)
	{	
        // Non-player pawns are ignored. _collected is set before any asynchronous work, so
        // repeated selection grants nothing twice.
        if (pawn is not Player) return;
        if (_collected) return;

		_collected = true;

        SoundManager.I.GibStack();

        if (_pickupBillboardController)
        {
            _pickupBillboardController.ReleaseAll(true);
        }

        // Destination for thrown objects: the skin's center point when a skin is set, otherwise
        // the pawn's own transform.
        Transform targetPoint = pawn.SkinSet ? pawn.Skin.CenterPoint : pawn.transform;

        // Captured now, so OnAdd grants the amount present at pickup time.
        int amount = product.amount;

        // With no key, OnAdd runs at once with null data. Nothing is granted and no pop-up
        // appears, but objects are still thrown and events still fire.
        if (string.IsNullOrEmpty(product.productKey))
            OnAdd(null);
        else
            AssetData.GetProductData(product.productKey, AssetData.GetType(product.productKey), OnAdd);

        // Raised right after the lookup is requested, so it may come before OnAdd if the lookup
        // finishes later.
        EventManager.Events.OnPickUpExecuted.Invoke(this);

        void OnAdd(ProductData productData)
        {
            // Zero or negative amounts grant nothing, though objects still animate and events
            // still fire.
            if (amount > 0 && productData)
            {
                if (productData.ResourceData)
                {
                    SaveManager.I.Resources.AddResource(productData.ResourceData.Type, amount);
                }
                if (productData.ToolData)
                {
                    SaveManager.I.Items.GetToolHighestLevel(productData.ToolData.Type, currentToolData =>
                    {
                        // Unlock is told whether the new tool is at least as high as the best
                        // owned one. With an owned level of 2, a new level of 2 or 3 gives true
                        // and a new level of 1 gives false; with no owned tool it is true.
                        bool isHigherLevel = true;
                        if (currentToolData)
                        {
                            isHigherLevel = productData.ToolData.Level >= currentToolData.Level;                          
                        }

                        SaveManager.I.Items.UnlockTool(productData.ToolData.name, productData.ToolData.Type, isHigherLevel);
                    });
                }
                if (productData.ArmorData)
                {
                    // Same rule as for tools, applied to armor levels.
                    SaveManager.I.Items.GetArmorHighestLevel(productData.ArmorData.Type, currentArmorData =>
                    {
                        bool isHigherLevel = true;

                        if (currentArmorData)
                        {
                            isHigherLevel = productData.ArmorData.Level >= currentArmorData.Level;
                        }

                        SaveManager.I.Items.UnlockArmor(productData.ArmorData.name, productData.ArmorData.Type, isHigherLevel);
                    });
                }
            }

            int count = 0;
            // Each object is reset to its start pose and re-initialized before animating.
            for (int i = pickupObj.Length - 1; i >= 0; i--)
            {
                Vector3 position = this._startPosAndRot[i].position;
                Quaternion rotation = this._startPosAndRot[i].rotation;

                PickupObject pickupObject = pickupObj[i];

                pickupObject.transform.SetPositionAndRotation(position, rotation);
                pickupObject.Initialize(Level);

                // Resource products fly into this pickup; anything else is thrown and then flies
                // to the pawn.
                if (productData && productData.ResourceData)
                {
                    // The steps below run in each object's own callback. With three pickup
                    // objects, onPickup, onComplete and onCompleted fire three times and the
                    // achievement gains 3. With no objects, they never fire.
                    pickupObject.Animate(transform, rotation, Vector3.zero, .25f, callback: () =>
                    {
                        SoundManager.I.GibDrop(gameObject, productData.ResourceData.Type, product.amount);

                        // Each event has its own try, so one failing listener does not stop the
                        // later events, effects or cleanup.
                        try
                        {
                            onPickup.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Pickup's OnPickup event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                        }

						if (completeEffects.Enabled)
						{
							var effect = completeEffects.Value;

							var effectSettings = new EffectSettings(transform.position, transform.rotation, parent: transform.parent);
							var effectBuilder = new EffectBuilder(effect, effectSettings);

							EffectManager.Spawn(effectBuilder);
						}

                        try
                        {
                            onComplete.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Pickup's OnComplete event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                        }

						try
                        {
                            onCompleted.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Pickup's OnCompleted event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                        }

                        // Achievement progress is skipped while the achievement manager is not
                        // initialized.
                        if (VALLALIO.Achievements.AchievementManager.I.Initialized)
                            new UpdateAchievementValueCommand(VALLALIO.Achievements.AchievementManager.I.System,
                                new UpdateAchievementValueRequest("ResourcePickupPickedUp", 1f)).Execute();

                        // The object is hidden and put back at its start pose.
                        pickupObject.gameObject.SetActive(false);

                        pickupObject.transform.SetPositionAndRotation(position, rotation);

                        count++;
                    });
                }
                else
                {
                    // Direction mostly along local up, from local (x, 3, z) with x and z in [-1,
                    // 1]. For example, (1, 3, 0) normalizes to about (0.32, 0.95, 0), which is
                    // then scaled to speed 12.
                    Vector3 dir = (transform.TransformVector(new Vector3(UnityEngine.Random.Range(-1f, 1f), 3, UnityEngine.Random.Range(-1f, 1f)))).normalized;
                    pickupObject.Throw(dir * 12f, UnityEngine.Random.rotation.eulerAngles * 1.5f, 0, 0, .6f, () =>
                    {
                        // After the throw, the object flies to targetPoint in 0.25 seconds on an
                        // ease-in curve.
                        pickupObject.Animate(targetPoint, .25f, Curves.easeIn, callback: () =>
                        {
                            if (productData)
                            {
                                if (productData.ToolData)
                                {
                                    SaveManager.I.Items.GetToolHighestLevel(productData.ToolData.Type, currentToolData =>
                                    {
                                        bool isHigherLevel = true;
                                        if (currentToolData)
                                        {
                                            isHigherLevel = productData.ToolData.Level >= currentToolData.Level;
                                        }
                                        // Only a tool at least as high as the best owned one is
                                        // set and equipped on every player in the current level.
                                        if (isHigherLevel)
                                        {
                                            LevelManager.I.CurrentLevel.Players.ForEach(playerPawn =>
                                            playerPawn.Inventory.SetTool(productData.ToolData, tool =>
                                            {
                                                pawn.Health.SetFullHealth();                                            
                                                playerPawn.Inventory.EquipTool(tool.ToolData.Type);

                                            }));
                                        }
                                    });
                                }
                                if (productData.ArmorData)
                                {
                                    SaveManager.I.Items.GetArmorHighestLevel(productData.ArmorData.Type, currentArmorData =>
                                    {
                                        bool isHigherLevel = true;
                                        if (currentArmorData)
                                        {
                                            isHigherLevel = productData.ArmorData.Level >= currentArmorData.Level;
                                        }
                                        // Same level check for armor: each player gets the armor
                                        // and is healed to full.
                                        if (isHigherLevel)
                                        {
                                            LevelManager.I.CurrentLevel.Players.ForEach(playerPawn =>
                                            playerPawn.Inventory.SetArmor(productData.ArmorData, armor =>
                                            {
                                                playerPawn.Health.SetFullHealth();                                            
                                            }));
                                        }
                                    });
                                }
                            }

                            try
                            {
                                onPickup.Invoke();
                            }
                            catch (Exception e)
                            {
                                Debug.LogError($"Pickup's OnPickup event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                            }

                            if (completeEffects.Enabled)
                            {
                                var effect = completeEffects.Value;

                                var effectSettings = new EffectSettings(transform.position, transform.rotation, parent: transform.parent);

                                var effectBuilder = new EffectBuilder(effect, effectSettings);

                                EffectManager.Spawn(effectBuilder);
                            }

							try
                            {
                                onComplete.Invoke();
							}
                            catch (Exception e)
                            {
                                Debug.LogError($"Pickup's OnComplete event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                            }

                            try
                            {
                                onCompleted.Invoke();
                            }
                            catch (Exception e)
                            {
                                Debug.LogError($"Pickup's OnCompleted event is broken ({Level.gameObject.name} - {gameObject.name}). Exception: {e}", gameObject);
                            }

                            pickupObject.gameObject.SetActive(false);
                            pickupObject.transform.SetPositionAndRotation(position, rotation);

                            count++;
                        });
                    });
                }
            }

            // Default pop-up text, for example "+5" for an amount of 5.
            string infoText = $"+{product.amount}";

            if (productData)
            {
                if (productData.ToolData)
                {
                    // Tools show their sprite instead of the number, one unit above the pickup,
                    // once the sprite asset has loaded.
                    productData.ToolData.GetToolSpriteAsset(spriteAsset =>
                    {
                        infoText = $"+<sprite=\"{spriteAsset.name}\" index=0>";

                        if (pawn is Player p)
                            Level.SpawnWorldPopup(infoText, transform.position + Vector3.up * 1f, p.CameraController.Rotation, p.CameraController.gameObject.layer, p);
                    });
                }
                else if (!productData.ResourceData)
                {
                    // Products that are neither tools nor resources show the numeric text.
                    if (pawn is Player p)
                        Level.SpawnWorldPopup(infoText, transform.position + Vector3.up * 1f, p.CameraController.Rotation, p.CameraController.gameObject.layer, p);
                }

                if (productData.ResourceData)
                {
                    if (pawn is Player playerPawn)
                    {
                        // Resources get no text pop-up; they are handed to the player as a reward
                        // of product.amount from this position.
                        playerPawn.Reward(new ResourceInfo[] {new(productData.ResourceData.Type, product.amount)},
                            false,
                            1f,
                            transform.position,
                            transform.up * 10);
                    }
                }
            }

            // Saves the collected flag with 0 as the third argument, then refreshes the level's
            // progress and the cached progress.
            SaveManager.I.CurrentLevel.SetPickupSaveData(elementIndex, _collected, 0);
            SaveManager.I.CurrentLevel.ProgressPercentage = Level.GetCurrentProgressPercentage();
			SaveDataCache.I.UpdateCacheProgress();

            if (!_collected) return;

            AnimationCurve linearCurve = AnimationCurve.Linear(0,0,1,1);

            System.Collections.IEnumerator animateOut() => new TransitionLocalScale(
                transform,
                .15f,
                Vector3.one,
                Vector3.zero,
                linearCurve
            ).GetTransition();

            // After 0.85 seconds, the pickup shrinks linearly to nothing over 0.15 seconds and
            // then deactivates.
            _collectedTransition = LevelManager.I.StartDelayed(() => ProcessManager.Run(_animationProcess, animateOut(), () => gameObject.SetActive(false)), .85f);

			// Writes the collected state again, this time without the third argument.
			SaveManager.I.CurrentLevel.SetPickupSaveData(elementIndex, true);
        }
    }

    #endregion

    #region Function - Validate Completion

    private void ValidateCompletion()
    {
        // Uncollected pickups have nothing to replay.
        if (!_collected) return;

        //at this point we need to call the needed GameObject activations
        if (onComplete == null) return;
        // Scans persistent listeners from last to first for one named "Unlock" whose target is a
        // Construction that is not yet unlocked.
        for (int i = onComplete.GetPersistentEventCount() - 1; i >= 0; i--)
        {
            if (onComplete.GetPersistentMethodName(i) != "Unlock") continue;

            var construction = onComplete.GetPersistentTarget(i) as Construction;
            if (construction == null || construction.Unlocked) continue;

            Debug.Log($"Called OnComplete event event on {gameObject.name} ({construction.Unlocked})", gameObject);
            // Invokes the whole event, so every listener runs again, not only Unlock; the break
            // limits it to once.
            onComplete.Invoke();

            break;
        }
    }

    #endregion

    #region Gizmos
    private void OnDrawGizmos()
    {
        // Red while the active collider is enabled, green otherwise.
        Gizmos.color = interactionActiveCollider.enabled ? Color.red : Color.green;
    }

    #endregion

    #region Functions - SetPickUpObjects
    public void SetPickUpObjects(ResourceData resourceData)
    {
        // Sets the product key, so the next pickup looks up this resource's product.
        product.productKey = resourceData.Key;
    }
    #endregion
}
