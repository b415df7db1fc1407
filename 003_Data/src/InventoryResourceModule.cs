/*
 * Builds and maintains the inventory grid and the panel describing the selected resource.
 * Initialize creates one tile per resource type marked ShowInInventory, plus 16 filler cells. Each
 * Setup shows tiles with a positive amount and sorts them with current-planet resources first and
 * larger amounts first within each group. It then reorders siblings, picks a selection, sizes
 * fillers, and freezes the grid layout before the tiles get explicit four-column navigation one by
 * one. Tiles call ToggleSelect on this module, which updates both tiles, scrolls, and refreshes
 * the detail panel.
 */
using DG.Tweening;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Navigation = UnityEngine.UI.Navigation;

public class InventoryResourceModule : MonoBehaviour
{
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private GridLayoutGroup gridLayoutGroup;
    [SerializeField]
    private ContentSizeFitter contentSizeFitter;
    [SerializeField, Space]
    private CanvasGroup selectedResourceCanvasGroup;
    [SerializeField]
    private ContentSizeFitter selectedResourceAmountContentSizeFitter;
    [SerializeField]
    private Image selectedResourceIcon;
    [SerializeField]
    private TextMeshProUGUI selectedResourceTitle;
    [SerializeField]
    private TextMeshProUGUI selectedResourceAmountText;
    [SerializeField, Space]
    private InventoryResourceItem resourceItemTemplate;
    [SerializeField]
    private GameObject emptyItemTemplate;
    [SerializeField, Space]
    private InventoryCustomResourceItem[] customResourceItems;
    
    private readonly Dictionary<ResourceType, InventoryResourceItem> _resourceItems = new Dictionary<ResourceType, InventoryResourceItem>();
    /// <summary>
    /// Filler cells that pad the grid to at least four full rows; the array length caps how many
    /// can be shown.
    /// </summary>
    private readonly GameObject[] _emptyItems = new GameObject[MinItemCount];

    public InventoryResourceItem SelectedItem { get; private set; }
    
    private Localize _resourceTitleLocalize;
    
    private const int ItemsInRow = 4;
    private const int MinColumns = ItemsInRow;
    /// <summary>
    /// Four columns times four rows gives 16 cells as the minimum visible grid.
    /// </summary>
    private const int MinItemCount = MinColumns * ItemsInRow;
    private InventoryResourceItem _firstItem;
    private RectTransform _selectedResourceContentFitterTransform;

    public void Initialize()
    {
        AssetManager.LoadSpriteAsset("SpriteAssets/UI/MagnifierDarkDisabled.asset");
        AssetManager.LoadSpriteAsset("SpriteAssets/UI/MagnifierDarkTransparent.asset");
        _resourceTitleLocalize = selectedResourceTitle.GetComponent<Localize>();
        _selectedResourceContentFitterTransform = selectedResourceAmountContentSizeFitter.GetComponent<RectTransform>();

        foreach (var customResourceItem in customResourceItems)
        {
            customResourceItem.Initialize();
        }

        // Indexes 0 to count-1 are cast to ResourceType, so this covers the members whose values
        // lie in that range.
        var resourcesCount = System.Enum.GetValues(typeof(ResourceType)).Length;

        for (var i = 0; i < resourcesCount; i++)
        {
            var resourceType = (ResourceType) i;

            if (resourceType == ResourceType.None)
            {
                continue;
            }

            // Crates are handled by a custom tile, so they never get a standard resource tile.
            if (resourceType == ResourceType.ResourceCrate)
            {
                continue;
            }

            // Types without UI data, or not flagged ShowInInventory, get no tile and never appear
            // in the dictionary.
            if (AssetManager.I.Assets.GetResourceUIData(resourceType, out var resourceUIData))
            {
                if (resourceUIData.ShowInInventory)
                {
                    var resourceItem = Instantiate(resourceItemTemplate, scrollRect.content);
                    resourceItem.name = $"InventoryResourceItem_{resourceType})";
                    resourceItem.Initialize(resourceType, this);
                    _resourceItems.Add(resourceType, resourceItem);
                }
            }
        }

        for (var i = 0; i < MinItemCount; i++)
        {
            var emptyItem = Instantiate(emptyItemTemplate, scrollRect.content);
            emptyItem.name = $"EmptyItem ({i})";
            _emptyItems[i] = emptyItem;
        }
    }

