/*
 * A selectable grid tile for one standard resource. Initialize stores the type and owning module
 * and picks a background by whether the current planet yields the resource. The first Setup call
 * only starts an asynchronous data load, and the load callback marks the tile Loaded and calls
 * Setup again. That second pass applies navigation, the selected or unselected look, and the
 * suffix-formatted amount. Clicking or navigating onto the tile routes through the module, which
 * calls ToggleSelect back on the old and new tiles.
 */
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Navigation = UnityEngine.UI.Navigation;

public class InventoryResourceItem : CustomButton
{
    [SerializeField, Space]
    private Image resourceIcon;
    [SerializeField]
    private RectTransform resourceIconRect;
    [SerializeField]
    private TextMeshProUGUI amountText;
    [SerializeField, Space]
    private Image loadingIcon;
    [SerializeField, Space]
    private Image background;
    [SerializeField]
    private Sprite defaultBackgroundSprite;
    [SerializeField]
    private Sprite currentPlanetBackgroundSprite;
    [SerializeField, Space]
    private Transform content;
    [SerializeField]
    private Sprite selectedDefaultBackgroundSprite;
    [SerializeField]
    private Sprite selectedCurrentPlanetBackgroundSprite;
    [SerializeField, Space]
    private AnimationCurve appearCurve;
    
    /// <summary>
    /// Read live from save data on every access, not cached, so the module's filtering and sorting
    /// always see current counts.
    /// </summary>
    public int Amount => SaveManager.I.Resources.GetResourceAmount(ResourceType);
    public bool Loaded { get; private set; }
    public ResourceType ResourceType { get; private set; }
    public bool CanBeTracked { get; private set; }

    private InventoryResourceModule _inventoryResourceModule;
    
    private Coroutine[] _appearCoroutines;

    /// <summary>
    /// A selected tile's content is drawn at 1.11 times normal size, and an unselected one at scale
    /// 1.
    /// </summary>
    private const float SelectedScaleMultiplier = 1.11f;

    public void SelectButton() => _inventoryResourceModule.ToggleSelect(this);

    public void Initialize(ResourceType resourceType, InventoryResourceModule inventoryResourceModule)
    {
        ResourceType = resourceType;
        _inventoryResourceModule = inventoryResourceModule;
        background.sprite = LevelManager.I.CurrentLevel.PlanetData.Resources.Contains(ResourceType) ? currentPlanetBackgroundSprite : defaultBackgroundSprite;
    }

    public void Setup(Navigation newNavigation)
    {
        // Before data is loaded, the navigation is handed to Load and applied in the recursive
        // Setup once loading completes.
        if(!Loaded) 
        {
            Load(newNavigation);
            return;
        }

        navigation = newNavigation;
        if (_inventoryResourceModule.SelectedItem == this)
        {
            content.localScale = Vector3.one * SelectedScaleMultiplier;
            background.sprite = LevelManager.I.CurrentLevel.PlanetData.Resources.Contains(ResourceType) ? selectedCurrentPlanetBackgroundSprite : selectedDefaultBackgroundSprite;
        }
        else
        {
            content.localScale = Vector3.one;
            background.sprite = LevelManager.I.CurrentLevel.PlanetData.Resources.Contains(ResourceType) ? currentPlanetBackgroundSprite : defaultBackgroundSprite;
        }

        amountText.text = $"{MathExt.GetNumberWithSuffix(Amount)}";
    }

    private void Load(Navigation newNavigation)
    {
        AssetData.LoadResourceData($"{ResourceType}", resourceData =>
        {
            // CanBeTracked is known only after loading, so it stays false until this callback
            // runs.
            CanBeTracked = resourceData.CanBeTracked;
            resourceData.LoadSprite(sprite => resourceIcon.sprite = sprite);
            ToggleLoadingVisuals(false);
            // Loaded must be set before the nested Setup call, otherwise Setup would start another
            // load.
            Loaded = true;
            
            Setup(newNavigation);

        });
    }

    public void ToggleLoadingVisuals(bool value)
    {
        if (value)
        {
            amountText.enabled = false;
            loadingIcon.enabled = true;
            resourceIcon.enabled = false;
        }
        else
        {
            amountText.enabled = true;
            resourceIcon.enabled = true;

            // Ending the loading state plays a scale-in on the icon using appearCurve, with
            // coroutines tracked through the ref array.
            CustomAnimator.Play(this, new TransitionLocalScale(resourceIconRect, appearCurve), ref _appearCoroutines);
            loadingIcon.enabled = false;
        }
    }

    public void ToggleSelect(bool value)
    {
        if (value)
        {
            content.localScale = Vector3.one * SelectedScaleMultiplier;
            background.sprite = LevelManager.I.CurrentLevel.PlanetData.Resources.Contains(ResourceType) ? selectedCurrentPlanetBackgroundSprite : selectedDefaultBackgroundSprite;
        }
        else
        {
            content.localScale = Vector3.one;
            background.sprite = LevelManager.I.CurrentLevel.PlanetData.Resources.Contains(ResourceType) ? currentPlanetBackgroundSprite : defaultBackgroundSprite;
        }
    }

    /// <summary>
    /// Selection from the EventSystem, such as gamepad or keyboard navigation, also goes through
    /// the module. The module returns early when the tile is already selected, so this does not
    /// loop.
    /// </summary>
    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        SelectButton();
    }
}
