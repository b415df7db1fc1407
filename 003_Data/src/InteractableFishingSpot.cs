/*
 * Runs a fishing spot that one player at a time selects. The player is walked into place, the
 * fishing minigame screen opens, and a rod is handed over, and each minigame win throws a fish gib
 * back to the player. Initialize loads fish entities and subscribes OnPause to game pause. Players
 * in range get billboard entities while the spot is free. Select claims the spot in _player and
 * starts MovePlayer, which wires the screen's events to this class. OnPause (also used on death)
 * and StopFishing undo those changes in order and free the spot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Data.Repositories.FishRepository;
using Data.Repositories.FishRepository.Entities;
using Environment.FX;
using Rennotra.ProcessManagement;
using Interfaces;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.Rendering;

public class InteractableFishingSpot : LevelElement, IInteractable, ISelectable
{
    /// <summary>
    /// The gib spawns pickupSpawnHeight above lineEndPosition along its up axis and is thrown for
    /// throwDuration seconds. It then flies into the player over flyInDuration seconds.
    /// </summary>
    [Header("Gib")]
    [SerializeField] private float pickupSpawnHeight = 0.5f;
    [SerializeField] private float throwForce = 12f;
    [SerializeField] private float throwTorque = 2f;
    [SerializeField] private float throwDuration = 0.6f;
    [SerializeField] private float flyInDuration = 0.25f;
    
    /// <summary>
    /// Seconds SetFishingRodProcess waits after the rod arrives before triggering StartFishing and
    /// throwing the line.
    /// </summary>
    [Header("Fishing rod")]
    [SerializeField] private float fishingRodDelay = 0.5f;
    
    #region SERIALIZED_FIELDS
    
    /// <summary>
    /// Each record's Id is looked up in the fishing repository during Initialize, and every entity
    /// returned is added to _fishEntities, which is handed to the fishing screen.
    /// </summary>
    [SerializeField] private FishingRecord[] fishRecords;
    
    /// <summary>
    /// cameraPosition anchors the fishing camera override. standPosition is where MovePlayer walks
    /// the player, and lookPosition is moved toward for one frame afterwards. lineEndPosition is
    /// the rod's throw target and the base for gib spawning.
    /// </summary>
    [SerializeField] private Transform cameraPosition;
    [SerializeField] private Transform lookPosition;
    [SerializeField] private Transform standPosition;
    [SerializeField] private Transform lineEndPosition;
    
    /// <summary>
    /// When billboard is not enabled, SetBillboard leaves genericBillboardController uninitialized.
    /// </summary>
    [SerializeField] private Optional<Transform> billboard;
       
    [SerializeField] private GenericBillboardController genericBillboardController;

    /// <summary>
    /// fishingRod is given to the inventory once the screen opens. throwDirection is in this
    /// object's local space and is converted to world space in GibSpawn.
    /// </summary>
    [SerializeField] private ToolData fishingRod;
    [SerializeField] private Vector3 throwDirection;
    
    
    #endregion

    /// <summary>
    /// Gets the fishing screen's StartMiniGame when the screen opens and is invoked when the rod's
    /// line lands; StopFishing removes the handler.
    /// </summary>
    private event Action OnStartMinigame;
    
    private readonly List<IFishingEntity> _fishEntities = new List<IFishingEntity>();
    /// <summary>
    /// Players inside the interaction area, each held once, who receive billboard entities while
    /// nobody is fishing here.
    /// </summary>
    private readonly HashSet<Player> _playersInRange = new HashSet<Player>();
    /// <summary>
    /// Named handles for the walk and rod-delay coroutines, so OnPause, OnDestroy and StopFishing
    /// can kill them by handle.
    /// </summary>
    private readonly ProcessHandle _moveProcess = new ProcessHandle(nameof(InteractableFishingSpot) + "/Movement");
    private readonly ProcessHandle _delayProcess = new ProcessHandle(nameof(InteractableFishingSpot) + "/Delay");

    private ProcessManager _processManager;
    /// <summary>
    /// The player currently fishing; while it is set, Select and OnInteractionEnter ignore everyone
    /// else.
    /// </summary>
    private Player _player;

    /// <summary>
    /// The rod whose LineThrown event was subscribed, kept so StopFishing can unsubscribe from that
    /// exact instance.
    /// </summary>
    private FishingRodTool _playerFishingRod;
    
    #region MONOBEHAVIOUR_METHODS

    private void OnDestroy()
    {
        _processManager.Kill(_moveProcess);
        _processManager.Kill(_delayProcess);
    }

    /// <summary>
    /// Ends a session on game pause, on the player's death, or when the walk stalls. It kills both
    /// processes and restores what Select and MovePlayer changed: attackable colliders, the
    /// collider, physics, the free-look camera, hidable HUD content and controls. It then lets
    /// StopFishing release the spot.
    /// </summary>
    private void OnPause()
    {
        _processManager.Kill(_moveProcess);
        _processManager.Kill(_delayProcess);
        
        // With no player fishing, only the processes are stopped and StopFishing is not reached.
        if(!_player) return;

        var skin = _player.Skin;

        if (skin)
        {
            skin.ToggleAttackableColliders(true);
            // CancelFishing returns the skin's animator out of the fishing animation.
            skin.Animator.SetTrigger(AnimHash.CancelFishing);
        }
        
        _player.Collider.enabled = true;
        _player.TogglePhysics(true);
        // Removed here and again in StopFishing, so either path leaves no death listener behind.
        _player.OnDeathEvent.RemoveListener(OnDeath);
        _player.CameraController.SetCamera(PlayerCameraType.FreeLook);
        _player.PlayerCanvas.HidableContent.Show();
        _player.Controls.Enable();

        StopFishing();
    }

    #endregion
    
    #region PUBLIC_METHODS
    
    public override void Initialize(Level level, Action onInitialized = null)
    {
        // The base initialization runs first, so Level is set before gibs are spawned with it.
        base.Initialize(level, onInitialized);
        
        _processManager = AssetManager.I.ProcessManager;

        SetBillboard();

        // Repository lookups report through callbacks, so entries are added as each callback runs
        // and may arrive after Initialize returns.
        foreach (var record in fishRecords)
        {
            AssetManager.I.Assets.FishingRepository.Get(record.Id, fishEntity =>
            {
                _fishEntities.Add(fishEntity);
            });
        }
        
        // Any game pause ends an active fishing session through OnPause.
        EventManager.Events.OnGamePaused.AddListener(OnPause);
    }
    
    #endregion

    #region SERIALIZED_METHODS

    private void SetBillboard()
    {
        if(!billboard.Enabled) return;
        
        genericBillboardController.Initialize();
    }

    #endregion

    #region INTERFACE_METHODS

    /// <summary>
    /// Ignores non-players and any entry while the spot is occupied; otherwise a player is added
    /// once and gets a billboard entity.
    /// </summary>
    public void OnInteractionEnter(Pawn pawn)
    {
        if(pawn is not Player player) return;
        if(_player != null) return;
        if(_playersInRange.Contains(player)) return;

        _playersInRange.Add(player);
        genericBillboardController.GetEntity(player);
    }

    public void OnInteractionStay(Pawn pawn) { }

    public void OnInteractionExit(Pawn pawn)
    {
        // Without a billboard controller, the exit is ignored and the set is left unchanged.
        if (!genericBillboardController) return;
        if(pawn is not Player player) return;
        // Only players added by OnInteractionEnter are removed and have their billboard released.
        if(!_playersInRange.Contains(player)) return;

        _playersInRange.Remove(player);
        genericBillboardController.ReleaseBillboardEntity(player);
    }

    public void Select(Pawn pawn)
    {
        // Selection is refused while another player holds the spot.
        if(_player != null) return;
        if(pawn is not Player player) return;
        
        // The player is assigned before the screen check because the check reads through _player.
        // If any screen is open or loading, the claim is cleared again and nothing else changes.
        _player = player;

        if(_player.PlayerCanvas.Screens.IsAnyScreenOpened() || _player.PlayerCanvas.Screens.ScreenLoading) 
        {
            _player = null;
            return;
        }

        // Billboards are hidden for everyone in range during the session; StopFishing requests
        // them back.
        foreach (var p in _playersInRange)
        {
            genericBillboardController.ReleaseBillboardEntity(p);
        }

        // The death listener routes to OnPause, so dying mid-session restores the player.
        _player.OnDeathEvent.AddListener(OnDeath);
        _player.Controls.Disable();
        _player.Controls.ResetActions();

        // Attackable colliders stay off until OnPause turns them back on.
        _player.Skin.ToggleAttackableColliders(false);
        _player.CameraController.CameraOverride(PlayerCameraType.Fishing, cameraPosition);
        _player.CameraController.SetCamera(PlayerCameraType.Fishing);

        // Running on _moveProcess lets OnPause and OnDestroy kill the walk.
        _processManager.Run(_moveProcess, MovePlayer(_player));
    }
    
    public void Deselect() { }

    #endregion
    /// <summary>
    /// The attack type is ignored; any death ends the session the same way.
    /// </summary>
    private void OnDeath(AttackType type)
    {
        OnPause();
    }
    
    #region COROUTINES
    
    /// <summary>
    /// Hides the held tool, walks the player to standPosition, turns them toward lookPosition, then
    /// opens the minigame screen and wires its events.
    /// </summary>
    private IEnumerator MovePlayer(Player player)
    {
        if (player.Inventory.Tool)
        {
            player.Inventory.Tool.Toggle(false);
        }

        _player.Actions.UsingTool = false;
       
        genericBillboardController.ReleaseBillboardEntity(player);
        
        // The collider stays off during the session; OnPause re-enables it.
        player.Collider.enabled = false;

        var targetPostion = standPosition.position;

        var distance = (targetPostion - player.Movement.transform.position).magnitude;

        var time = 0f;
        
        // Steers toward standPosition each frame until within 0.1 units. Once the accumulated time
        // reaches one second without arriving, OnPause is called; with 1/60 s frames that happens
        // after about 60 frames.
        while (distance > 0.1f)
        {
            player.Movement.MoveToPoint(targetPostion);
            yield return null;

            time += Time.deltaTime;
            distance = (targetPostion - player.Movement.transform.position).magnitude;

            if (time >= 1f)
            {
                OnPause();
            }
        }
        
        // A single MoveToPoint toward lookPosition, one frame before physics is switched off,
        // turns the player to face the water.
        player.Movement.MoveToPoint(lookPosition.position);
        yield return null;
        
        player.TogglePhysics(false);
        EventManager.Events.OnPlayerFishing.Invoke(player);
        // A CancelFishing trigger left from an earlier OnPause is cleared so it cannot fire during
        // this session.
        player.Skin.Animator.ResetTrigger(AnimHash.CancelFishing);
        // The callback runs after the screen opens. It subscribes the handlers StopFishing
        // removes, passes the fish list, and gives the rod with SetFishingRod as the inventory's
        // callback.
        player.PlayerCanvas.Screens.Open(PlayerScreenType.FishingMiniGame, true, null,
            () =>
            {
                OnStartMinigame += player.PlayerCanvas.Screens.FishingScreen.StartMiniGame;
                player.PlayerCanvas.Screens.FishingScreen.OnClosed.AddListener(StopFishing);
                player.PlayerCanvas.Screens.FishingScreen.OnMinigameWinEvent += GibSpawn;
                player.PlayerCanvas.Screens.FishingScreen.OnRestartMinigame += RestartMinigame;
                player.PlayerCanvas.Screens.FishingScreen.SetFishes(_fishEntities.ToArray());
                player.Inventory.SetTool(fishingRod, SetFishingRod); 
            });
    }

    /// <summary>
    /// Only FishingRodTool instances proceed. The wait runs on _delayProcess so StopFishing and
    /// OnPause can cancel it, and afterwards the step quits if the game is paused or the spot was
    /// released.
    /// </summary>
    private void SetFishingRod(Tool tool)
    {
        if(tool is not FishingRodTool fishingRod) return;

        _processManager.Run(_delayProcess, SetFishingRodProcess());
        
        IEnumerator SetFishingRodProcess()
        {
            yield return new WaitForSeconds(fishingRodDelay);
            
            if(GameManager.I.paused) yield break;
            if(!_player) yield break;
            
            if (_player.Skin)
            {
                _player.Skin.Animator.SetTrigger(AnimHash.StartFishing);
            }
            
            // Stored before subscribing so StopFishing can unsubscribe from this rod.
            _playerFishingRod = fishingRod;
            _player.Inventory.EquipTool(ToolType.FishingRod);
            
            // A landed line leads to StartMinigame, then OnStartMinigame, then the screen's
            // StartMiniGame.
            fishingRod.LineThrown += StartMinigame;
            fishingRod.DisableLineRenderer();
            fishingRod.ThrowAnimation(lineEndPosition);
        }
    }

    /// <summary>
    /// Rethrows to lineEndPosition with whatever rod the inventory now holds. The LineThrown
    /// subscription made in SetFishingRodProcess is still in place.
    /// </summary>
    private void RestartMinigame()
    {
        if(_player.Inventory.Tool is not FishingRodTool fishingRod) return;
        fishingRod.ThrowAnimation(lineEndPosition);
    }

    /// <summary>
    /// Relays the rod's LineThrown to the screen handler added in MovePlayer.
    /// </summary>
    private void StartMinigame()
    {
        OnStartMinigame.Invoke();
    }

    /// <summary>
    /// Called from the screen's OnClosed and from OnPause. It cancels the rod delay, unsubscribes
    /// the rod and restores billboards. Only when a player is set does it unwire screen events,
    /// re-equip the axe and free the spot.
    /// </summary>
    private void StopFishing()
    {
        _processManager.Kill(_delayProcess);
        
        if (_playerFishingRod != null)
        {
            _playerFishingRod.LineThrown -= StartMinigame;
        }
        
        foreach (var player in _playersInRange)
        {
            // Entries can be destroyed Unity objects, which compare equal to null and are skipped.
            if(player == null) continue;
            genericBillboardController.GetEntity(player);
        }

        if(!_player) return;
        
        // Screen unsubscription is skipped if the fishing screen no longer exists.
        if (_player.PlayerCanvas.Screens.FishingScreen)
        {
            _player.PlayerCanvas.Screens.FishingScreen.OnMinigameWinEvent -= GibSpawn;
            OnStartMinigame -= _player.PlayerCanvas.Screens.FishingScreen.StartMiniGame;
            _player.PlayerCanvas.Screens.FishingScreen.OnRestartMinigame -= RestartMinigame;
            _player.PlayerCanvas.Screens.FishingScreen.OnClosed.RemoveListener(StopFishing);
        }
        
        _player.OnDeathEvent.RemoveListener(OnDeath);
        _player.Inventory.EquipTool(ToolType.Axe, true);

        _playerFishingRod = null;
        // Clearing _player reopens the spot to Select and OnInteractionEnter.
        _player = null;
    }
    
    /// <summary>
    /// Runs on each minigame win. It loads the fish's gib asset, spawns a pooled copy above the
    /// line end and throws it. When the throw ends, the gib flies into the player's center and is
    /// returned to the pool.
    /// </summary>
    private void GibSpawn(IFishingEntity fishingEntity)
    {
        if(!_player || !_player.SkinSet) return;

        AssetManager.LoadAsset<PickupObject>(fishingEntity.FishGibReference, (PickupObject gib) =>
        {
            var fishGib = gib;
            
            // The asset may finish loading after the session ended, so the player is checked again
            // inside the callback.
            if (_player == null || _player.Skin == null) return;
            // The target is captured once, so the flight ends where the player's center was at
            // spawn time.
            var targetPoint = _player.Skin.CenterPoint;

            // A GibScaleFactor of 1.5 gives a uniform scale of (1.5, 1.5, 1.5).
            var pickupScaling = Vector3.one * fishingEntity.GibScaleFactor;
            // With the line end at (0, 0, 0), its up axis (0, 1, 0) and a height of 0.5, the gib
            // spawns at (0, 0.5, 0).
            var pickupPosition = lineEndPosition.position + lineEndPosition.up * pickupSpawnHeight;

            var pickup = PoolManager.Spawn(fishGib);

            pickup.Initialize(this.Level, fishGib, spawnPosition: pickupPosition, spawnRotation: UnityEngine.Random.rotation, spawnScale: pickupScaling);
            // A local (0, 1, 1) on a spot turned 90° about Y becomes (1, 1, 0) in world space.
            // With throwForce 12, the throw vector is (12, 12, 0).
            var worldLocalThrowDirection = transform.TransformDirection(throwDirection);
            
            // The torque is a random rotation's Euler angles, each 0 to 360 degrees, multiplied by
            // throwTorque.
            pickup.Throw(worldLocalThrowDirection * throwForce, UnityEngine.Random.rotation.eulerAngles * throwTorque, duration: throwDuration, callback: () =>
                {
                    pickup.Animate(targetPoint, duration: flyInDuration, curve: Curves.easeIn, callback: () =>
                    {
                        // The drop sound plays only if this spot's GameObject still exists when
                        // the flight ends.
                        if(gameObject) SoundManager.I.GibDrop(gameObject, ResourceType.Fish, 1);

                        PoolManager.Return(fishGib, pickup);
                    });
                }
                );
        });
    }
    #endregion
}
/// <summary>
/// Hashes Animator parameter and state names once into static ints. The ReelFish fields hash
/// reordered names; for example, ReelFishGood hashes "FishReelGood".
/// </summary>
public static class AnimHash
{
    #region ANIM_STATE
    public static readonly int Open = Animator.StringToHash("Open");
    public static readonly int Close = Animator.StringToHash("Close");
    public static readonly int InstantClose = Animator.StringToHash("InstantClose");
    public static readonly int CloseThankYou = Animator.StringToHash("CloseThankYou");
    
    public static readonly int Show = Animator.StringToHash("Show");
    public static readonly int Hide = Animator.StringToHash("Hide");
    public static readonly int Pop = Animator.StringToHash("Pop");
    
    public static readonly int Change = Animator.StringToHash("Change");
    public static readonly int Flip = Animator.StringToHash("Flip");
    public static readonly int Shake = Animator.StringToHash("Shake");
    public static readonly int Rotate = Animator.StringToHash("Rotate");
    
    public static readonly int Static = Animator.StringToHash("Static");
    public static readonly int Idle = Animator.StringToHash("Idle");
    
    public static readonly int Ready = Animator.StringToHash("Ready");
    public static readonly int Active = Animator.StringToHash("Active");
    public static readonly int Activate = Animator.StringToHash("Activate");
    public static readonly int Deactivate = Animator.StringToHash("Deactivate");
    public static readonly int Appear = Animator.StringToHash("Appear");
    public static readonly int Disappear = Animator.StringToHash("Disappear");
    public static readonly int Visible = Animator.StringToHash("Visible");
    public static readonly int Victory = Animator.StringToHash("Victory");
    public static readonly int Success = Animator.StringToHash("Success");
    public static readonly int Fail = Animator.StringToHash("Fail");
    public static readonly int Skip = Animator.StringToHash("Skip");
    public static readonly int Working = Animator.StringToHash("Working");
    public static readonly int Regenerate = Animator.StringToHash("Regenerate");
    public static readonly int Siting = Animator.StringToHash("Siting");
    public static readonly int Carrying = Animator.StringToHash("Carrying");
    public static readonly int Approach = Animator.StringToHash("Approach");
    public static readonly int Attack = Animator.StringToHash("Attack");
    public static readonly int Death = Animator.StringToHash("Death");
    public static readonly int Hit = Animator.StringToHash("Hit");
    public static readonly int Pushing = Animator.StringToHash("Pushing");
    public static readonly int Flailing = Animator.StringToHash("Flailing");
    public static readonly int React = Animator.StringToHash("React");
    public static readonly int Stage = Animator.StringToHash("Stage");
    public static readonly int SpeedX = Animator.StringToHash("SpeedX");
    public static readonly int SpeedY = Animator.StringToHash("SpeedY");
    public static readonly int SpeedZ = Animator.StringToHash("SpeedZ");
    public static readonly int Type = Animator.StringToHash("Type");
    public static readonly int ActionType = Animator.StringToHash("ActionType");
    public static readonly int MovementType = Animator.StringToHash("MovementType");
    public static readonly int EffectType = Animator.StringToHash("EffectType");
    public static readonly int CutsceneType= Animator.StringToHash("CutsceneType");
    public static readonly int Special = Animator.StringToHash("Special");
    public static readonly int Dizzy = Animator.StringToHash("Dizzy");
    public static readonly int SlowingDown = Animator.StringToHash("SlowingDown");
    public static readonly int Reset = Animator.StringToHash("Reset");
    public static readonly int Pressed = Animator.StringToHash("Pressed");
    public static readonly int Claim = Animator.StringToHash("Claim");
    public static readonly int Ability = Animator.StringToHash("Ability");
    public static readonly int CancelAbility = Animator.StringToHash("CancelAbility");
    public static readonly int AbilityCasting = Animator.StringToHash("AbilityCasting");
    public static readonly int CancelAbilityCasting = Animator.StringToHash("CancelAbilityCasting");
    public static readonly int AbilityCastingAnimationMultiplier = Animator.StringToHash("AbilityCastingAnimationMultiplier");
    
    public static readonly int Blend = Animator.StringToHash("Blend");
    public static readonly int ContinuousAction = Animator.StringToHash("ContinuousAction");
    
    public static readonly int Card = Animator.StringToHash("Card");
    
    public static readonly int StartFishing = Animator.StringToHash("StartFishing");
    public static readonly int GoodCatch = Animator.StringToHash("GoodCatch");
    public static readonly int BadCatch = Animator.StringToHash("BadCatch");
    public static readonly int CancelFishing = Animator.StringToHash("CancelFishing");
    public static readonly int ReelFishGood = Animator.StringToHash("FishReelGood");
    public static readonly int ReelFishBad = Animator.StringToHash("FishReelBad");
    public static readonly int ReelFishPerfect = Animator.StringToHash("FishReelPerfect");
    #endregion
}
