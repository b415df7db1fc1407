using System;
using System.Collections.Generic;
using System.Linq;
using InputManagement;
using Interfaces;
using Sirenix.OdinInspector;
using UI.World;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Waits for player(s) to press a button to activate an OnInteract event. 
/// </summary>
public class MultiplayerInteractable : MonoBehaviour, IInteractable
{
    [Tooltip("Repeat - On Interact can be invoked unlimited amount of times. \n\n" +
             "No Repeat - after On Interact got invoked once, interactable gets disabled and On Interact won't get called again.")]
    [SerializeField]
    private RepeatType repeatType;
    
    [Tooltip("Rejoin - after On Interact gets invoked, players should rejoin to invoke it again. \n\n" +
             "No Rejoin - after all players joined once, they can invoke On Interact unlimited amount of times without rejoin.")]
    [SerializeField]
    private RejoinRequirment rejoinRequirment = RejoinRequirment.NoRejoin;

    [Tooltip("All - all connected players are required to join to be able to invoke On Interact. \n\n" +
             "Custom - specific amount of players have to joint to be able to invoke On Interact. \n\n" +
             "Will fall back to All if custom count is more than number of connected players.")]
    [SerializeField]
    private PlayerCountRequirment playerCountRequirment;
    
    [Range(1, 4)]
    [SerializeField]
    private int playerCountRequired = 2;

    public UnityEvent<List<Player>> OnInteract { get; private set; } = new UnityEvent<List<Player>>();
    
    [SerializeField]
    private UnityEvent onInteract;

    [SerializeField]
    private Transform billboard;
    [SerializeField]
    private Collider interactableCollider;

    [SerializeField]
    private string joinText = "join";
    [SerializeField]
    private string interactText = "use";
    [SerializeField]
    private string waitText = "waiting for other players";

    [SerializeField]
    private List<Player> playersInRange = new List<Player>();
    [SerializeField]
    private List<Player> playersGotOfferToJoin = new List<Player>();    
    [SerializeField]
    private List<Player> playersJoined = new List<Player>();

    /// <summary>
    /// Custom count applies only when more players are connected than required; otherwise every
    /// connected player is needed, e.g. custom 3 with 2 connected means 2 are required.
    /// </summary>
    private int PlayerCountRequired => UsingCustomPlayerCount ? playerCountRequired : LevelManager.I.CurrentLevel.Players.Count;
    private bool UsingCustomPlayerCount => playerCountRequirment == PlayerCountRequirment.Custom &&
        LevelManager.I.CurrentLevel.Players.Count > playerCountRequired;
    /// <summary>
    /// True for a custom count of 1 whatever the number of connected players, so each player in
    /// range can interact alone without waiting for others.
    /// </summary>
    private bool SinglePlayerMode => playerCountRequirment == PlayerCountRequirment.Custom &&
        playerCountRequired == 1;

    private MultiplayerInteractableBillboardController _billboardController;
    
    /// <summary>
    /// Creates billboard, adds events.
    /// </summary>
    private void Awake()
    {
        _billboardController = Instantiate(AssetManager.I.Assets.MultiplayerInteractableBillboardController, billboard);
        _billboardController.Initialize(this);

        // Pairs with the unsubscribe in OnDestroy; without it the destroyed component would keep
        // receiving split-screen updates.
        InputManager.I.OnSplitScreenUpdated += HandlePlayerCountChange;
    }

    /// <summary>
    /// Removes events.
    /// </summary>
    private void OnDestroy()
    {
        // The input manager may already be destroyed during scene teardown, so its existence is
        // checked before unsubscribing.
        if (InputManager.I)
        {
            InputManager.I.OnSplitScreenUpdated -= HandlePlayerCountChange;
        }
    }
    
