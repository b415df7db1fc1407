/*
 * A level element that moves every player along its path points and then restarts the scene, opens
 * a UI screen, or changes to the target level. It is enabled at initialization unless a connected
 * construction is still incomplete, in which case the interactable is hidden until the
 * construction's completion event fires. Teleport guards against re-entry with an activation flag,
 * then freezes every player and walks them through Dissolve one at a time. After that it plays the
 * sound and open animation and raises OnTeleporting before choosing a branch. Exit clears the flag
 * and gives players back their controls.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UI.PerPlayerUI;

public class Portal : LevelElement, ISavableElement
{
	[Space]
	[SerializeField]
	protected float teleportDelay = 1f;

	[SerializeField]
	[Tooltip("Disable for Non-Portal Looking Portals")]
	protected bool portalSound = true;

	[SerializeField]
	protected float pathMoveSpeedMultiplier = 1f;

	[SerializeField]
	protected float screenDelay = 0.3f;

	[SerializeField]
	protected int elementIndex;

	[Space]
	[SerializeField]
	protected bool restartPortal;

	/// <summary>
	/// The index is stored one-based, and every use subtracts one before passing it to the unlock
	/// and level-change calls.
	/// </summary>
	[SerializeField]
	protected int targetLevelIndex;

	/// <summary>
	/// When this option is disabled, ChangeLevel receives -1 as the spawn point index.
	/// </summary>
	[SerializeField]
	protected Optional<int> targetSpawnPointIndex;

	[Space]
	[SerializeField]
	protected bool disablePawnColliders;

	[SerializeField]
	protected bool playPawnTeleportAnimation;

	[Space]
	[SerializeField]
	protected Optional<Construction> connectedConstruction;

	[SerializeField]
	protected Optional<GameObject> interactable;

	[SerializeField]
	protected Animator animator;

	[SerializeField]
	protected Transform[] pathPoints;

	[SerializeField]
	protected Optional<GameScreenType> screenToShow;

	[SerializeField]
	protected bool waitForScreenToLoad;

	[Space]
	[SerializeField]
	protected UnityEvent onTeleportStarted;

	/// <summary>
	/// Teleport sets this flag and Exit or a finished level change clears it, while the restart and
	/// screen branches leave it set.
	/// </summary>
	private bool _activated;

	protected StartGameStateType _startGameStateType;

	protected event Action OnTeleporting;

	public int ElementIndex => elementIndex;

	public bool Enabled { get; private set; }

	public float TeleportDelay
	{
		get
		{
			return teleportDelay;
		}
		set
		{
			teleportDelay = value;
		}
	}

	public void SetElementIndex(int index)
	{
		elementIndex = index;
	}

	private void OnDestroy()
	{
		if (connectedConstruction.Enabled)
		{
			connectedConstruction.Value.OnCompleted.RemoveListener(OnConnectedConstructionCompleted);
		}
	}

	public override void Initialize(Level level, Action onInitialized = null)
	{
		// The enable logic is appended to the caller's callback, so it runs whenever base
		// initialization invokes that callback.
		onInitialized += () =>
		{
			if (!connectedConstruction.Enabled)
			{
				Enable();
			}
			else if (connectedConstruction.Value.Completed)
			{
				Enable();
				// A construction that is already completed at load unlocks the target level at
				// once, just as the completion handler does.
				SaveManager.I.Game.SetUnlockedLevel(targetLevelIndex - 1);
			}
			else
			{
				if (interactable.Enabled)
				{
					interactable.Value.SetActive(false);
				}
				connectedConstruction.Value.OnCompleted.AddListener(OnConnectedConstructionCompleted);
			}
		};
		base.Initialize(level, onInitialized);
	}

	private void Enable()
	{
		Enabled = true;
		interactable.Value.SetActive(Enabled);
	}

	public void Exit()
	{
		if (!_activated)
		{
			return;
		}
		_activated = false;
		GetComponentInChildren<MultiplayerInteractable>().Enable();
		foreach (Player player in base.Level.Players.Where((Player player) => player))
		{
			player.Controls.Enable();
			player.State.Teleporting = false;
			// This reverts the EffectType value 1 that Dissolve set on the player's animator.
			if (playPawnTeleportAnimation && player.SkinSet)
			{
				player.Skin.Animator.SetInteger(AnimHash.EffectType, 0);
			}
		}
	}

	public void Teleport()
	{
		if (!_activated)
		{
			_activated = true;
			// Restart portals unlock no level.
			if (!restartPortal)
			{
				SaveManager.I.Game.SetUnlockedLevel(targetLevelIndex - 1);
			}
			StartCoroutine(TeleportActivationSequence());
		}
	}

	private IEnumerator TeleportActivationSequence()
	{
		// An exception from a listener is logged so that the teleport still proceeds.
		try
		{
			onTeleportStarted.Invoke();
		}
		catch (Exception e)
		{
			Debug.LogError($"Portal's OnTeleportStarted event is broken ({base.Level.gameObject.name} - {base.gameObject.name}). Exception: {e}", base.gameObject);
		}
		// All players are frozen first and then dissolved one after another, so later players wait
		// while earlier ones walk the path.
		foreach (Player player in base.Level.Players)
		{
			Prepare(player);
		}
		// The loop runs over a copy, so changes to the player collection during the yields do not
		// affect it.
		foreach (Player player in base.Level.Players.ToList())
		{
			if (player)
			{
				yield return Dissolve(player);
			}
		}
		if (portalSound)
		{
			SoundManager.I.ConstructionAction(SoundManager.ConstructionSoundType.Portal, base.gameObject);
		}
		if (animator && base.gameObject.activeInHierarchy)
		{
			animator.SetTrigger(AnimHash.Open);
		}
		this.OnTeleporting?.Invoke();
		foreach (Player player in LevelManager.I.CurrentLevel.Players)
		{
			InventoryScreen inventoryScreen = player.PlayerCanvas.Screens.InventoryScreen;
			if (inventoryScreen != null && inventoryScreen.Opened)
			{
				inventoryScreen.Close();
			}
		}
		if (restartPortal)
		{
			GameManager.I.RestartScene(StartGameStateType.Gameplay, StartGameSourceType.Level);
			yield break;
		}
		if (screenToShow.Enabled)
		{
			if (screenDelay > 0f)
			{
				yield return new WaitForSeconds(screenDelay);
			}
			GameUI ui = GameUI.I;
			if (waitForScreenToLoad)
			{
				ui.PreLoadUI(screenToShow.Value);
				// This polls each frame until the screen is registered and reports itself loaded.
				while (!ui.Screens.TryGetValue(screenToShow.Value, out GameScreen screen) || !screen.Loaded)
				{
					yield return null;
				}
			}
			if (screenToShow.Value == GameScreenType.PortalScreen)
			{
				ui.PortalScreen.Setup(this);
			}
			ui.OpenScreen(screenToShow.Value);
			yield break;
		}
		int spawnPointIndex = (targetSpawnPointIndex.Enabled ? targetSpawnPointIndex.Value : (-1));
		GameManager.I.ChangeLevel(targetLevelIndex - 1, spawnPointIndex, teleportDelay, _startGameStateType);
		_activated = false;
	}

	private void Prepare(Player player)
	{
		if (!player)
		{
			return;
		}
		player.Controls.Disable();
		player.State.Teleporting = true;
		if (disablePawnColliders)
		{
			// Surface gravity for the whole level is set to zero for each prepared player,
			// together with disabling that player's colliders.
			base.Level.SetSurfaceGravity(0f);
			player.Collider.enabled = false;
			player.Skin.ToggleAttackableColliders(enable: false);
		}
	}

	private IEnumerator Dissolve(Player player)
	{
		if (playPawnTeleportAnimation)
		{
			player.Skin.Animator.SetInteger(AnimHash.EffectType, 1);
			if (player.User.TryGetTarget(out var target))
			{
				Color playerColor = AssetManager.I.Assets.GetPlayerColor(target.Index);
				ParticleSystem.MainModule main = player.Skin.PawnParticles.Teleport.main;
				main.startColor = playerColor;
			}
		}
		int currentPathPoint = 0;
		// Each player gets at most two seconds on the path, and Dissolve ends after that even if
		// points remain.
		float maxApproachTime = Time.time + 2f;
		while (currentPathPoint < pathPoints.Length && Time.time < maxApproachTime)
		{
			Vector3 position = pathPoints[currentPathPoint].position;
			if (player == null)
			{
				break;
			}
			player.Movement.MoveToPoint(position, pathMoveSpeedMultiplier);
			// A point counts as reached within 0.5 units, after which the next point becomes the
			// target.
			if (Vector3.Distance(player.transform.position, position) < 0.5f)
			{
				currentPathPoint++;
			}
			yield return null;
		}
	}

	private void OnConnectedConstructionCompleted()
	{
		Enable();
		SaveManager.I.Game.SetUnlockedLevel(targetLevelIndex - 1);
	}
}
