/*
 * Shows a strip of resource counters whose slots are recycled as new resource types arrive, and
 * fades the panel in and out. Initialize wires up the save data, the process manager and the event
 * listeners, and must run before Show or SetResource. SetResource either updates a visible counter
 * or, after loading the resource data asynchronously, rotates every element one slot right and
 * reuses the last one for the new type at slot 0. UpdateResourcePanel resizes the backing to the
 * visible count. Show, Hide and HideAfterDelay share ShowIndex, so a later Show cancels a pending
 * delayed hide.
 */
using DG.Tweening;
using Rennotra.ProcessManagement;
using InputManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ResourcePanel : MonoBehaviour
{
    #region Initialization
    [Space]
    [SerializeField] private RectTransform rect;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private GameObject inventoryPanel;
    [SerializeField] private GameObject mapPanel;
    [SerializeField] private TextMeshProUGUI controlsText;
    [SerializeField] private TextMeshProUGUI openLevelMapText;

    [Space]
    [SerializeField] private float positionTop;
    [SerializeField] private LayoutData _horizontalLayoutData;

    [Space]
    [SerializeField] private ResourceType[] _defaultResources;
    [SerializeField] private ResourcePanelElement[] _resourcePanelElements;
    /// <summary>
    /// True while shown; Show and Hide use it to skip repeated calls, though Show still refreshes
    /// texts, layout and position before returning.
    /// </summary>
    public bool Active { get; private set; }
    /// <summary>
    /// Incremented on each Show; HideAfterDelay hides only if this still equals the value its
    /// caller passed.
    /// </summary>
    public int ShowIndex { get; private set; }

    /// <summary>
    /// Types whose resource data is still loading, so repeated SetResource calls for the same type
    /// during that load don't start a second one.
    /// </summary>
    private readonly HashSet<ResourceType> _resourceQueue = new();
    private ResourceSave _resourceSave;
    /// <summary>
    /// Last count applied by UpdateResourcePanel; it starts at 0 to match the zero width set in
    /// Initialize.
    /// </summary>
    private int _visibleResourceCount = 0;
    /// <summary>
    /// Number of slots counted as visible: 6 with more than one player, otherwise 3, recomputed on
    /// each Show.
    /// </summary>
    private int _maxResourceCount = 6;

    private Coroutine _hideCoroutine;
    private Coroutine[] _sizeCoroutines;
    private const float ToggleDuration = 0.1f;

    private ProcessManager _processManager;
    /// <summary>
    /// One handle for the fade, so Show, Hide and OnDisable all address the same running
    /// transition.
    /// </summary>
    private readonly ProcessHandle _visibilityProcess = new ProcessHandle("ResourcePanel/Visibility");

    private void OnDestroy()
    {
        // Removes both subscriptions added in Initialize.
        EventManager.Events.OnActiveResourcesChanged.RemoveListener(PreviewResources);

        if (InputManager.I) InputManager.I.OnSplitScreenUpdated -= OnSplitScreenUpdated;
    }

    private void OnDisable()
    {
        // Stops any running fade so it doesn't keep driving the canvas group while the panel is
        // disabled.
        _processManager.Kill(_visibilityProcess);
    }

    public void Initialize()
    {
        _resourceSave = SaveManager.I.Resources;
        _processManager = AssetManager.I.ProcessManager;

        // Width and _visibleResourceCount both start at 0, so the first UpdateResourcePanel call
        // with visible elements sets the real width.
        _horizontalLayoutData._layoutParent.sizeDelta = _horizontalLayoutData._layoutParent.sizeDelta.SetX(0);

        // Each element's starting slot is its array position, so the pivot indices begin as
        // 0..Length-1, and every element starts inactive.
        for (int i = 0; i < _resourcePanelElements.Length; i++) _resourcePanelElements[i].Initialize(i);

        // Seeds the panel with the default resources from their saved amounts, without animation.
        foreach (ResourceType t in _defaultResources)
        {
            int n = _resourceSave.GetResourceAmount(t);
            SetResource(t, n, false);
        }

        // The inventory panel is hidden on the level with index 0.
        inventoryPanel.SetActive(GameUI.I.CurrentLevelData.Index != 0);

        Hide(false);
        EventManager.Events.OnActiveResourcesChanged.AddListener(PreviewResources);
        InputManager.I.OnSplitScreenUpdated += OnSplitScreenUpdated;
    }
    #endregion

    #region Visibility
    public void Show(bool animate = true)
    {
        // Rebuilt on every Show so the hints match the input devices of all current players.
        openLevelMapText.text = InputSpriteHandler.GetSpriteStringForAllPlayers("Map",
            new InputSpriteConfig(color: "#ffbf00", size: "170", offset: "0"));
        controlsText.text = InputSpriteHandler.GetSpriteStringForAllPlayers("SwitchTool",
                new InputSpriteConfig(color: "#ffbf00", size: "170", offset: "0"));

        // Invalidates any HideAfterDelay started with the previous value.
        ShowIndex++;

        SetMaxVisibleResourceCount();

        // A delayed hide queued earlier is stopped so it can't fade out the panel being shown.
        if (_hideCoroutine != null)
        {
            GameUI.I.StopCoroutine(_hideCoroutine);
        }

        UpdateLayout();
        UpdatePosition();
        // Already visible, so the refresh above is all that is needed.
        if (Active)
        {
            return;
        }
        
        Active = true;

        if (animate)
        {
            IEnumerator tr = new TransitionCanvasGroupAlpha(canvasGroup, ToggleDuration, canvasGroup.alpha, 1, Curves.smooth).GetTransition();
            // Raycasts are enabled only when the fade finishes, so the panel takes no clicks while
            // fading in.
            _processManager.Run(_visibilityProcess, tr, () => { canvasGroup.blocksRaycasts = true; }, null);
        }
        else
        {
            // Killing the handle stops a fade still in progress so it can't override the alpha set
            // next.
            _processManager.Kill(_visibilityProcess);
            canvasGroup.alpha = 1.0f;
            canvasGroup.blocksRaycasts = true;
        }
    }

    public void Hide(bool animate = true)
    {
        if (!Active)
        {
            return;
        }

        Active = false;
        // Clicks are blocked at once, before the fade-out starts, whereas Show enables them only
        // at the end.
        canvasGroup.blocksRaycasts = false;

        if (animate)
        {
            IEnumerator tr = new TransitionCanvasGroupAlpha(canvasGroup, ToggleDuration, canvasGroup.alpha, 0, Curves.smooth).GetTransition();
            _processManager.Run(_visibilityProcess, tr, null, null);
        }
        else
        {
            _processManager.Kill(_visibilityProcess);
            canvasGroup.alpha = 0;
        }
    }
    #endregion

    #region Resources
    /// <summary>
    /// Updates the counter for resourceType if it sits in a visible slot; otherwise it loads the
    /// type's data and inserts it at slot 0. A counter at an index at or beyond _maxResourceCount
    /// doesn't count as a match, so the type is inserted again. An inserted counter shows the saved
    /// amount, not the amount argument.
    /// </summary>
    public void SetResource(ResourceType resourceType, int amount, bool animate = true)
    {
        // Any resource change cancels a pending delayed hide.
        if (_hideCoroutine != null)
        {
            GameUI.I.StopCoroutine(_hideCoroutine);
        }

        foreach (ResourcePanelElement element in _resourcePanelElements)
        {
            if (element.ResourceType == resourceType && element.PivotIndex < _maxResourceCount)
            {
                element.SetAmount(amount);
                return;
            }
        }

        // A load for this type is already pending and will add it.
        if (_resourceQueue.Contains(resourceType))
        {
            return;
        }

        _resourceQueue.Add(resourceType);
        AssetData.LoadResourceData($"{resourceType}", resourceData =>
        {
            // Types not meant for the panel leave it unchanged.
            if (!resourceData.ShowInResourcePanel)
                return;

            // Rotates every element one slot to the right, so the pivot indices stay a permutation
            // of 0..Length-1. With 6 elements, the one at slot 5 becomes 6, which equals Length,
            // and is reused at slot 0, while the others move from 0..4 to 1..5.
            foreach (var element in _resourcePanelElements)
            {
                element.SetPivotIndex(element.PivotIndex + 1);
                if (element.PivotIndex != _resourcePanelElements.Length)
                {
                    // _layoutPivots needs at least as many entries as there are elements.
                    element.Move(_horizontalLayoutData._layoutPivots[element.PivotIndex].anchoredPosition);
                }
                else
                {
                    // The recycled element jumps without animation to the slide-in point, takes
                    // the new type and saved amount, then animates into slot 0; its sprite arrives
                    // through a separate asynchronous load.
                    element.Move(_horizontalLayoutData._slideInPivot.anchoredPosition, false);
                    element.Setup(resourceType, _resourceSave.GetResourceAmount(resourceType));
                    resourceData.LoadSprite(sprite => { element.SetSprite(sprite); });
                    element.SetPivotIndex(0);
                    element.Move(_horizontalLayoutData._layoutPivots[0].anchoredPosition);
                }
            }

            UpdateResourcePanel(animate);
            _resourceQueue.Remove(resourceType);
        });
    }

    public void Refresh(ResourceType resourceType, bool animate = true)
    {
        SetResource(resourceType, _resourceSave.GetResourceAmount(resourceType), animate);
    }

    /// <summary>
    /// Hides after delay seconds unless Show ran in the meantime. If ShowIndex already differs from
    /// hideIndex, nothing is scheduled, and the coroutine checks again after the wait. The wait
    /// uses real time, so a paused time scale doesn't stretch it, and the coroutine runs on
    /// GameUI.I rather than on this panel.
    /// </summary>
    public void HideAfterDelay(int hideIndex, float delay = 0.5f)
    {
        IEnumerator DelayCoroutine()
        {
            yield return new WaitForSecondsRealtime(delay);

            if (ShowIndex == hideIndex)
                Hide();

            _hideCoroutine = null;
        }

        if (ShowIndex != hideIndex)
        {
            return;
        }

        if (_hideCoroutine != null)
        {
            GameUI.I.StopCoroutine(_hideCoroutine);
        }
        
        _hideCoroutine = GameUI.I.StartCoroutine(DelayCoroutine());
    }

    /// <summary>
    /// Returns the target for resource effects: the element's RectTransform when the type sits in
    /// slots 1 to _maxResourceCount - 1, otherwise the shared particle pivot (type absent, at slot
    /// 0, or outside the visible slots). With 3 visible slots, index 2 returns the element and
    /// index 3 returns the particle pivot.
    /// </summary>
    public RectTransform GetResourcePivot(ResourceType resourceType)
    {
        if (_resourcePanelElements.All(x => x.ResourceType != resourceType))
            return _horizontalLayoutData._particlePivot;

        var element = _resourcePanelElements.First(x => x.ResourceType == resourceType);

        if (element.PivotIndex == 0)
            return _horizontalLayoutData._particlePivot;

        if (element.PivotIndex >= _maxResourceCount)
            return _horizontalLayoutData._particlePivot;

        return element.RectTransform;
    }

    public RectTransform GetResourcePivotByIndex(int index)
    {
        // Out-of-range indices clamp to the ends: with 6 pivots, -1 gives pivot 0 and 9 gives
        // pivot 5.
        return _horizontalLayoutData._layoutPivots[Mathf.Clamp(index, 0, _horizontalLayoutData._layoutPivots.Length - 1)];
    }
    #endregion

    #region Management
    private void SetMaxVisibleResourceCount()
    {
        _maxResourceCount = LevelManager.I.CurrentLevel.Players.Count > 1 ? 6 : 3;
        // Applies the new limit at once, without animation.
        UpdateResourcePanel(false);
    }

    public void OpenInventoryButton()
    {
        // Works only outside the tutorial and the menu level. It opens the inventory of the first
        // player whose input user resolves and uses keyboard and mouse, then stops.
        if (LevelManager.I.CurrentLevel is not World.Tutorial.TutorialLevel && LevelManager.I.CurrentLevel.Index != GameManager.MENU_LEVEL_INDEX)
        {
            foreach (var player in LevelManager.I.CurrentLevel.Players)
            {
                if(player.User.TryGetTarget(out InputUser user) && user.PCDeviceType == DeviceTypeInput.DeviceTypeKeyboardMouse)
                {
                    player.PlayerCanvas.OpenInventoryScreen();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Inspector-set layout: width per visible resource plus padding, the parent that gets resized,
    /// the slide-in start point, the particle target, and one pivot per slot, indexed by
    /// PivotIndex.
    /// </summary>
    [System.Serializable]
    private struct LayoutData
    {
        public float _panelPadding;
        public float _panelSizePerResource;
        public RectTransform _layoutParent;
        public RectTransform _slideInPivot;
        public RectTransform _particlePivot;
        public RectTransform[] _layoutPivots;
    }

    /// <summary>
    /// Resizes the backing to the number of active elements, capped at _maxResourceCount, and does
    /// nothing if that count is unchanged since the last call. With no visible elements it
    /// deactivates the whole panel GameObject, which also triggers OnDisable.
    /// </summary>
    private void UpdateResourcePanel(bool animate = true)
    {
        int visibleCount = Mathf.Min(_maxResourceCount, _resourcePanelElements.Count(x => x.gameObject.activeInHierarchy));

        if (_visibleResourceCount == visibleCount)
        {
            return;
        }

        _visibleResourceCount = visibleCount;
        if (_visibleResourceCount == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        float padding = _horizontalLayoutData._panelPadding;
        // For example, 80 per resource, padding 20 and 3 visible give 80 * 3 + 20 = 260.
        float width = _horizontalLayoutData._panelSizePerResource * _visibleResourceCount + padding;
        Vector2 destination = _horizontalLayoutData._layoutParent.sizeDelta.SetX(width);

        if (animate)
        {
            TransitionSizeDelta tr = new TransitionSizeDelta(_horizontalLayoutData._layoutParent, ToggleDuration,
                _horizontalLayoutData._layoutParent.sizeDelta, destination, Curves.smooth);

            CustomAnimator.Play(LevelManager.I, tr, ref _sizeCoroutines, true);
        }
        else
        {
            _horizontalLayoutData._layoutParent.sizeDelta = destination;
        }

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Snaps every element to its slot pivot, stopping any moves in progress, then resizes without
    /// animation.
    /// </summary>
    private void UpdateLayout()
    {
        foreach (var element in _resourcePanelElements)
        {
            element.Move(_horizontalLayoutData._layoutPivots[element.PivotIndex].anchoredPosition, false);
        }


        UpdateResourcePanel(false);
    }

    private void UpdatePosition()
    {        
        float y = positionTop;

        // Keeps the default top offset except for four players, or two players with split-screen
        // preset 1, which use -40.
        switch (LevelManager.I.CurrentLevel.Players.Count)
        {
            case 2 when SaveManager.I.Settings.SplitScreenPreset == 1:
            case 4:
                y = -40;
                break;
        }

        rect.anchoredPosition = rect.anchoredPosition.SetY(y);
    }
    #endregion

    #region Callbacks
    private void PreviewResources(ResourceType[] resourceTypes)
    {
        // Resource change events are ignored while GameUI has no current screen.
        if(GameUI.I.CurrentScreen == null)
        {
            return;
        }

        foreach(ResourceType resourceType in resourceTypes)
        {
            SetResource(resourceType, _resourceSave.GetResourceAmount(resourceType));
        }
    }

    /// <summary>
    /// Recomputes the vertical position, since UpdatePosition depends on the split-screen preset.
    /// </summary>
    private void OnSplitScreenUpdated()
    {
        UpdatePosition();
    }
    #endregion
}
