/*
 * Runs the portal's level-select screen, which shows one card per main level on a horizontally
 * scrolling strip behind parallax layers and a sun preview. Initialize builds and lays out the
 * cards once, and Setup binds the portal and main player before each Open. While the screen is
 * open, every input device is moved to the main player's user, and Close or a level change hands
 * the devices back. Each frame, OnUpdate eases the strip so the selected card sits at screen
 * center unless the mouse button is held. While dragging, the scroll callback instead selects
 * whichever card is nearest the center.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Rennotra.ProcessManagement;
using InputManagement;
using I2.Loc;
using Managers;
using VALLALIO.UI.Elements;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.UI;

public sealed class PortalScreen : GameScreen
{
	[Space]
	[SerializeField]
	private RectTransform rectTransform;
	[SerializeField]
	private ScrollRect destinationScrollRect;
	[SerializeField]
	private PortalScreenPlanet planetPrefab;
	[Space]
	[SerializeField]
	private Preview sunPreview;
	[SerializeField]
	private PreviewObject sunPreviewObject;
	[SerializeField]
	private Orientation sunPreviewOrientation;
	[Space]
	[SerializeField]
	private float centeringSpeed = 25f;
	[SerializeField]
	private float destinationSpacing = 150f;
	[Space]
	[SerializeField]
	private List<PortalScreenPlanet> planets;
	[SerializeField]
	private PortalScreenParallaxLayer[] parallaxLayers;
	[field: SerializeField]
	public Color UnlockedPlanetColor { get; private set; }
	[field: SerializeField]
	public Color LockedPlanetColor { get; private set; }
	[field: SerializeField]
	[field: Space]
	public Sprite LockedPlanetSprite { get; private set; }

	/// <summary>
	/// Device arrays saved per user index by CacheDevices, so RevertDevices can hand them back
	/// after the main user has held every device.
	/// </summary>
	private readonly Dictionary<int, InputDevice[]> _userDevices = new Dictionary<int, InputDevice[]>(1);
	
	private Portal _portal;
	private Player _mainPlayer;
	private ControlsOverlay _controlsOverlay;
	private LevelPlanetData[] _mainLevelPlanetData;

	private float HalfScreenWidth => rectTransform.rect.width / 2;
	private bool _teleporting;
	private PortalScreenPlanet _selectedPlanet;

	protected override void OnDestroy()
	{
		base.OnDestroy();
		OnClosed.AddListener(sunPreview.Release);
	}

	public override void Initialize(GameUI gameUI)
	{
		base.Initialize(gameUI);

		_controlsOverlay = gameUI.ControlsOverlay;
		// The first entry of the main level data is skipped, so card i shows entry i + 1 of that
		// list.
		_mainLevelPlanetData = AssetManager.I.Assets.MainLevelPlanetData.Skip(1).ToArray();

		if (planets.Count < _mainLevelPlanetData.Length)
		{
			// Adds exactly the shortfall: with 3 cards and 5 data entries, i runs 1 then 0, so two
			// cards are instantiated.
			for (int i = _mainLevelPlanetData.Length - planets.Count - 1; i >= 0; i--)
				planets.Add(Instantiate(planetPrefab, destinationScrollRect.content));
		}

		int planetCount = Mathf.Min(planets.Count, _mainLevelPlanetData.Length);
		// Drops serialized cards beyond the data count, so every remaining card has matching data.
		planets.RemoveRange(planetCount, planets.Count - planetCount);

		// The first card starts half a screen in, so it can be centered when the content sits at x
		// = 0.
		float positionX = HalfScreenWidth;

		for (int i = 0; i < planetCount; i++)
		{
			PortalScreenPlanet planet = planets[i];
			planet.Initialize(this, _mainLevelPlanetData[i]);
			planet.RectTransform.anchoredPosition = planet.RectTransform.anchoredPosition.SetX(positionX);

			// No spacing is added after the last card, so positionX ends at the last card's x;
			// with a half width of 960, card width 200 and spacing 150, cards sit at 960, 1310 and
			// 1660.
			if (i < planetCount - 1)
				positionX += planet.RectTransform.sizeDelta.x + destinationSpacing;

			planet.gameObject.TrySetActive(true);
		}

		// Padding the end by half a screen lets the last card reach the center; in the example the
		// content width is 1660 + 960 = 2620.
		float contentWidth = positionX + HalfScreenWidth;
		destinationScrollRect.content.sizeDelta = destinationScrollRect.content.sizeDelta.SetX(contentWidth);
	}

	public void Setup(Portal portal)
	{
		_portal = portal;
		_mainPlayer = LevelManager.I.CurrentLevel.MainPlayer;
		
		sunPreview.Setup();
		sunPreviewObject.Initialize(sunPreview.Scene, sunPreviewOrientation);
		sunPreview.Add(sunPreviewObject.name, sunPreviewObject);
	}

	public override void Open(bool animate = true)
	{
		if (Opened)
			return;

		base.Open(animate);
		
		SoundManager.I.PortalScreen(true);
		sunPreview.Show(sunPreviewObject.name);
		
		CacheDevices();

		PortalScreenPlanet previousPlanet = null;

		// Cards are chained left and right in list order for directional navigation, and the card
		// whose level index minus one equals the current level starts selected.
		foreach (PortalScreenPlanet destination in planets)
		{
			destination.Setup();

			if (previousPlanet)
			{
				previousPlanet.SetRightNavigation(destination);
				destination.SetLeftNavigation(previousPlanet);
			}

			previousPlanet = destination;

			if (destination.LevelPlanetData.LevelIndex - 1 == LevelManager.I.CurrentLevel.Index)
				destination.Select();
		}
		
		// Snaps straight to the selected card so the screen opens centered instead of easing in
		// from the previous scroll position.
		destinationScrollRect.content.anchoredPosition = GetContentTargetAnchoredPosition();

		UpdateParallax(destinationScrollRect.normalizedPosition);

		// The cursor is only freed when the main player's user owns a mouse.
		if (_mainPlayer.User.TryGetTarget(out InputUser user) && user.HasDevice<Mouse>())
		{
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
		}

		_mainPlayer.Controls.SelectionController.SetDefaultSelectable(_selectedPlanet);

		List<ControlsOverlayButtonData> controlsOverlay = new List<ControlsOverlayButtonData>
		{
			new ControlsOverlayButtonData()
				.AddInputAction("UIMove")
				.SetTitle("navigate")
				.Validate(),

			new ControlsOverlayButtonData()
				.AddInputAction("UIButtonRight")
				.SetClickCallback(Select)
				.SetTitle("select")
				.Validate(),

			new ControlsOverlayButtonData()
				.AddInputAction("UIButtonDown")
				.SetTitle("back")
				.SetClickCallback(Exit)
				.Validate()
		};
		
		_controlsOverlay.Show(controlsOverlay, false, true);
		
		// The main player's actions are reset before this screen's listeners are attached.
		_mainPlayer.Controls.ResetActions();
		_mainPlayer.Controls.AddListener("UIButtonRight", OnButtonRight);
		_mainPlayer.Controls.AddListener("UIButtonDown", OnDownButton);
		_mainPlayer.Controls.Enable();
		
		destinationScrollRect.onValueChanged.AddListener(OnScrollViewValueChanged);
	}

	public override void Close(bool animate = true)
	{
		if (!Opened)
			return;

		base.Close(animate);
		
		SoundManager.I.PortalScreen(false);

		RevertDevices();

		_controlsOverlay.Hide();
		_mainPlayer.Controls.Disable();
		_mainPlayer.Controls.RemoveListener("UIButtonRight", OnButtonRight);
		_mainPlayer.Controls.RemoveListener("UIButtonDown", OnDownButton);
		_mainPlayer.Controls.SelectionController.Deselect();
		
		destinationScrollRect.onValueChanged.RemoveListener(OnScrollViewValueChanged);
		_portal.Exit();
		
		// Each player's user is switched back to the "Player" action map after the devices are
		// returned.
		foreach (Player player in LevelManager.I.CurrentLevel.Players)
			if (player.User.TryGetTarget(out InputUser user))
				user.SetActionMap("Player");
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		foreach (PortalScreenPlanet planet in planets)
			planet.OnUpdate();

		// While the mouse button is held, the drag controls the scroll and centering is paused.
		if (Input.GetMouseButton(0))
			return;

		Vector2 anchoredPosition = destinationScrollRect.content.anchoredPosition;
		Vector2 focusPosition = GetContentTargetAnchoredPosition();

		// Frame-rate independent easing: the remaining offset halves every 1 / centeringSpeed
		// seconds. At speed 25 and a 0.02 s frame, 0.5^0.5 ≈ 0.707, so about 71% of the gap is
		// left after the frame.
		float deltaSpeed = Mathf.Pow(0.5f, centeringSpeed * Time.unscaledDeltaTime);
		destinationScrollRect.content.anchoredPosition = Vector2.Lerp(focusPosition, anchoredPosition, deltaSpeed);
	}

	public void SetSelectPlanet(PortalScreenPlanet portalScreenPlanet)
	{
		Sound.PlaySound(SoundManager.I.Outputs.UiEvents, SoundManager.I.shopModules.portalScreenSelection);
		_selectedPlanet = portalScreenPlanet;
		_selectedPlanet.Select();
		_mainPlayer.Controls.SelectionController.SetSelectedObject(_selectedPlanet);
	}

	private void Exit()
	{
		Close();
		_gameUI.OpenScreen(GameScreenType.Gameplay);
	}

	private void OnScrollViewValueChanged(Vector2 scrollValue)
	{
		UpdateParallax(scrollValue);

		// Selection follows the scroll only during a mouse drag; scrolling by any other means
		// leaves it alone.
		if (!Input.GetMouseButton(0))
			return;

		// Picks the card whose world x is nearest zero, starting from the current selection. The
		// <= comparison lets a later card win a tie.
		PortalScreenPlanet closest = _selectedPlanet;
		float closestDeltaX = Mathf.Abs(closest.RectTransform.position.x);

		foreach (PortalScreenPlanet planet in planets)
		{
			if (planet == closest)
				continue;

			float deltaX = Mathf.Abs(planet.RectTransform.position.x);

			if (deltaX <= closestDeltaX)
			{
				closest = planet;
				closestDeltaX = deltaX;
			}
		}

		if (closest == _selectedPlanet)
			return;

		closest.Select();
		_mainPlayer.Controls.SelectionController.SetSelectedObject(closest);
	}

	private void UpdateParallax(Vector2 scrollValue)
	{
		for (int i = 0; i < parallaxLayers.Length; i++)
		{
			PortalScreenParallaxLayer parallaxLayer = parallaxLayers[i];
			// Each layer's world x becomes the negated normalized horizontal scroll times its
			// multiplier, so a higher multiplier gives more movement.
			parallaxLayer.RectTransform.position = parallaxLayer.RectTransform.position.SetX(-scrollValue.x * parallaxLayer.Multiplier);
		}
	}

	private void CacheDevices()
	{
		_userDevices.Clear();

		foreach (InputUser user in InputManager.I.Users.Values)
		{
			_userDevices.Add(user.Index, user.Devices);
			// Every user is emptied first, and then all devices are given to the main user, so any
			// player's controller can drive this screen.
			user.RemoveAllDevices();
		}

		InputManager.I.AddAllDevicesToMainUser();
	}

	private void RevertDevices()
	{
		foreach (KeyValuePair<int, InputDevice[]> pair in _userDevices)
		{
			if (!InputManager.I.TryGetUser(pair.Key, out InputUser user))
				continue;

			// A user is removed when none of its saved devices is still added to the input system,
			// which includes a user with an empty saved array.
			if (pair.Value.FirstOrDefault(device => device.added) is null)
			{
				InputManager.I.RemoveUser(pair.Key);
				continue;
			}

			user.Player.Controls.ResetActions();
			user.RemoveAllDevices();
			user.AddDevices(pair.Value);
		}
	}

	private void OnButtonRight(InputAction.CallbackContext context)
	{
		if (!context.performed)
			return;

		Select();
	}

	private void OnDownButton(InputAction.CallbackContext context)
	{
		if (!context.performed)
			return;

		Exit();
	}

	private void Select()
	{
		// Choosing the level already being played simply closes the screen.
		if (_selectedPlanet.LevelPlanetData.LevelIndex - 1 == LevelManager.I.CurrentLevel.Index)
		{
			Exit();
			return;
		}
		
		// _teleporting stops repeated requests once a level change has started, and locked cards
		// do nothing.
		if (_teleporting || !_selectedPlanet.Unlocked)
			return;

		SoundManager.I.PortalScreen(false);
		// Devices are handed back here because the level change happens without Close being called
		// first.
		RevertDevices();
		_teleporting = true;
		GameManager.I.ChangeLevel(_selectedPlanet.LevelPlanetData.LevelIndex - 1, -1, 0.0f, StartGameStateType.Gameplay, StartGameSourceType.Level);
	}

	/// <summary>
	/// Gives the content position that puts the selected card at screen center. A card at x = 1310
	/// with a half width of 960 gives x = -350. With nothing selected, the current position is
	/// kept.
	/// </summary>
	private Vector2 GetContentTargetAnchoredPosition()
	{
		if (!_selectedPlanet)
			return destinationScrollRect.content.anchoredPosition;

		RectTransform selectedRectTransform = _selectedPlanet.RectTransform;

		return new Vector2(0, selectedRectTransform.anchoredPosition.y)
		{
			x = HalfScreenWidth - selectedRectTransform.anchoredPosition.x
		};
	}
}

[System.Serializable]
public struct PortalScreenParallaxLayer
{
	[field: SerializeField]
	public RectTransform RectTransform { get; private set; }

	[field: SerializeField]
	public float Multiplier { get; private set; }
}