    /// <summary>
    /// IInteractable implementation - on pawn enter interaction zone.
    /// </summary>
    public void OnInteractionEnter(Pawn pawn)
    {
        if (pawn is not Player player)
        {
            return;
        }

        // Repeated enter callbacks for the same player are ignored so listeners are never added
        // twice.
        if (playersInRange.Contains(player))
        {
            return;
        }
        
        playersInRange.Add(player);

        // With a custom count already satisfied, a newcomer only joins the range list and gets no
        // join offer.
        if (UsingCustomPlayerCount && playersJoined.Count >= PlayerCountRequired && !SinglePlayerMode)
        {
            return;
        }

        // A requirement of one needs no separate join step, so the player is joined and offered
        // interaction at once.
        if (PlayerCountRequired <= 1 || SinglePlayerMode)
        {
            playersJoined.AddIfNotContains(player);
            OfferToInteract(player);
        }
        else
        {
            OfferToJoin(player);
        }

        UpdateUI();
    }

    /// <summary>
    /// IInteractable implementation - on pawn continuous stay interaction zone.
    /// </summary>
    public void OnInteractionStay(Pawn pawn)
    {

    }

    /// <summary>
    /// IInteractable implementation - on pawn exit interaction zone.
    /// </summary>
    public void OnInteractionExit(Pawn pawn)
    {
        if (pawn is not Player player)
        {
            return;
        }
        
        // Read before removal, because the removal below would make the check always false.
        bool needInteractReset = playersJoined.Contains(player);
        
        playersInRange.Remove(player);
        playersJoined.Remove(player);

        // Losing a joined player drops the group below the requirement, so nobody may interact
        // until it is filled again.
        if (needInteractReset && !SinglePlayerMode)
        {
            ForbidAllToInteract();
        }
        ForbidToInteract(player);
        ForbidToJoin(player);
        // The leaving player's billboard entry is returned to the pool so it stops showing join or
        // use prompts.
        _billboardController.ReleaseBillboardEntity(player, true);

        if (SinglePlayerMode)
        {
            return;
        }

        if (!UsingCustomPlayerCount)
        {
            return;
        }

        // Late join. 
        if (playersJoined.Count >= PlayerCountRequired || playersInRange.Count < PlayerCountRequired)
        {
            return;
        }
        OfferAllToJoin();
    }

    /// <summary>
    /// Public method, can be triggered from outside.
    /// Enables interactions.
    /// </summary>
    public void Enable()
    {
        interactableCollider.enabled = true;
    }

    /// <summary>
    /// Adds player-related offer-to-join event.
    /// </summary>
    private void OfferToJoin(Player player)
    {
        if (playersGotOfferToJoin.Contains(player))
        {
            return;
        }
        
        playersGotOfferToJoin.Add(player);
        // Join and Interact share the same button, so a player holds at most one of the two
        // listeners at a time.
        player.Controls.AddListener("ButtonRight", Join);
    }

    /// <summary>
    /// Removes player-related offer-to-join event.
    /// </summary>
    private void ForbidToJoin(Player player)
    {
        if (!playersGotOfferToJoin.Contains(player))
        {
            return;
        }

        playersGotOfferToJoin.Remove(player);
        player.Controls.RemoveListener("ButtonRight", Join);
    }

    /// <summary>
    /// Adds player-related offer-to-intercat event.
    /// </summary>
    private void OfferToInteract(Player player)
    {
        // No duplicate check here; callers must avoid offering interaction twice to the same
        // player.
        player.Controls.AddListener("ButtonRight", Interact);
    }

    /// <summary>
    /// Removes player-related offer-to-interact event.
    /// </summary>
    private void ForbidToInteract(Player player)
    {
        player.Controls.RemoveListener("ButtonRight", Interact);
    }

    /// <summary>
    /// Adds join event for all players in range that haven't joined yet. 
    /// </summary>
    private void OfferAllToJoin()
    {
        // Players who have already joined are skipped so they are not asked to join again.
        foreach (var player in playersInRange)
        {
            if (playersJoined.Contains(player))
            {
                continue;
            }

            OfferToJoin(player);
        }
        UpdateUI();
    }

    /// <summary>
    /// Removes join event for all players in range that haven't joined yet. 
    /// </summary>
    private void ForbidAllToJoin()
    {
        foreach (var player in playersInRange)
        {
            if (playersJoined.Contains(player))
            {
                continue;
            }

            ForbidToJoin(player);
        }
        UpdateUI();
    }

