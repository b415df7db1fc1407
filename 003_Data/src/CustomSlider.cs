/*
 * Slider stepped by a player's input actions: Enable subscribes UILeftShoulder and UIRightShoulder
 * to coroutines that lower or raise the value while held, and UIButtonRight to a submit action. In
 * the default continuous mode each frame adds sensitivity times unscaled delta time, growing 3%
 * per frame. EnableIncremental switches to discrete steps every 0.2 s that grow 1.5x per step.
 * Value changes play the Select sound except at either end, pointer input is ignored unless
 * enableClick is set, and both stepping processes are killed on disable and destroy.
 */
using System.Collections;
using Rennotra.ProcessManagement;
using UI.Elements.Selectable;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using RangeAttribute = UnityEngine.RangeAttribute;

public class CustomSlider : Slider
{
    [SerializeField] private SelectableAnimator selectableAnimator;
    [Header("CustomSlider")]
    [SerializeField] private float sensitivity = 1f;
    [SerializeField] private bool enableClick;
    
    private bool _isEnabled;
    private System.Action _submitAction;

    /// <summary>
    /// In the step formula (_maxStep * 0.01) / _maxStep reduces to 0.01, so this sets the base
    /// incremental step before acceleration.
    /// </summary>
    private const float MaxStepPercentageIncrement = .01f;
    private PlayerControls _selectedPlayerControls;
    private bool _isIncremental;
    private float _minStepThreshold;
    private float _maxStep;

    private readonly WaitForSeconds _incrementalDelay = new WaitForSeconds(0.2f);

    private readonly ProcessHandle _increaseProcess = new ProcessHandle($"{nameof(CustomSlider)}/Increase");
    private readonly ProcessHandle _decreaseProcess = new ProcessHandle($"{nameof(CustomSlider)}/Decrease");

    private Rennotra.ProcessManagement.ProcessManager _processManager;
    
    protected override void Start()
    {
        // _processManager stays null until Start, which the null checks in OnDisable and OnDestroy
        // allow for.
        _processManager = AssetManager.I.ProcessManager;
        
        base.Start();
    }

    protected override void OnDestroy()
    {
        // Removes the input listeners before the object goes away.
        Disable();

        if (_processManager)
        {
            _processManager.Kill(_increaseProcess);
            _processManager.Kill(_decreaseProcess);
        }
        
        base.OnDestroy();
    }

    protected override void OnDisable()
    {
        if (_processManager)
        {
            _processManager.Kill(_increaseProcess);
            _processManager.Kill(_decreaseProcess);
        }
        
        base.OnDisable();
    }
    
    private void Enable(PlayerControls playerControls)
    {
        // A repeat call while enabled keeps the first controls and ignores the new ones.
        if(_isEnabled)
            return;
        
        // Listeners left on controls from an earlier Enable are removed before new ones are added.
        if(_selectedPlayerControls != null)
            RemoveListeners();
        
        _isEnabled = true;
        interactable = true;
        
        selectableAnimator.SetNormal();
        
        _selectedPlayerControls = playerControls;
        _selectedPlayerControls.AddListener("UILeftShoulder", OnLeftShoulder);
        _selectedPlayerControls.AddListener("UIRightShoulder", OnRightShoulder);
        _selectedPlayerControls.AddListener("UIButtonRight", OnSelect);
    }

