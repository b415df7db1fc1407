/*
 * Opens the fish shop screen for a player who is in range and presses the right button on one of
 * their own devices. Entering the interaction registers the player and hooks that player's screen
 * open and close events. Once the billboard entity is ready, it also adds the button listener.
 * Opening a screen removes the listener and closing one adds it back, so the shop button is not
 * heard while the player's screens change. Exiting undoes the subscriptions and releases the
 * billboard entity.
 */
using System.Collections.Generic;
using System.Linq;
using Interfaces;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.InputSystem;

public class InteractableFishingShop : LevelElement, IInteractable  
{
	/// <summary>
	/// Every handler checks this set first, so screen events from players who have left do nothing.
	/// </summary>
	readonly HashSet<Player> _playersInRange = new HashSet<Player>();

	[SerializeField]
	private Optional<Transform> billboard;
	[SerializeField]
	private GenericBillboardController genericBillboardController;
    
    public override void Initialize(Level level, System.Action onInitialized = null)
    {
        base.Initialize(level, onInitialized);
        
        SetBillboard();
    }
    
    private void SetBillboard()
    {
	    // With the billboard disabled, the controller is never initialized here.
	    if (!billboard.Enabled)
		    return;
	    
	    genericBillboardController.Initialize();
    }

    public void OnInteractionEnter(Pawn pawn)
	{
		if (pawn is not Player player)
			return;

		// Without this check, entering twice with no exit would subscribe the screen handlers
		// twice.
		if (_playersInRange.Contains(player))
			return;

		_playersInRange.Add(player);
		player.PlayerCanvas.Screens.OnScreenOpen += RemoveSelectListener;
		player.PlayerCanvas.Screens.OnScreenClosed += AddSelectListener;
		
		// The button listener is added only in this callback, once the billboard entity for this
		// player exists.
		genericBillboardController.GetEntity(player, billboard =>
		{
			player.Controls.AddListener("ButtonRight", OnSelectButton);
		});
	}

	void AddSelectListener(Player player)
	{
		if (!_playersInRange.Contains(player))
			return;

		player.Controls.AddListener("ButtonRight", OnSelectButton);
	}

	void RemoveSelectListener(Player player)
	{
		if (!_playersInRange.Contains(player))
			return;

		player.Controls.RemoveListener("ButtonRight", OnSelectButton);
	}

	public void OnInteractionExit(Pawn pawn)
	{
		if (genericBillboardController == null)
			return;
		
		if (pawn is not Player player)
			return;

		if (!_playersInRange.Contains(player))
			return;
		
		_playersInRange.Remove(player);
		player.PlayerCanvas.Screens.OnScreenOpen -= RemoveSelectListener;
		player.PlayerCanvas.Screens.OnScreenClosed -= AddSelectListener;
		genericBillboardController.ReleaseBillboardEntity(player);
		player.Controls.RemoveListener("ButtonRight", OnSelectButton);
	}

    public void OnInteractionStay(Pawn pawn) { }

    public void OnSelectButton(InputAction.CallbackContext context)
    {
	    if (context.phase != InputActionPhase.Performed)
		    return;

		// Matches the device that pressed against each in-range player's devices, so only the
		// pressing player gets the screen; break stops after the first match.
		foreach (var player in _playersInRange.Where(player => player.Input.devices.Any(device => device.deviceId == context.control.device.deviceId)))
		{
			// Removed before opening so further presses cannot reopen the shop; AddSelectListener
			// puts it back when a screen closes.
			player.Controls.RemoveListener("ButtonRight", OnSelectButton);
			player.PlayerCanvas.Screens.Open(PlayerScreenType.FishShopScreen, true, null, () =>
			{
				// Hands this shop to the screen once it has opened.
				player.PlayerCanvas.Screens.FishShopScreen.SetReference(this);
			});
			break;
		}
	}

    public void Deselect() { }
}
