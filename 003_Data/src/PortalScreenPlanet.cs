/*
 * Builds one selectable planet card on the portal screen and keeps it refreshed. Initialize stores
 * the owning screen and data once, and Setup redraws the card on every open from the saved unlock
 * progress. Unlocked cards load their icon asynchronously behind a spinning placeholder, then show
 * a title, a dungeon count and completion text. Locked cards show a lock sprite and hide their
 * text. Each frame, the screen calls OnUpdate to scale and fade the card by its distance from
 * world x = 0. Selecting a card tells the screen and starts a process that fills in the resource
 * sprite list.
 */
using System.Collections;
using System.Linq;
using System.Text;
using DG.Tweening;
using Rennotra.ProcessManagement;
using I2.Loc;
using Managers;
using TMPro;
using UI.Elements.Selectable;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class PortalScreenPlanet : CustomSelectable
{
	[field: Header("Portal Screen Planet")]
	[field: SerializeField]
	public RectTransform RectTransform { get; private set; }
	[SerializeField]
	private RectTransform resourceTextRectTransform;
	[SerializeField]
	private RectTransform resourceBackgroundRectTransform;
	[Space]
	[SerializeField]
	private Image iconImage;
	[SerializeField]
	private Image glowImage;
	[SerializeField]
	private Image orbitLineImage;
	[Space]
	[SerializeField]
	private float loadingIconSize = 128f;
	[Space]
	[SerializeField]
	private Image titleBackgroundImage;
	[SerializeField]
	private Image resourceBackgroundImage;
	[Space]
	[SerializeField]
	private TextMeshProUGUI titleText;
	[SerializeField]
	private TextMeshProUGUI infoText;
	[SerializeField]
	private TextMeshProUGUI resourceText;
	[SerializeField]
	private RangeF textWidthRange;
	[SerializeField]
	private RangeF textHeightRange;
	[Space]
	[SerializeField]
	private AnimationCurve fadeCurve;
	[SerializeField]
	private AnimationCurve scaleCurve;
	
	/// <summary>
	/// Named process handle, so the resource coroutine can be run through the shared process
	/// manager and killed on destroy.
	/// </summary>
	private readonly ProcessHandle _loadResourcesProcess = new ProcessHandle("PortalScreenPlanet/LoadResources");
	
	private AssetData _assetData;
	private PortalScreen _portalScreen;
	private ProcessManager _processManager;
	/// <summary>
	/// Cached visibility and scale let the setters skip work when a value has not changed from one
	/// frame to the next.
	/// </summary>
	private float _visibility = 1;
	private float _scale = 1;
	private bool _resourcesLoaded;
	private Vector2 _defaultIconSize;
	private Tween _loadingIconTween;
	
	public bool Unlocked { get; private set; }
	public LevelPlanetData LevelPlanetData { get; private set; }

	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		// The process manager is only set once Initialize has run.
		if (_processManager)
			_processManager.Kill(_loadResourcesProcess);
	}

	public void Initialize(PortalScreen portalScreen, LevelPlanetData levelPlanetData)
	{
		_assetData = AssetManager.I.Assets;
		_portalScreen = portalScreen;
		_processManager = AssetManager.I.ProcessManager;
		// The prefab's icon size is recorded, so it can be restored after the larger loading icon
		// has been shown.
		_defaultIconSize = iconImage.rectTransform.sizeDelta;
		
		LevelPlanetData = levelPlanetData;
	}

	public void Setup()
	{
		// Level indexes are offset by one against the saved unlocked level: LevelIndex 3 is
		// unlocked once UnlockedLevel reaches 2.
		Unlocked = LevelPlanetData.LevelIndex - 1 <= SaveManager.I.Game.UnlockedLevel;

		SetSelectionGraphicVisibility(0f);
		// Starts at the scale curve's last key value until OnUpdate evaluates the real distance.
		SetGraphicScale(scaleCurve.keys.Last().value);

		if (!Unlocked)
		{
			iconImage.sprite = _portalScreen.LockedPlanetSprite;
			orbitLineImage.color = _portalScreen.LockedPlanetColor;
			titleBackgroundImage.enabled = false;
			titleText.enabled = false;
			infoText.text = "<sprite=0>";
			resourceText.enabled = false;
			resourceBackgroundImage.enabled = false;
			return;
		}
		
		_loadingIconTween?.Kill();

		void OnLoaded(Sprite sprite)
		{
			_loadingIconTween?.Kill();
			OnIconSpriteLoaded(sprite);
		}
		
		// An already loaded icon is applied at once. Otherwise a loading sprite spins once per
		// second, on unscaled time and looping forever, until OnLoaded stops it and restores the
		// icon.
		if (AssetManager.GetAssetState(LevelPlanetData.PlanetIconReference) == LoadedAssetState.Done)
			AssetManager.LoadAsset<Sprite>(LevelPlanetData.PlanetIconReference, OnIconSpriteLoaded);
		else
		{
			iconImage.sprite = AssetManager.I.Assets.LoadingSprite;
			iconImage.rectTransform.sizeDelta = new Vector2(loadingIconSize, loadingIconSize);
			iconImage.rectTransform.localRotation = Quaternion.identity;
			_loadingIconTween = iconImage.rectTransform.DOLocalRotate(new Vector3(0, 0, -360), 1, RotateMode.FastBeyond360).SetUpdate(true).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental).Play();
			AssetManager.LoadAsset<Sprite>(LevelPlanetData.PlanetIconReference, OnLoaded);
		}

		orbitLineImage.color = _portalScreen.UnlockedPlanetColor;

		StringBuilder builder = new StringBuilder();
		int dungeonAmount = LevelPlanetData.ConnectedDungeon.Length;
		builder.Append(LocalizationManager.GetTranslationOrDefault("Locations/" + LevelPlanetData.Title));
		builder.Append("<br><size=70%>+");
		builder.Append(dungeonAmount);
		builder.Append(" ");
		// The singular key is used for one dungeon or fewer, so 2 gives "+2 dungeons" and 0 gives
		// "+0 dungeon".
		builder.Append(LocalizationManager.GetTranslationOrDefault(dungeonAmount > 1 ? "dungeons" : "dungeon"));
		
		titleText.text = builder.ToString();
		titleText.enabled = true;
		titleBackgroundImage.enabled = true;

		builder = new StringBuilder();
		int slotIndex = SaveManager.I.Settings.SaveSlotIndex;
		float progress = ProgressTracker.I.GetProgressPercentageByLevelPlanetData(LevelPlanetData, slotIndex, true);
		
		builder.Append(ProgressTracker.FormatPercentageFloat(progress));
		
		builder.Append("<br><size=60%>");
		builder.Append(LocalizationManager.GetTranslationOrDefault("completed"));

		infoText.text = builder.ToString();
		
		resourceText.enabled = true;
		resourceBackgroundImage.enabled = true;
	}

	public void OnUpdate()
	{
		float normalX = Mathf.Abs(RectTransform.position.x);

		SetGraphicScale(scaleCurve.Evaluate(normalX));
		SetSelectionGraphicVisibility(fadeCurve.Evaluate(normalX));
	}

	public void SetLeftNavigation(Selectable selectable)
	{
		// Navigation is a struct, so it is copied, changed and assigned back for the change to
		// take effect.
		Navigation navigation = this.navigation;
		navigation.selectOnLeft = selectable;
		this.navigation = navigation;
	}

	public void SetRightNavigation(Selectable selectable)
	{
		Navigation navigation = this.navigation;
		navigation.selectOnRight = selectable;
		this.navigation = navigation;
	}

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		
		// Locked cards still become the screen's selection but show no resources.
		_portalScreen.SetSelectPlanet(this);

		if (!Unlocked)
			return;

		UpdateResourceSize();
		
		_processManager.Run(_loadResourcesProcess, LoadResources(), () =>
		{
			_resourcesLoaded = true;
		});
	}

	public void SetSelectionGraphicVisibility(float visibility)
	{
		// Locked cards only fade their glow, because their text and resource graphics are hidden
		// in Setup.
		if (_visibility == visibility)
			return;

		_visibility = visibility;

		if (!Unlocked)
		{
			glowImage.color = Color.Lerp(Color.clear, _portalScreen.LockedPlanetColor, visibility);
			return;
		}

		glowImage.color = Color.Lerp(Color.clear, _portalScreen.UnlockedPlanetColor, visibility);
		infoText.alpha = visibility;
		resourceText.color = resourceBackgroundImage.color = Color.Lerp(Color.clear, Color.white, visibility);
	}

	private void SetGraphicScale(float scale)
	{
		if (_scale == scale)
			return;
		
		_scale = scale;
		iconImage.rectTransform.localScale = new Vector3(scale, scale, scale);
	}

	private void UpdateResourceSize()
	{
		// The resource text box takes its preferred size clamped into the serialized ranges, and
		// the background is matched to it.
		float resourcePreferredWidth = Mathf.Clamp(resourceText.preferredWidth, textWidthRange.min, textWidthRange.max);
		resourceTextRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, resourcePreferredWidth);
		
		float resourcePreferredHeight = Mathf.Clamp(resourceText.preferredHeight, textHeightRange.min, textHeightRange.max);
		resourceTextRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, resourcePreferredHeight);
		
		resourceBackgroundRectTransform.sizeDelta = resourceTextRectTransform.sizeDelta;
	}

	private IEnumerator LoadResources()
	{
		bool[] loadedResources = new bool[LevelPlanetData.Resources.Length];
		StringBuilder builder = new StringBuilder();
		builder.Append("<size=50%>");
		builder.Append(LocalizationManager.GetTranslationOrDefault("resources"));
		builder.Append("</size><br>");
		resourceText.text = builder.ToString();

		int resourceIndex = 0;
		int resourceCount = LevelPlanetData.Resources.Length;
		
		AssetData.ResourceUIData[] resourceUIDatas = new AssetData.ResourceUIData[resourceCount];

		for (int i = 0; i < LevelPlanetData.Resources.Length; i++)
		{
			// The closure captures a per-iteration copy, because the shared loop variable i would
			// be at its final value when the load callbacks fire.
			int resourceIndexCopy = i;
			void Loaded() => loadedResources[resourceIndexCopy] = true;
			ResourceType resourceType = LevelPlanetData.Resources[resourceIndexCopy];

			// Resources without UI data, or that are hidden or untrackable, are marked ready at
			// once. The others become ready when their sprite asset finishes loading.
			if (!_assetData.GetResourceUIData(resourceType, out AssetData.ResourceUIData resourceUIData))
			{
				Loaded();
				continue;
			}

			resourceUIDatas[resourceIndexCopy] = resourceUIData;

			if (!resourceUIData.ShowInInventory || !resourceUIData.CanBeTracked)
			{
				Loaded();
				continue;
			}
			
			AssetManager.LoadSpriteAsset("SpriteAssets/LevelResources/" + resourceUIData.SpriteAsset + ".asset", Loaded);
		}

		// Resources are appended strictly in list order, waiting on each one in turn and adding at
		// most one per frame, so icons never appear out of order even when loads finish out of
		// order.
		while (resourceIndex < resourceCount)
		{
			if (!loadedResources[resourceIndex])
			{
				yield return null;
				continue;
			}

			AssetData.ResourceUIData resourceUIData = resourceUIDatas[resourceIndex];

			if (resourceUIData.CanBeTracked)
			{
				builder.Append("<sprite=\"");
				builder.Append(resourceUIData.SpriteAsset);
				builder.Append("\" index=0>");
				resourceText.text = builder.ToString();
				UpdateResourceSize();
			}

			resourceIndex++;
			yield return null;
		}
	}

	private void OnIconSpriteLoaded(Sprite sprite)
	{
		iconImage.sprite = sprite;
		iconImage.rectTransform.sizeDelta = _defaultIconSize;
		iconImage.rectTransform.localRotation = Quaternion.identity;
	}
}
