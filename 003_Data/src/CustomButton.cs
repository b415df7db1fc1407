/*
 * Selectable button that plays a click sound and raises onClick, animates scale and color when
 * enabled or disabled, and hands selection to its player's selection controller. Initialize runs
 * from Awake and OnEnable unless initializeManually is set. It restarts the lookup of the player
 * from a parent GameScreen or PlayerScreen and, on its first run, caches the target graphic's
 * rect, scale and color. Enable, Disable and Pop run their transitions under one process handle on
 * the shared ProcessManager, and OnDisable kills both handles. _hasSelection, kept by OnSelect and
 * OnDeselect, decides whether a click counts and how a release looks.
 */
using System.Collections.Generic;
using Rennotra.ProcessManagement;
using UI.Elements.Selectable;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class CustomButton : Selectable, IPointerClickHandler
{
    [SerializeField] private bool isSelectable = true;
    /// <summary>
    /// When isSelectable is also set, clicks count only while the button holds selection.
    /// </summary>
    [SerializeField] private bool requiresPlayer = true;
    [SerializeField] private bool unscaledTime = true;
    
    [Space]
    [SerializeField] private bool initializeManually;

    [Space]
    [SerializeField] private UnityEvent onClick;
    public UnityEvent OnClick => onClick;
    [SerializeField] private UnityEvent onSelect;
    [SerializeField] private UnityEvent onDeSelect;

    [SerializeField] protected SelectableAnimator selectableAnimator;
    
    [Space]
    [SerializeField] private SoundManager.ButtonType soundType;

    private readonly ProcessHandle _animationProcess = new ProcessHandle($"{nameof(CustomButton)}/Animation");
    private readonly ProcessHandle _setPlayerProcess = new ProcessHandle($"{nameof(CustomButton)}/SetPlayer");

    private bool _initialized;
    protected bool _pointerDown;
    protected bool _isPointerInside;
    private bool _hasSelection;

    private RectTransform _targetRect;
    private Color _defaultColor;
    private Vector3 _defaultScale;

    private Player _player;

    private ProcessManager _processManager;

    private const float ToggleDuration = 0.1f;
    
    protected override void OnEnable()
    {
        base.OnEnable();
        
        if(!initializeManually)
            Initialize();
        
        // Restores the cached default scale and color, which a disable or pop animation may have
        // left changed.
        if(_initialized && IsInteractable() && targetGraphic != null)
        {
            _targetRect.localScale = _defaultScale;
            targetGraphic.color = _defaultColor;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        
        // _processManager stays null until Initialize runs.
        if(_processManager != null)
        {
            _processManager.Kill(_animationProcess);
            _processManager.Kill(_setPlayerProcess);
        }
        
        if(_initialized && !IsInteractable())
            targetGraphic.color = colors.disabledColor;
    }

    protected override void Awake()
    {
        base.Awake();
        
        if(!initializeManually)
            Initialize();
    }

    /// <summary>
    /// Resolves _player once: a parent GameScreen takes priority over a PlayerScreen, and the
    /// coroutine waits one frame at a time until that screen's player exists. With neither parent,
    /// _player stays null and Select does nothing.
    /// </summary>
    private System.Collections.IEnumerator SetPlayer()
    {
        if(_player != null)
            yield break;
        
        GameScreen gameScreen = GetComponentInParent<GameScreen>();
        
        if (gameScreen != null)
        {
            while (gameScreen.MainPlayer == null)
                yield return null;

            _player = gameScreen.MainPlayer;
            yield break;
        }
        
        UI.PerPlayerUI.PlayerScreen playerScreen = GetComponentInParent<UI.PerPlayerUI.PlayerScreen>();

        if (playerScreen == null) yield break;
        
        while (playerScreen.Player == null)
            yield return null;
        _player = playerScreen.Player;
    }

    public void Initialize()
    {
        _processManager = AssetManager.I.ProcessManager;

        // Runs on every call, before the _initialized check, but SetPlayer exits at once when
        // _player is already set.
        _processManager.Run(_setPlayerProcess, SetPlayer());
        
        // Defaults are captured only once, so later calls cannot record a half-animated scale or
        // color as the default.
        if(_initialized)
            return;

        if (targetGraphic != null)
        {
            _targetRect = targetGraphic.rectTransform;
            _defaultScale = _targetRect.localScale;
            _defaultColor = targetGraphic.color;
        }
        
        _initialized = true;
    }

    public void Enable(bool animate = true, bool appear = false, System.Action callback = null)
    {
        if(IsInteractable() && gameObject.activeSelf)
            return;

        interactable = true;
        Initialize();
        gameObject.SetActive(true);

        // Without animation the scale snaps to one, not to the cached default scale.
        if (!animate)
        {
            targetGraphic.color = _defaultColor;
            _targetRect.localScale = Vector3.one;
            return;
        }
        
        // Both transitions last ToggleDuration (0.1 s): the scale goes to one, from zero if appear
        // is set and otherwise from the current scale, and the color returns to the default.
        var coroutines = new List<System.Collections.IEnumerator>
        {
            new TransitionLocalScale(_targetRect, ToggleDuration, appear ? Vector3.zero : _targetRect.localScale, Vector3.one, Curves.smooth, type: CustomTransition.Type.Linear).GetTransition(unscaledTime),
            new TransitionGraphicColor(targetGraphic, ToggleDuration, targetGraphic.color, _defaultColor, Curves.smooth, type: CustomTransition.Type.Linear).GetTransition(unscaledTime)
        };
        
        _processManager.Run(_animationProcess, coroutines.ToArray(), callback);
    }

    public void Disable(bool animate = true, bool hide = false, System.Action callback = null)
    {
        if(!IsInteractable())
            return;
        
        interactable = false;
        Initialize();

        // hide shrinks the button to zero and then deactivates the object; otherwise the scale
        // ends at one.
        var target = hide ? Vector3.zero : Vector3.one;

        // An object inactive in the hierarchy gets the end state at once, and callback runs before
        // Disable returns.
        if (!animate || !gameObject.activeInHierarchy)
        {
            targetGraphic.color = colors.disabledColor;
            _targetRect.localScale = target;
            
            if(hide)
                gameObject.SetActive(false);
            
            callback?.Invoke();
            return;
        }
        
        var coroutines = new List<System.Collections.IEnumerator>
        {
            new TransitionLocalScale(_targetRect, ToggleDuration, _targetRect.localScale, target, Curves.smooth, type: CustomTransition.Type.Linear).GetTransition(unscaledTime),
            new TransitionGraphicColor(targetGraphic, ToggleDuration, targetGraphic.color, colors.disabledColor, Curves.smooth, type: CustomTransition.Type.Linear).GetTransition(unscaledTime)
        };
        
        // The first delegate deactivates the object when hide is set and invokes callback; the
        // second sets the animator back to normal.
        _processManager.Run(_animationProcess, coroutines.ToArray(), () =>
        {
            if(hide)
                gameObject.SetActive(false);
            
            callback?.Invoke();
            
        }, () => selectableAnimator.SetNormal());
    }

    public void Pop()
    {
        _processManager.Run(_animationProcess, new TransitionLocalScale(_targetRect, AssetManager.I.Curves.ButtonPop).GetTransition(unscaledTime));
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if(!IsInteractable())
            return;
        
        // A non-selectable button shows only the pressed state; a selectable one asks its player
        // to select it.
        if (isSelectable)
            Select();
        else
            selectableAnimator.SetPressed();
        
        _pointerDown = true;
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if(!IsInteractable())
            return;
        
        // A selected button keeps its selected look on release.
        if(!_hasSelection)
            selectableAnimator.SetNormal();
        
        _pointerDown = false;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if(!IsInteractable())
            return;
        
        if (isSelectable && !_hasSelection && requiresPlayer) 
            return;
        
        // Suspend plays no click sound.
        if(soundType != SoundManager.ButtonType.Suspend)
            SoundManager.I.ButtonClick(soundType);
        
        onClick?.Invoke();
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        _isPointerInside = true;
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        _isPointerInside = false;
        base.OnPointerExit(eventData);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        if(!isSelectable)
            return;
        
        _hasSelection = true;
        onSelect?.Invoke();
        
        // Stops any running enable, disable or pop transition before showing the selected state.
        _processManager.Kill(_animationProcess);
        selectableAnimator.SetSelected();
        
        SoundManager.I.ButtonClick(SoundManager.ButtonType.Settings);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        if(!isSelectable)
            return;
        
        _hasSelection = false;
        onDeSelect?.Invoke();
        
        _processManager.Kill(_animationProcess);
        selectableAnimator.SetNormal();
    }

    public override void Select()
    {
        if(!isSelectable)
            return;
        
        // Nothing happens without a resolved player or while that player's event system is already
        // selecting.
        if (_player == null || _player.Controls.SelectionController.MultiplayerEventSystem.alreadySelecting)
            return;

        _player.Controls.SelectionController.SetSelectedObject(this);
    }
}