    public void Setup()
    {
        foreach (var customResourceItem in customResourceItems)
        {
            customResourceItem.Setup();
        }
        
        // Hide items without amount, show the rest
        foreach (var resourceItem in _resourceItems.Values)
        {
            // A zero or negative amount hides the tile. Visible tiles that are not yet loaded
            // switch to the spinner until their data arrives.
            if (resourceItem.Amount <= 0)
            {
                resourceItem.gameObject.SetActive(false);
            }
            else
            {
                resourceItem.gameObject.SetActive(true);
                if (!resourceItem.Loaded)
                {
                    resourceItem.ToggleLoadingVisuals(true);
                }
            }
        }

        //sort and save array
        var orderedActiveItems = _resourceItems.Values
            .Where(x => x.Amount > 0)
            .OrderByDescending(x => x.Amount)
            .ToArray();

        // LINQ ordering is stable, so this second sort keeps the amount order inside each group.
        // For example, planet resources 5 and 50 plus an off-planet 100 end up ordered 50, 5, 100.
        orderedActiveItems = orderedActiveItems
            .OrderByDescending(x => LevelManager.I.CurrentLevel.PlanetData.Resources.Contains(x.ResourceType))
            .ToArray();

        // With only the Tickets tile active this is 1, so the first sorted resource goes to
        // sibling index 1.
        var firstItemSiblingIndex = customResourceItems.Count(x => x.IsResourceActive());
        
        for (var i = 0; i < orderedActiveItems.Length; i++)
        {
            orderedActiveItems[i].transform.SetSiblingIndex(i + firstItemSiblingIndex);
        }

        // A new default selection is made only when nothing is selected or the selected amount has
        // dropped to zero; otherwise the existing selection's panel is just refreshed.
        if (SelectedItem == null || SelectedItem.Amount == 0)
        {
            if (orderedActiveItems.Length != 0)
            {
                ToggleSelect(orderedActiveItems[0]);
            }
        }
        else
        {
            SetupSelectedResource();
        }

        CheckEmptyItems();

        // Bottom padding of half the viewport height lets the last rows scroll up toward the
        // middle.
        scrollRect.content.GetComponent<GridLayoutGroup>().padding.bottom = (int)(scrollRect.viewport.rect.height / 2f);

        // Positions are frozen after this rebuild, so sibling order and filler visibility must be
        // settled before it runs.
        RebuildLayouts();

        // Tiles are set up in display order. After each tile that was not loaded yet, the
        // coroutine waits 5 ms of real time, which spreads the data loads over several frames.
        StartCoroutine(IeSetupOrderedItems());

        IEnumerator IeSetupOrderedItems()
        {
            for (var i = 0; i < orderedActiveItems.Length; i++)
            {
                var item = orderedActiveItems[i];

                var newNavigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnDown = GetSelectOnDown(i, orderedActiveItems),
                    selectOnLeft = GetSelectOnLeft(i, orderedActiveItems),
                    selectOnRight = GetSelectOnRight(i, orderedActiveItems),
                    selectOnUp = GetSelectOnUp(i, orderedActiveItems)
                };

                item.Setup(newNavigation);

                if (!item.Loaded)
                {
                    yield return new WaitForSecondsRealtime(0.005f);
                }
            }
        }
    }
    
    /// <summary>
    /// Moves one row down. If no tile sits there, it falls back to the last tile; for example, with
    /// 7 tiles, index 5 goes to index 6.
    /// </summary>
    private static Selectable GetSelectOnDown(int i, IReadOnlyList<InventoryResourceItem> array)
    {
        if (i + ItemsInRow < array.Count)
        {
            return array[i + ItemsInRow];
        }
        
        return array[array.Count - 1];
    }

    /// <summary>
    /// Column 0 has no left neighbour; for example, index 4 gets null and index 5 gets index 4.
    /// </summary>
    private static Selectable GetSelectOnLeft(int i, IReadOnlyList<InventoryResourceItem> array)
    {
        if (i % ItemsInRow != 0) //not left most
        {
           return array[i - 1]; 
        }

        return null;
    }

    /// <summary>
    /// The last column (index 3, 7, ...) and the final tile have no right neighbour.
    /// </summary>
    private static Selectable GetSelectOnRight(int i, IReadOnlyList<InventoryResourceItem> array)
    {
        if ((i+1) % ItemsInRow == 0) //right most
        {
            return null;
        }

        if ((i+1) >= array.Count) //last item
        {
            return null;
        }

        return array[i + 1];
    }

    /// <summary>
    /// Any tile in the first row, index 0 to 3, has no upward target.
    /// </summary>
    private static Selectable GetSelectOnUp(int i, IReadOnlyList<InventoryResourceItem> array)
    {
        if (i - ItemsInRow >= 0)
        {
            return array[i - ItemsInRow];
        }

        return null;
    }

    private void CheckEmptyItems()
    {
        // The active custom tiles count toward the filled cells.
        var activeCustomResources = customResourceItems.Count(x => x.IsResourceActive());
        
        var activeItemsCount = _resourceItems.Values
            .Count(x => x.Amount > 0) + activeCustomResources;
        
        // For example, 6 active tiles give 16 - 6 = 10 fillers, and the grid does not scroll.
        var itemsToToggle = Mathf.Max(0, MinItemCount - activeItemsCount);

        if (activeItemsCount > MinItemCount)
        {
            scrollRect.enabled = true;
            // For example, 18 active tiles give 0 + (4 - 18 % 4) = 2 fillers to finish the last
            // row. With exactly 20 active tiles, 20 % 4 is 0, so 4 fillers are added.
            itemsToToggle += ItemsInRow - activeItemsCount % ItemsInRow; //compensate for unfinished rows
        }
        else
        {
            scrollRect.enabled = false;
        }

        for (var i = 0; i < _emptyItems.Length; i++)
        {
            _emptyItems[i].SetActive(i < itemsToToggle);
        }
    }

    /// <summary>
    /// The grid and fitter are enabled only for one immediate rebuild and then disabled, so the
    /// positions they compute stay fixed afterwards.
    /// </summary>
    private void RebuildLayouts()
    {
        gridLayoutGroup.enabled = true;
        contentSizeFitter.enabled = true;
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        gridLayoutGroup.enabled = false;
        contentSizeFitter.enabled = false;
    }

    public void ToggleSelect(InventoryResourceItem itemToToggle)
    {
        if (SelectedItem == itemToToggle)
        {
            return;
        }

        // Scrolling happens only when replacing an earlier selection, so the automatic first pick
        // in Setup leaves the scroll position alone.
        var scroll = SelectedItem != null;

        if (SelectedItem != null)
        {
            SelectedItem.ToggleSelect(false);
        }

        SelectedItem = itemToToggle;
        SelectedItem.ToggleSelect(true);

        if (scroll)
        {
            Scroll();
        }

        // The detail panel fades in over 0.1 s from its current alpha, and only when it is not
        // already fully visible.
        if (selectedResourceCanvasGroup.alpha < 1f)
        {
            CustomAnimator.Play(GameUI.I, new TransitionCanvasGroupAlpha(selectedResourceCanvasGroup, 0.1f,
                selectedResourceCanvasGroup.alpha, 1f, Curves.easeIn));
        }

        SetupSelectedResource();
    }

    private void Scroll()
    {
        var itemRect = SelectedItem.GetComponent<RectTransform>();

        // For example, an item at local y -300 with height 200 gives newYPos 300 - 100 = 200 and a
        // target of 200 - 100 = 100.
        var toCenterYOffset = itemRect.rect.height / 2f;

        var newYPos = -itemRect.localPosition.y - toCenterYOffset;

        // For example, an item at local y -150 with height 200 gives 50, which is below 100, so
        // the content snaps back to the top at 0.
        if (newYPos < 100f) //Magical fraction to expose non selected top row to avoid blocking UI by grid layout.
        {
            newYPos = 0;
            toCenterYOffset = 0;
        }

        scrollRect.content.DOAnchorPosY(newYPos - toCenterYOffset, 0.25f);
    }

    private void SetupSelectedResource()
    {
        if (SelectedItem == null)
        {
            return;
        }

        // The title uses the localization term "Resources/" followed by the enum name.
        _resourceTitleLocalize.SetTerm($"Resources/{SelectedItem.ResourceType}");
        selectedResourceAmountText.text = $"{SelectedItem.Amount:N0}";
        // The icon stays hidden until the sprite callback assigns the newly selected resource's
        // sprite.
        selectedResourceIcon.enabled = false;

        AssetData.LoadResourceData($"{SelectedItem.ResourceType}", resourceData => { UpdateResourceAmountText(resourceData); });
    }

    private void UpdateResourceAmountText(ResourceData resourceData)
    {
        resourceData.LoadSprite(sprite =>
        {
            selectedResourceIcon.enabled = true;
            selectedResourceIcon.sprite = sprite;

            // After the icon appears, the amount row's content-size fitter is rebuilt at once so
            // the row resizes to fit.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_selectedResourceContentFitterTransform);
        });
    }
}
