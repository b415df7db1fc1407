/*
 * Builds on-screen control hints from ControlsOverlayButtonData entries. Each entry becomes a
 * pooled ControlsOverlayButton: its input actions become sprite strings joined by the entry's
 * separator, and the button goes into the left or right container. Show stores the list and the
 * all-users flag, then PCShow releases every current button and takes one from the pool per entry.
 * A language change redraws the last shown list, and a device-type change calls Refresh.
 * ControlsOverlayButtonData is a fluent builder; Validate requires at least one action and fills
 * in a missing title.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using InputManagement;
using UI.Screens.MainMenuScreen;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Pool;

namespace UI.PerPlayerUI
{
  public class ControlsOverlay : MonoBehaviour
  {
    [SerializeField] private Transform leftContainer;
    [SerializeField] private Transform rightContainer;

    [SerializeField] private ControlsOverlayButton buttonPrefab;

    [Header("Object Pool")]
    [SerializeField] private bool collectionCheck = false;
    [SerializeField] private int defaultCapacity = 2;
    /// <summary>
    /// At most this many inactive buttons are kept; buttons released beyond that go through
    /// OnDestroyPooledObject.
    /// </summary>
    [SerializeField] private int maxSize = 10;

    /// <summary>
    /// Chooses between the all-players sprite string and the main user's sprite string for each
    /// action.
    /// </summary>
    private bool _lookForAllUsers = false;

    private readonly List<ControlsOverlayButton> _currentButtons = new List<ControlsOverlayButton>();

    /// <summary>
    /// A copy of the last list shown; Hide empties it and Refresh re-shows it.
    /// </summary>
    public List<ControlsOverlayButtonData> CurrentInputActions { get; private set; } = new List<ControlsOverlayButtonData>();

    /// <summary>
    /// The exact list reference passed to Show, redrawn by ShowOnLocalize; null after Hide.
    /// </summary>
    private List<ControlsOverlayButtonData> _inputActions = default;

    private IObjectPool<ControlsOverlayButton> _objectPool;

    /// <summary>
    /// Removes the localisation handler and the device-type listener added in Awake.
    /// </summary>
    private void OnDestroy()
    {
      I2.Loc.LocalizationManager.OnLocalizeEvent -= ShowOnLocalize;
      EventManager.UI.OnMainPlayerDeviceTypeChanged.RemoveListener(Refresh);
    }

    private void Awake()
    {
      // The pool must exist before the first Show or Hide, which is why it is built in Awake.
      _objectPool = new ObjectPool<ControlsOverlayButton>(CreateButton, OnGetFromPool, OnReleaseToPool,
        OnDestroyPooledObject, collectionCheck, defaultCapacity, maxSize);

      I2.Loc.LocalizationManager.OnLocalizeEvent += ShowOnLocalize;
      EventManager.UI.OnMainPlayerDeviceTypeChanged.AddListener(Refresh);
    }

    private ControlsOverlayButton CreateButton()
    {
      return Instantiate(buttonPrefab, transform);
    }

    /// <summary>
    /// The button is reset, deactivated and moved back under the overlay, so the containers only
    /// hold live buttons.
    /// </summary>
    private void OnReleaseToPool(ControlsOverlayButton pooledObject)
    {
      pooledObject.MyText.text = "";
      pooledObject.OnClickCallback = null;
      pooledObject.gameObject.SetActive(false);
      pooledObject.transform.SetParent(transform);

      pooledObject.Reset();
      pooledObject.RemoveHoldListener();
      pooledObject.HideOuterImage();
    }

    private static void OnGetFromPool(ControlsOverlayButton pooledObject)
    {
      pooledObject.OnClickCallback = null;
      pooledObject.transform.localScale = Vector3.one;
      pooledObject.gameObject.SetActive(true);
    }

    private static void OnDestroyPooledObject(ControlsOverlayButton pooledObject)
    {
      Destroy(pooledObject.gameObject);
    }

    public void Initialize()
    {
    }

    private void ShowOnLocalize()
    {
      if (_inputActions.IsNullOrEmpty()) return;
      if (_inputActions?.Count <= 0) return;
      // Passes false for lookForAllUsers, so after a language change the hints use the main user's
      // sprites even if the last Show asked for all users.
      Show(_inputActions, false, true);
    }

    public void Show(List<ControlsOverlayButtonData> inputActions, bool lookForAllUsers = false, bool animate = true)
    {
      // The caller's list is kept by reference; later edits to it appear on the next localisation
      // redraw.
      _inputActions = inputActions;
      _lookForAllUsers = lookForAllUsers;

      PCShow(inputActions, animate);
    }

    /// <summary>
    /// Builds the buttons the same way PCShow does.
    /// </summary>
    private void SwitchShow(List<ControlsOverlayButtonData> inputButtons, bool animate)
    {
      foreach (var button in _currentButtons)
      {
        _objectPool.Release(button);
      }

      _currentButtons.Clear();

      foreach (var data in inputButtons)
      {
        // setup inputActions
        var inputActions = new List<string>();

        foreach (string inputAction in data.InputActions)
        {
          inputActions.Add(_lookForAllUsers
            ? InputSpriteHandler.GetSpriteStringForAllPlayers(inputAction) ?? ""
            : InputSpriteHandler.GetSpriteString(InputManager.I.MainUser, inputAction) ?? "");
        }

        // setup UI object
        var button = _objectPool.Get();

        button.Setup(data, string.Join(data.Separator, inputActions),
          data.RightSide ? rightContainer : leftContainer, animate);
        _currentButtons.Add(button);
      }

      CurrentInputActions = new List<ControlsOverlayButtonData>(inputButtons);
    }

    private void PCShow(List<ControlsOverlayButtonData> inputButtons, bool animate)
    {
      // Current buttons go back to the pool first, so the new list can reuse them.
      foreach (var button in _currentButtons)
      {
        _objectPool.Release(button);
      }

      _currentButtons.Clear();

      foreach (var data in inputButtons)
      {
        // setup inputActions
        var inputActions = new List<string>();
        foreach (string inputAction in data.InputActions)
        {
          // A missing sprite becomes an empty string, so the join below never sees null; two
          // actions with separator " / " give "A / B", where A and B are the sprite strings.
          inputActions.Add(_lookForAllUsers
            ? InputSpriteHandler.GetSpriteStringForAllPlayers(inputAction) ?? ""
            : InputSpriteHandler.GetSpriteString(InputManager.I.MainUser, inputAction) ?? "");
        }

        // setup UI object
        var button = _objectPool.Get();

        // RightSide defaults to true, so entries land in rightContainer unless AlignLeft was
        // called.
        button.Setup(data, string.Join(data.Separator, inputActions),
          data.RightSide ? rightContainer : leftContainer, animate);
        _currentButtons.Add(button);
      }

      // A fresh copy, so later changes to the caller's list do not alter what Refresh shows.
      CurrentInputActions = new List<ControlsOverlayButtonData>(inputButtons);
    }

    public void Hide()
    {
      foreach (var button in _currentButtons)
      {
        _objectPool.Release(button);
      }

      _currentButtons.Clear();

      // Cleared in place; _inputActions is dropped so a language change does not redraw hidden
      // buttons.
      CurrentInputActions.Clear();
      _inputActions = null;
    }

    public void Refresh()
    {
      // Always passes false for lookForAllUsers; after Hide the list is empty, so this shows
      // nothing.
      Show(CurrentInputActions, false);
    }

    private void OnPairingScreenClosed()
    {
      Refresh();
    }
  }

  /// <summary>
  /// Describes one hint; every setter returns the same instance so calls can be chained before
  /// Validate.
  /// </summary>
  public class ControlsOverlayButtonData
  {
    public string Title { get; private set; }
    public List<string> InputActions { get; } = new List<string>();
    public Action OnClickCallback { get; private set; }
    public bool Hold { get; private set; } = false;
    public bool RightSide { get; private set; } = true;
    public string Separator { get; private set; } = "";
    public Vector2 Offset { get; private set; }
    public Vector2 CircleSize { get; private set; }

    public bool NotControlsOverlayButton { get; private set; }

    public ControlsOverlayButtonData SetNotControlsOverlayButton()
    {
      NotControlsOverlayButton = true;
      return this;
    }

    public ControlsOverlayButtonData AddInputAction(string inputAction)
    {
      InputActions.Add(inputAction);
      return this;
    }

    public ControlsOverlayButtonData SetInputActionSeparator(string separator)
    {
      Separator = separator;
      return this;
    }

    public ControlsOverlayButtonData SetTitle(string title)
    {
      Title = title;
      return this;
    }

    public ControlsOverlayButtonData NeedToHold(Vector2 circleSize)
    {
      Hold = true;
      // This overload always uses the fixed offset (22.8, -5).
      Offset = new Vector2(22.8f, -5f);
      CircleSize = circleSize;
      return this;
    }

    public ControlsOverlayButtonData NeedToHold(Vector2 circleSize, Vector2 offset)
    {
      Hold = true;
      Offset = offset;
      CircleSize = circleSize;
      return this;
    }

    public ControlsOverlayButtonData AlignLeft()
    {
      RightSide = false;
      return this;
    }

    public ControlsOverlayButtonData SetClickCallback(Action callback)
    {
      OnClickCallback = callback;
      return this;
    }
    
    /// <summary>
    /// With no actions it throws. A null title is filled from the only action, so
    /// AddInputAction("Jump") alone gives the title "Jump"; two or more actions without a title
    /// throw.
    /// </summary>
    public ControlsOverlayButtonData Validate()
    {
      if (InputActions.Count <= 0)
      {
        throw new DataException(
          "Should be at least 1 input action. Please add it using AddInputAction");
      }

      if (Title == null)
      {
        if (InputActions.Count > 1)
        {
          throw new DataException("Title should set implicitly, when InputActions is more than 1");
        }

        Title = InputActions[0];
      }

      return this;
    }
  }
}