    /// <summary>
    /// Adds interact event for all players that joined.
    /// </summary>
    private void OfferAllToInteract()
    {
        foreach (var player in playersJoined)
        {
            OfferToInteract(player);
        }
        UpdateUI();
    }

    /// <summary>
    /// Removes interact event for all players. 
    /// </summary>
    private void ForbidAllToInteract()
    {
        foreach (var player in playersJoined)
        {
            ForbidToInteract(player);
        }
        UpdateUI();
    }

    /// <summary>
    /// Assigned to players input events through OfferToJoin method.
    /// Adds player to playersJoined list.
    /// If it's the sole player for exact interact count - OnInteract gets triggered. 
    /// </summary>
    private void Join(InputAction.CallbackContext context)
    {
        var player = GetPlayer(context);
        if (player == null)
        {
            return;
        }
        
        if (playersJoined.Contains(player))
        {
            return;
        }

        // Must be computed before the player is added, because afterwards the player counts as
        // joined and the check fails.
        bool isLastOneNeeded = IsLastOneNeeded(player);
        
        playersJoined.Add(player);
        ForbidToJoin(player);

        if (isLastOneNeeded)
        {
            OfferAllToInteract();
            // The button press that completes the group also fires the interaction, so the last
            // player does not have to press twice.
            Interact(context);
        }

        UpdateUI();

        // With the All requirement no leftover join offers can remain once everyone has joined, so
        // the cleanup below is skipped.
        if (!UsingCustomPlayerCount)
        {
            return;
        }
        
        // Default join. 
        if (playersJoined.Count < PlayerCountRequired)
        {
            return;
        }
        // Once a custom count is reached, players in range who have not joined lose their join
        // offer.
        ForbidAllToJoin();

        UpdateUI();
    }

    /// <summary>
    /// Assigned to players input events through OfferToInteract method.
    /// Executes all custom event invokes.
    /// </summary>
    private void Interact(InputAction.CallbackContext context)
    {
        var player = GetPlayer(context);
        if (player == null)
        {
            return;
        }

        onInteract?.Invoke();
        // In single player mode only the pressing player is reported; otherwise the live joined
        // list is passed, and it may be cleared right after.
        OnInteract?.Invoke(SinglePlayerMode ? new List<Player> { player } : playersJoined);

        // NoRepeat disables everything after the first successful interaction; Enable only turns
        // the collider back on.
        if (repeatType == RepeatType.NoRepeat)
        {
            Disable();
            return;
        }

        // With Rejoin the group is reset and everyone in range must press join again before the
        // next interaction.
        if (repeatType != RepeatType.NoRepeat && 
            rejoinRequirment != RejoinRequirment.NoRejoin && 
            PlayerCountRequired > 1)
        {
            ForbidAllToInteract();
            playersJoined.Clear();
            OfferAllToJoin();
        }
    }

    /// <summary>
    /// Disables all interactions. 
    /// Releases all billboard entities to the pool.
    /// </summary>
    private void Disable()
    {
        // Listeners are removed before the lists are cleared, because both Forbid methods iterate
        // over those lists.
        ForbidAllToInteract();
        ForbidAllToJoin();
        ReleaseAllBillboardEntities();
        playersGotOfferToJoin.Clear();
        playersJoined.Clear();
        playersInRange.Clear();
        interactableCollider.enabled = false;
    }

    /// <summary>
    /// Returns Player that has input device (keyboard, gamepad) that triggered the input event.
    /// </summary>
    private Player GetPlayer(InputAction.CallbackContext context)
    {
        // Only the performed phase counts, so a press that is started or canceled does not trigger
        // a join or an interaction.
        if (context.phase != InputActionPhase.Performed)
        {
            return null;
        }
        
        // Matches the device that sent the input against each player's devices; players outside
        // the range list are never found.
        return playersInRange
            .FirstOrDefault(player => 
                player.Input.devices.Any(device => 
                    device.deviceId == context.control.device.deviceId));
    }

    /// <summary>
    /// Removes redundant players and their billboard entities.
    /// </summary>
    private void HandlePlayerCountChange()
    {
        // Players whose user was released or left are removed from every list before the
        // interaction state is rebuilt.
        playersInRange.RemoveAll(Redundant);
        playersGotOfferToJoin.RemoveAll(Redundant);
        playersJoined.RemoveAll(Redundant);
        ReleaseRedundandBillboardEntities();
        UpdatePlayersInRange();
    }