    public void EnableIncremental(PlayerControls playerControls, float maxStep)
    {
        _isIncremental = true;

        Enable(playerControls);

        // maxStep counts positions and _maxStep counts the gaps between them: maxStep 5 gives
        // _maxStep 4 and a minimum step of 1/4 = 0.25.
        _maxStep = maxStep - 1;
        _minStepThreshold = _maxStep == 0f ? 1 : 1f / _maxStep;

        // A single position (maxStep 1) pins the value at 1 and disables the slider.
        if (_maxStep == 0f)
        {
            value = 1f;
            Disable();
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        
        selectableAnimator.SetSelected();

        SoundManager.I.ButtonClick(SoundManager.ButtonType.Settings);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        
        selectableAnimator.SetNormal();
    }
    
    public void Disable()
    {
        if(!_isEnabled)
            return;
        
        _isEnabled = false;
        interactable = false;
        
        selectableAnimator.SetDisabled();
        
        RemoveListeners();
    }
    
    private void RemoveListeners()
    {
        if(_selectedPlayerControls == null)
            return;
        
        _selectedPlayerControls.RemoveListener("UILeftShoulder", OnLeftShoulder);
        _selectedPlayerControls.RemoveListener("UIRightShoulder", OnRightShoulder);
        _selectedPlayerControls.RemoveListener("UIButtonRight", OnSelect);
    }
  
    private void OnLeftShoulder(InputAction.CallbackContext context)
    {
        switch (context.phase)
        {
            // Starting one direction stops the other, so with both shoulders held the latest press
            // wins.
            case InputActionPhase.Started:
                _processManager.Run(_decreaseProcess, Decrease());
                _processManager.Kill(_increaseProcess);
                break;
            
            case InputActionPhase.Canceled:
                _processManager.Kill(_decreaseProcess);
                break;
        }
    }
    
    private void OnRightShoulder(InputAction.CallbackContext context)
    {
        switch (context.phase)
        {
            case InputActionPhase.Started:
                _processManager.Run(_increaseProcess, Increase());
                _processManager.Kill(_decreaseProcess);
                break;
            
            case InputActionPhase.Canceled:
                _processManager.Kill(_increaseProcess);
                break;
        }
    }
    
    private void OnSelect(InputAction.CallbackContext context)
    {
        if(context.phase != InputActionPhase.Performed)
            return;
        
        _submitAction?.Invoke();
    }

    public void IncreaseClick()
    {
        // One incremental step is the larger of 0.01 and _minStepThreshold; continuous mode moves
        // by one frame's worth of sensitivity.
        if (_isIncremental)
            value += Mathf.Max((_maxStep * MaxStepPercentageIncrement) / _maxStep, _minStepThreshold);
        else
            value += sensitivity * Time.unscaledDeltaTime;
    }

    private IEnumerator Increase()
    {
        float acceleratorValue = 1f;

        // The base Slider clamps value, so the last step lands exactly on maxValue and ends the
        // loop.
        while (value < maxValue)
        {
            if (_isIncremental)
            {
                // With _maxStep 4 each step stays at 0.25 until 0.01 * 1.5^n passes 0.25, which
                // first happens at n = 8.
                value += Mathf.Max((_maxStep * MaxStepPercentageIncrement) / _maxStep * acceleratorValue, _minStepThreshold);
                acceleratorValue *= 1.5f;
            }
            else
            {
                // This step depends on frame time and grows 3% per frame, so holding longer speeds
                // up the slide.
                value += sensitivity * Time.unscaledDeltaTime * acceleratorValue;
                acceleratorValue *= 1.03f;
            }

            var sliderPercentage = normalizedValue;

            if(sliderPercentage != 1f && sliderPercentage != 0f)
                SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
            
            yield return GetActionDelay();
        }
    }

    public void DecreaseClick()
    {
        if (_isIncremental)
            value -= Mathf.Max((_maxStep * MaxStepPercentageIncrement) / _maxStep, _minStepThreshold);
        else
            value -= sensitivity * Time.unscaledDeltaTime;
    }
    
    private IEnumerator Decrease()
    {
        float acceleratorValue = 1f;
        
        while (value > 0)
        {
            if (_isIncremental)
            {
                value -= Mathf.Max((_maxStep * MaxStepPercentageIncrement) / _maxStep * acceleratorValue, _minStepThreshold);
                acceleratorValue *= 1.5f;
            }
            else
            {
                value -= sensitivity * Time.unscaledDeltaTime * acceleratorValue;
                acceleratorValue *= 1.03f;
            }
            
            var sliderPercentage = normalizedValue;
            
            if(sliderPercentage != 1f && sliderPercentage != 0f)
                SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
            
            yield return GetActionDelay();
        }
    }
    
    /// <summary>
    /// Incremental mode waits 0.2 s between steps; null resumes the continuous loop on the next
    /// frame.
    /// </summary>
    private WaitForSeconds GetActionDelay()
        => _isIncremental ? _incrementalDelay : null;

    public override void OnPointerUp(PointerEventData eventData)
    {
        // Without enableClick, pointer press and release skip both Select and the base Slider
        // handling.
        if(!enableClick)
            return;
        
        base.OnPointerUp(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if(!enableClick)
            return;
        
        Select();
        
        base.OnPointerDown(eventData);
    }

    protected override void Set(float input, bool sendCallback = true)
    {
        // Runs for every value change, from input or from code and even with sendCallback false;
        // no sound plays when the new value sits at either end.
        base.Set(input, sendCallback);

        var sliderPercentage = normalizedValue;
        
        if(sliderPercentage == 1f || sliderPercentage == 0f)
            return;
        
        SoundManager.I.ButtonClick(SoundManager.ButtonType.Select);
    }

    public override void Select()
    {
        // Selection goes through the current level's main player; with no level or player, or
        // while its event system is already selecting, nothing is selected.
        if (LevelManager.I.CurrentLevel == null)
            return;

        var player = LevelManager.I.CurrentLevel.MainPlayer;
        if (player == null || player.Controls.SelectionController.MultiplayerEventSystem.alreadySelecting)
            return;

        player.Controls.SelectionController.SetSelectedObject(this);
    }
}