    /// <summary>
    /// Releases redundant billboard entities to the pool. 
    /// </summary>
    private void ReleaseRedundandBillboardEntities()
    {
        foreach (var billboardEntity in _billboardController.GetAllEntities())
        {
            if (billboardEntity is not MultiplayerInteractableUI ui)
            {
                continue;
            }

            if (!Redundant(ui.CachedPlayer))
            {
                continue;
            }
            _billboardController.ReleaseBillboardEntity(ui, false);
        }
    }
    
    /// <summary>
    /// Returns true if player doesn't exist, or doesn't have an active reference. 
    /// </summary>
    private bool Redundant(Player player)
    {
        return player == null ||
               !player.User.TryGetTarget(out var user) ||
               !user.Joined;
    }

    /// <summary>
    /// Resets interactions after the player count changed.
    /// If count is set to 1, instantly adds main player to the joined list to invoke OnInteract on its first try. 
    /// </summary>
    private void UpdatePlayersInRange()
    {
        ForbidAllToInteract();
        playersJoined.Clear();

        var mainPlayer = LevelManager.I.CurrentLevel.MainPlayer;
        // In single-player mode every player in range is joined at once; after the count changes
        // to one, the main player is. Either can interact on the first press.
        if (SinglePlayerMode)
        {
            foreach (var player in playersInRange)
            {
                playersJoined.AddIfNotContains(player);
                OfferToInteract(player);
            }
        }
        else if (PlayerCountRequired == 1 && playersInRange.Contains(mainPlayer))
        {
            playersJoined.AddIfNotContains(mainPlayer);
            OfferToInteract(mainPlayer);
        }
        else
        {
            OfferAllToJoin();
        }
    }

    /// <summary>
    /// Releases all active entities to the pool.
    /// </summary>
    private void ReleaseAllBillboardEntities()
    {
        foreach (var billboardEntity in _billboardController.GetAllEntities())
        {
            if (billboardEntity is not MultiplayerInteractableUI ui)
            {
                continue;
            }

            _billboardController.ReleaseBillboardEntity(ui, false);
        }
    }

    /// <summary>
    /// Updates UI toggles for all players that were in range of collider. 
    /// </summary>
    private void UpdateUI()
    {
        foreach (var player in playersInRange)
        {
            _billboardController.GetEntity(player, delegate(BillboardUI ui)
            {
                if (ui is not MultiplayerInteractableUI interactableUI)
                {
                    return;
                }
                
                interactableUI.UpdateUI();
            });
        }
    }

    /// <summary>
    /// Toggle UI canvas visibility per player.
    /// </summary>
    public bool GetUIVisibility(Player player)
    {
        return playersInRange.Contains(player) &&
               (playersGotOfferToJoin.Contains(player) ||
               playersJoined.Contains(player));
    }

    /// <summary>
    /// Returns toggle state of interactionText object per player. 
    /// </summary>
    public string GetInteractionText(Player player)
    {
        bool inRange = playersInRange.Contains(player);
        bool joined = playersJoined.Contains(player);

        // A joined player sees the use prompt only once the group is complete.
        if (inRange && joined && playersJoined.Count >= PlayerCountRequired)
        {
            return interactText;
        }
        
        // The last missing player sees the use prompt instead of join, because joining also
        // triggers the interaction.
        if (IsLastOneNeeded(player))
        {
            return interactText;
        }
        
        return inRange && !joined ? joinText : null;
    }

    /// <summary>
    /// Get toggle state of waitText object per player.
    /// </summary>
    public string GetWaitText()
    {
        return waitText;
    }

    /// <summary>
    /// Get input action key that calls interaction.
    /// </summary>
    public string GetInteractionInputActionKey()
    {
        return "ButtonRight";
    }

    /// <summary>
    /// Get player indicator toggles for all players that are potentially able to interact.
    /// </summary>
    public bool[] GetPlayerIndicatorToggles(Player player)
    {
        // Indexed by user index, so the array has one slot per possible user.
        bool[] toggles = new bool[InputManager.I.MaxUserCount];
        if (PlayerCountRequired <= 1)
        {
            return toggles;
        }

        if (IsLastOneNeeded(player))
        {
            return toggles;
        }

        // Slots are filled in priority order until the required count is reached: joined players
        // first, then players in range, then others in the level.
        int count = 0;
        
        foreach (var currLevelPlayer in LevelManager.I.CurrentLevel.Players)
        {
            if (!currLevelPlayer.User.TryGetTarget(out var currPlayerUser))
            {
                continue;
            }
            
            if (!playersJoined.Contains(currLevelPlayer))
            {
                continue;
            }

            toggles[currPlayerUser.Index] = true;

            count++;
            if (count >= PlayerCountRequired)
            {
                return toggles;
            }
        }
        
        
        foreach (var currLevelPlayer in playersInRange)
        {
            if (!currLevelPlayer.User.TryGetTarget(out var currPlayerUser))
            {
                continue;
            }

            if (playersJoined.Contains(currLevelPlayer))
            {
                continue;
            }

            toggles[currPlayerUser.Index] = true;

            count++;
            if (count >= PlayerCountRequired)
            {
                return toggles;
            }
        }

        foreach (var currLevelPlayer in LevelManager.I.CurrentLevel.Players)
        {
            if (!currLevelPlayer.User.TryGetTarget(out var currPlayerUser))
            {
                continue;
            }

            if (playersJoined.Contains(currLevelPlayer))
            {
                continue;
            }

            if (playersInRange.Contains(currLevelPlayer))
            {
                continue;
            }
            
            toggles[currPlayerUser.Index] = true;
            
            count++;
            if (count >= PlayerCountRequired)
            {
                break;
            }
        }

        return toggles;
    }

    /// <summary>
    /// Pawn is in range, but didn't join yet, and playersJoined.Count is already on the brink of need.
    /// Cases for single player mode.
    /// </summary>
    private bool IsLastOneNeeded(Player player)
    {
        bool inRange = playersInRange.Contains(player);
        bool joined = playersJoined.Contains(player);
        
        // Returns true when joined players are one short of the requirement; e.g. 2 required with
        // 1 joined gives true, and a requirement of 1 with 0 joined also gives true.
        return inRange && !joined && !(playersJoined.Count < PlayerCountRequired - 1); // - 1 !!
    }

    /// <summary>
    /// Toggles background highlight for the user. On page-join, highlights every user that joined.
    /// </summary>
    public bool[] GetIndicatorBackgroundToggles()
    {
        bool[] toggles = new bool[InputManager.I.MaxUserCount];

        foreach (var currLevelPlayer in LevelManager.I.CurrentLevel.Players)
        {
            if (!currLevelPlayer.User.TryGetTarget(out var currPlayerUser))
            {
                continue;
            }

            if (!playersJoined.Contains(currLevelPlayer))
            {
                continue;
            }
            
            toggles[currPlayerUser.Index] = true;
        }

        return toggles;
    }

    /// <summary>
    /// Toggle checkmark visibility for every player that joined.
    /// </summary>
    public bool[] GetCheckmarkToggles()
    {
        bool[] toggles = new bool[InputManager.I.MaxUserCount];

        // A requirement of one has no join step, so no checkmarks are shown.
        if (PlayerCountRequired <= 1)
        {
            return toggles;
        }

        foreach (var player in playersJoined)
        {
            if (!player.User.TryGetTarget(out var user))
            {
                continue;
            }

            toggles[user.Index] = true;
        }

        return toggles;
    }

    /// <summary>
    /// Toggle wait text visibility.
    /// </summary>
    public bool GetWaitTextToggle(Player player)
    {
        // Shown to joined players only while the group is still incomplete.
        return playersJoined.Contains(player) && playersJoined.Count < PlayerCountRequired;
    }

    /// <summary>
    /// Invokes interact without checking anything => chaotic bullshit => good for testing.
    /// </summary>
    public void ForceInteract()
    {
        // Only the serialized event is fired; OnInteract listeners are not invoked and no state
        // changes.
        onInteract?.Invoke();
    }
}
