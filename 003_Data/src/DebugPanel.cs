/*
 * Provides an in-game debug panel and keyboard shortcuts for testing: toggling cheats, jumping
 * between levels, granting resources, upgrading gear and resetting saves. Update reads keyboard
 * shortcuts whenever DebugManager reports debug mode. Gamepad players open the panel by pressing
 * buttons in a set order or holding a set of buttons together; the host feeds these presses
 * through OnButtonPressed, OnButtonHold and OnButtonUp. SetPanelActive is the single path for
 * opening and closing. It pauses time and switches the controlling player's input to the "UI" map,
 * then restores both on close. Cheat flags are static, so they outlive scene restarts and Awake
 * re-applies them to the toggle images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rennotra.ProcessManagement;
using VALLALIO.Achievements;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Only one instance is kept: each new instance destroys the previous one's GameObject and takes
/// its place in I.
/// </summary>
public class DebugPanel : MonoBehaviour
{
    /// <summary>
    /// Level name passed to LevelManager.SetLevelOverride by LoadDebugLevel before the restart.
    /// </summary>
    private const string DebugLevel = "TestingGrounds";

    /// <summary>
    /// Mirrors the last value given to SetPanelActive; Awake resets it to false because the panel
    /// always starts closed.
    /// </summary>
    public static bool isPanelOpened;
    public static bool fpsEnabled;
    public static bool godModeEnabled;
    /// <summary>
    /// When on, Time.timeScale is set to the profile's FastForwardTimeScale instead of 1.
    /// </summary>
    public static bool fastForwardEnabled;
    public static bool instaConstructEnabled;
    public static bool worldUIDisabled;
    public static float PlayerSpeedMultiplier = 1f;
    public static float ResourceDumpSpeed = 1f;

    [SerializeField] Canvas canvas;
    [SerializeField] GameObject panel;
    [Space]
    [SerializeField] RectTransform infoPanelRect;
    [SerializeField] InfoPopup infoPopupPrefab;
    [Space]
    [SerializeField] Selectable defaultSelectable;
    [Space]
    [SerializeField] int maxAxeLevel;
    [SerializeField] int maxPickAxeLevel;
    [SerializeField] int maxSwordLevel;
    [SerializeField] int maxHelmetLevel;
    [SerializeField] int maxChestPlateLevel;
    [Space]
    [SerializeField] TextMeshProUGUI currentLevelIndexLabel;
    [SerializeField] TextMeshProUGUI currentLevelNameLabel;
    [Space]
    [SerializeField] TextMeshProUGUI fpsText;
    [SerializeField] TextMeshProUGUI gameVersionText;
    [SerializeField] TextMeshProUGUI levelByIndexText;
    [Space]
    [SerializeField] Image fpsToggleOnImage;
    [SerializeField] Image godModeToggleOnImage;
    [SerializeField] Image instantConstructToggleOnImage;
    [SerializeField] Image fastForwardToggleOnImage;
    /// <summary>
    /// Chooses the gamepad opening mode: true uses gamepadSequence through OnButtonPressed, false
    /// uses gamepadHoldSequence through OnButtonHold and OnButtonUp. Each handler returns at once
    /// in the other mode.
    /// </summary>
    [SerializeField] bool gamepadButtonPressSequence;
    [Space]
    [SerializeField] float gamepadSequencePeriod = 10f;
    [SerializeField] List<string> gamepadSequence = new List<string>();
    [SerializeField] List<string> gamepadHoldSequence = new List<string>();
    [Space]
    [SerializeField] AnimationCurve infoPopupAlphaCurve;
    [SerializeField] AnimationCurve infoPopupPositionCurve;

    /// <summary>
    /// Instance-side open state; unlike the static isPanelOpened, it is forced false when debug
    /// mode is off.
    /// </summary>
    private bool panelEnabled;
    private bool shortcutsDisabled;
    /// <summary>
    /// Time scale saved when the panel pauses the game and restored on close; ToggleFastForward
    /// rewrites it while the panel is open.
    /// </summary>
    private float previousTimeScale = 1f;
    /// <summary>
    /// Exponentially smoothed frame time in unscaled seconds, used for the FPS readout.
    /// </summary>
    private float fpsDeltaTime;
    private GameObject _selectedGameObject;
    private Selectable _previousSelectable;
    private InputActionMap _previousActionMap;
    /// <summary>
    /// Player whose input is switched while the panel is open. A gamepad opener assigns it before
    /// OpenPanel; otherwise SetPanelActive falls back to the main player. It is cleared on close.
    /// </summary>
    private Player _playerDebugControl;
    /// <summary>
    /// Gamepad actions currently held down in hold mode; entries are added once and removed by
    /// OnButtonUp.
    /// </summary>
    private readonly List<string> _gamepadCurrentHoldButtons = new();
    /// <summary>
    /// Actions named here neither advance nor break a gamepad sequence and are never recorded as
    /// held.
    /// </summary>
    private readonly string[] _gamepadInputIgnore = { "Look" };
    private int _gamepadSequenceIndex;
    /// <summary>
    /// Level index chosen on the panel with the increase and decrease buttons; it is applied only
    /// by LevelByIndex.
    /// </summary>
    private int _currentLevelByIndex;
    /// <summary>
    /// Spawn point recorded with P and used by J to teleport the main player.
    /// </summary>
    private Transform _teleportPoint;
    private AssetManager _assetManager;
    private ProcessManager _processManager;
    /// <summary>
    /// Handle for the timer that clears sequence progress after gamepadSequencePeriod; progress is
    /// kept in _gamepadSequenceIndex.
    /// </summary>
    private readonly ProcessHandle _gamepadPeriodProcess = new("DebugPanel/GamepadPeriodProcess");
    private readonly ProcessHandle _resetAllProcess = new("DebugPanel/ResetAllProcess");

    public static DebugPanel I { get; private set; }

    private void Awake()
    {
        if (I != null) Destroy(I.gameObject);
        I = this;

        isPanelOpened = false;
        fpsText.enabled = fpsEnabled;
        panel.SetActive(isPanelOpened);
        godModeToggleOnImage.enabled = godModeEnabled;
        fpsToggleOnImage.enabled = fpsEnabled;
        instantConstructToggleOnImage.enabled = instaConstructEnabled;
        fastForwardToggleOnImage.enabled = fastForwardEnabled;

        _currentLevelByIndex = SaveManager.I.Game.CurrentLevel;
        levelByIndexText.text = $"{_currentLevelByIndex}";

        // Moves the debug canvas under the game UI canvas and stretches it to fill the parent:
        // zero-to-one anchors, zero offset and zero size delta.
        RectTransform rect = (RectTransform) canvas.transform;
        rect.SetParent(GameUI.I.Canvas.transform);
        rect.localScale = Vector3.one;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.anchoredPosition3D = Vector3.zero;
        rect.sizeDelta = Vector2.zero;
    }

    private void Start()
    {
        _assetManager = AssetManager.I;
        _processManager = _assetManager.ProcessManager;

        // The version label is only filled in debug mode.
        if (!DebugManager.I.DebugMode) return;
        gameVersionText.text = "Game Version - " + Application.version.Trim();
    }

    /// <summary>
    /// Passing false restricts the keyboard to the Shift+R restart handled at the top of Update.
    /// </summary>
    public void ShortcutToggle(bool toggle)
    {
        shortcutsDisabled = !toggle;
    }

    public void Update()
    {
        if (!DebugManager.I.DebugMode) return;

        if (shortcutsDisabled)
        {
            // Only the left Shift key works here, and it is checked before the modifier test
            // below, so it still works while other shortcuts are off.
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.R)) RestartLevel();
            return;
        }

        // While any Ctrl, Alt or Command key is held, no shortcut fires, so these keys never clash
        // with system or editor combinations. The FPS readout and selection tracking below still
        // run.
        if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl) &&
            !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt) &&
            !Input.GetKey(KeyCode.LeftCommand) && !Input.GetKey(KeyCode.RightCommand)
           )
        {
            // Shift selects a second set of actions for the same keys. For example, R alone
            // restarts the level, while Shift+R wipes achievements and the save before restarting.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKeyDown(KeyCode.R)) ResetAll();
                else if (Input.GetKeyDown(KeyCode.T)) ResetCurrentLevel();
                else if (Input.GetKeyDown(KeyCode.O)) ConstructAll();
                else if (Input.GetKeyDown(KeyCode.Minus)) ClearResources();
            }
            else if (Input.GetKeyDown(KeyCode.R)) RestartLevel();
            else if (Input.GetKeyDown(KeyCode.T)) SetPanelActive(!panelEnabled);
            else if (Input.GetKeyDown(KeyCode.Equals)) AddResources();
            else if (Input.GetKeyDown(KeyCode.LeftBracket)) PreviousLevelByIndex();
            else if (Input.GetKeyDown(KeyCode.RightBracket)) NextLevelByIndex();
            else if (Input.GetKeyDown(KeyCode.Keypad0)) ToggleFastForward();
            else if (Input.GetKeyDown(KeyCode.Keypad1)) KillNearby();
            else if (Input.GetKeyDown(KeyCode.Keypad2)) ToggleGodMode();
            else if (Input.GetKeyDown(KeyCode.Keypad3)) ConstructNext();
            else if (Input.GetKeyDown(KeyCode.Keypad4)) UpgradeTools();
            else if (Input.GetKeyDown(KeyCode.Keypad5)) UpgradeArmors();
            else if (Input.GetKeyDown(KeyCode.Keypad6)) ToggleInstaConstruct();
            else if (Input.GetKeyDown(KeyCode.Keypad7)) GameUI.I.OpenScreen(GameScreenType.SelectActionType, false, false);
            else if (Input.GetKeyDown(KeyCode.Keypad8)) LevelUpPlayers();
            else if (Input.GetKeyDown(KeyCode.K)) KillNearby();
            else if (Input.GetKeyUp(KeyCode.P))
            {
                // Recording is refused when the player has no ground tile, which the warning
                // treats as standing in water.
                if (LevelManager.I.CurrentLevel.MainPlayer.Movement.GroundTile != null)
                {
                    _teleportPoint = LevelManager.I.CurrentLevel.MainPlayer.Movement.GroundTile.PawnSpawnPoint;
                    // The position is serialized with JsonUtility and placed on the system
                    // clipboard so it can be pasted elsewhere. The same Transform is kept in
                    // _teleportPoint for J.
                    string json = JsonUtility.ToJson(_teleportPoint.position);
                    string message =
                        $"<color=#{ColorUtility.ToHtmlStringRGB(Color.yellow)}>Json has been copied to the clipboard: </color>" +
                        $"<color=#{ColorUtility.ToHtmlStringRGB(Color.green)}>{json}</color>";
                    GUIUtility.systemCopyBuffer = json;
                    Debug.Log(message);
                }
                else Debug.LogWarning("Can't save position in water");
            }
            else if (Input.GetKeyUp(KeyCode.J))
            {
                if (_teleportPoint != null) LevelManager.I.CurrentLevel.MainPlayer.Teleport(_teleportPoint);
            }
        }

        if (fpsEnabled)
        {
            // Moves the average one tenth of the way toward each new frame time. Example: average
            // 0.0167 s (60 fps) and a 0.0333 s frame give 0.0167 + 0.0166 × 0.1 ≈ 0.0184 s, shown
            // as 54. Unscaled time keeps the readout working while the panel has timeScale at 0.
            fpsDeltaTime += (Time.unscaledDeltaTime - fpsDeltaTime) * 0.1f;
            fpsText.text = (1.0f / fpsDeltaTime).ToString("0");
        }

        if (!panelEnabled) return;

        // Remembers the main player's last non-null UI selection while the panel is open; a
        // deselection leaves the previous value in place.
        GameObject currentSelectedGameObject = LevelManager.I.CurrentLevel.MainPlayer.Controls.SelectionController
            .MultiplayerEventSystem.currentSelectedGameObject;
        if (currentSelectedGameObject != null && currentSelectedGameObject != _selectedGameObject)
            _selectedGameObject = currentSelectedGameObject;
    }

    public void OpenPanel()
    {
        SetPanelActive(true);
    }

    public void ClosePanel()
    {
        SetPanelActive(false);
    }

    /// <summary>
    /// Uses the prefab's own position, rotation and scale as the starting pose. The popup is
    /// spawned from the pool and handed back to it in the completion callback, so repeated messages
    /// reuse instances.
    /// </summary>
    public void ShowInfoPopup(string text)
    {
        RectTransform prefabTransform = infoPopupPrefab.Rect;
        var popup = PoolManager.Spawn(infoPopupPrefab);
        popup.Initialize();
        popup.Show(prefabTransform.position, prefabTransform.rotation, prefabTransform.localScale, infoPanelRect,
            null, infoPopupAlphaCurve, infoPopupPositionCurve, () =>
            {
                PoolManager.Return(infoPopupPrefab, popup);
            }, text);
    }

    private void SetPanelActive(bool active)
    {
        // Outside debug mode the panel can only be hidden, and only while this GameObject is
        // active. Time scale and input are left as they are.
        if (!DebugManager.I.DebugMode)
        {
            if (!gameObject.activeSelf) return;

            panelEnabled = false;
            panel.SetActive(false);
            return;
        }

        panelEnabled = active;
        panel.SetActive(active);

        if (_playerDebugControl == null)
            _playerDebugControl = LevelManager.I.CurrentLevel.MainPlayer;

        if (panelEnabled)
        {
            // The current scale is saved before pausing so that closing can put back a
            // fast-forward or other non-default scale.
            previousTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }
        else if (!panelEnabled && previousTimeScale > 0f)
            Time.timeScale = previousTimeScale;

        if (panelEnabled)
        {
            // The player's previous default selectable and action map are kept so closing can
            // restore them. The action map is only recorded, and "UI" only set, when the weak User
            // reference still has a target.
            _previousSelectable = _playerDebugControl.Controls.SelectionController.DefaultSelectable;
            if (_playerDebugControl.User.TryGetTarget(out var user))
            {
                _previousActionMap = _playerDebugControl.Input.currentActionMap;
                user.SetActionMap("UI");
            }

            _playerDebugControl.Controls.SelectionController.SetDefaultSelectable(defaultSelectable);
            // Existing action bindings are cleared before the back-button listeners are added; on
            // close, only those two listeners are removed.
            _playerDebugControl.Controls.ResetActions();
            _playerDebugControl.Controls.AddListener("UIButtonDown", OnBackButton);
            _playerDebugControl.Controls.AddListener("UIMenu", OnBackButton);
        }
        else
        {
            _playerDebugControl.Controls.RemoveListener("UIButtonDown", OnBackButton);
            _playerDebugControl.Controls.RemoveListener("UIMenu", OnBackButton);

            // With no saved selectable, the selection is cleared instead of restored.
            if (_previousSelectable == null)
                _playerDebugControl.Controls.SelectionController.Deselect();
            else
            {
                _playerDebugControl.Controls.SelectionController.SetDefaultSelectable(_previousSelectable);
                _previousSelectable = null;
            }

            if (_previousActionMap != null)
            {
                // The action map is restored by name and only when the user still exists; the
                // saved map is dropped either way.
                if (_playerDebugControl.User.TryGetTarget(out var user))
                    user.SetActionMap(_previousActionMap.name);
                _previousActionMap = null;
            }

            _playerDebugControl = null;
        }

        // The level labels refresh on both open and close, but only when a level manager and
        // current level exist.
        if (LevelManager.I && LevelManager.I.CurrentLevel)
        {
            currentLevelIndexLabel.text = $"{LevelManager.I.CurrentLevel.PlanetData.LevelIndex}";
            currentLevelNameLabel.text = LevelManager.I.CurrentLevel.PlanetData.name ?? "";
        }

        isPanelOpened = active;
    }

    /// <summary>
    /// Reacts only to the Canceled phase, so the panel closes when the back or menu button is
    /// released rather than pressed.
    /// </summary>
    private void OnBackButton(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Canceled) return;
        ClosePanel();
    }

    public void OnButtonPressed(string inputActionString, Player player)
    {
        if (!gamepadButtonPressSequence) return;
        if (panelEnabled) return;
        if (GameUI.I == null || GameUI.I.CurrentScreen == null) return;
        if (gamepadSequence.IsNullOrEmpty()) return;
        if (_gamepadInputIgnore.Contains(inputActionString)) return;

        // Advances one step per matching press. A wrong press resets progress to zero, and that
        // press is not tested as a new first step. Example: with sequence A, B, C, pressing A, B,
        // A leaves the index at 0, so A must be pressed again.
        if (_gamepadSequenceIndex < gamepadSequence.Count)
        {
            if (gamepadSequence[_gamepadSequenceIndex] == inputActionString)
            {
                _gamepadSequenceIndex++;

                // The timer starts on the first correct press and is not restarted by later ones.
                // The whole sequence must therefore finish within gamepadSequencePeriod seconds of
                // that press.
                if (!_processManager.Running(_gamepadPeriodProcess))
                    _processManager.Run(_gamepadPeriodProcess, ResetSequenceAfterPeriod());
            }
            else
            {
                _gamepadSequenceIndex = 0;
                _processManager.Kill(_gamepadPeriodProcess);
            }
        }

        // The panel opens only once every step has matched. The timer is killed and progress
        // cleared so the next attempt starts fresh.
        if (_gamepadSequenceIndex < gamepadSequence.Count) return;

        _playerDebugControl = player;
        OpenPanel();
        _processManager.Kill(_gamepadPeriodProcess);
        _gamepadSequenceIndex = 0;
    }

    private IEnumerator ResetSequenceAfterPeriod()
    {
        // Uses real time, so the window still expires when timeScale is 0 or changed by fast
        // forward.
        yield return new WaitForSecondsRealtime(gamepadSequencePeriod);
        _gamepadSequenceIndex = 0;
    }

    public void OnButtonHold(string inputActionString, Player player)
    {
        if (gamepadButtonPressSequence) return;
        if (panelEnabled) return;
        if (GameUI.I == null || GameUI.I.CurrentScreen == null) return;
        if (gamepadHoldSequence.IsNullOrEmpty()) return;
        if (_gamepadInputIgnore.Contains(inputActionString)) return;

        if (!_gamepadCurrentHoldButtons.Contains(inputActionString)) _gamepadCurrentHoldButtons.Add(inputActionString);
        if (_gamepadCurrentHoldButtons.IsNullOrEmpty()) return;
        int matchCount = 0;

        // Counts held buttons that appear in gamepadHoldSequence. Held buttons outside the
        // sequence neither add nor block. Example: with sequence L, R and held L, X, R, the count
        // is 2, so the panel opens.
        for (int i = 0; i < _gamepadCurrentHoldButtons.Count; i++)
            if (gamepadHoldSequence.Contains(_gamepadCurrentHoldButtons[i])) matchCount++;

        if (matchCount < gamepadHoldSequence.Count) return;

        // The held list is emptied on opening. Buttons that are still down must be released and
        // pressed again to count next time.
        _gamepadCurrentHoldButtons.Clear();
        _playerDebugControl = player;
        OpenPanel();
    }

    /// <summary>
    /// Released buttons are not removed while the panel is open, because this method returns early
    /// in that case.
    /// </summary>
    public void OnButtonUp(string inputActionString)
    {
        if (gamepadButtonPressSequence) return;
        if (panelEnabled) return;
        if (_gamepadInputIgnore.Contains(inputActionString)) return;

        _gamepadCurrentHoldButtons.Remove(inputActionString);
    }

    public void ToggleFastForward()
    {
        fastForwardEnabled = !fastForwardEnabled;
        fastForwardToggleOnImage.enabled = fastForwardEnabled;
        ShowInfoPopup(fastForwardEnabled ? "Fast forward: ON" : "Fast forward: OFF");

        // While the panel is open, time is held at 0, so the chosen scale is stored for
        // SetPanelActive to apply on close.
        if (panelEnabled)
        {
            previousTimeScale = fastForwardEnabled ? DebugManager.I.Profile.FastForwardTimeScale : 1f;
            return;
        }

        Time.timeScale = fastForwardEnabled ? DebugManager.I.Profile.FastForwardTimeScale : 1f;
    }

    public void ToggleInstaConstruct()
    {
        instaConstructEnabled = !instaConstructEnabled;
        instantConstructToggleOnImage.enabled = instaConstructEnabled;
        ShowInfoPopup(instaConstructEnabled ? "Insta-construct: ON" : "Insta-construct: OFF");
    }

    /// <summary>
    /// Runs ResetAllRoutine as a managed process under its own handle.
    /// </summary>
    public void ResetAll()
    {
        _processManager.Run(_resetAllProcess, ResetAllRoutine());
    }

    public void ToggleFPS()
    {
        fpsEnabled = !fpsEnabled;
        fpsText.enabled = fpsEnabled;
        fpsToggleOnImage.enabled = fpsEnabled;
    }

    public void PreviousLevelByIndex()
    {
        // The level index cannot go below 0. The save's level is changed before the restart so the
        // reloaded scene uses it.
        SaveManager.I.Game.SetLevel(Mathf.Max(0, SaveManager.I.Game.CurrentLevel - 1));
        RestartLevel();
        ShowInfoPopup("Previous level by index");
    }

    public void NextLevelByIndex()
    {
        SaveManager.I.Game.SetLevel(SaveManager.I.Game.CurrentLevel + 1);
        RestartLevel();
        ShowInfoPopup("Next level by index");
    }

    public void LevelByIndex()
    {
        SaveManager.I.Game.SetLevel(_currentLevelByIndex);
        RestartLevel();
    }

    /// <summary>
    /// These buttons only change the number shown; nothing is loaded until LevelByIndex runs. The
    /// value is passed on as is.
    /// </summary>
    public void IncreaseLevelByIndex()
    {
        _currentLevelByIndex++;
        levelByIndexText.text = $"{_currentLevelByIndex}";
    }

    public void DecreaseLevelByIndex()
    {
        _currentLevelByIndex--;
        levelByIndexText.text = $"{_currentLevelByIndex}";
    }

    public void LoadDebugLevel()
    {
        LevelManager.SetLevelOverride(DebugLevel, true);
        RestartLevel();
    }

    /// <summary>
    /// The panel is closed first so time scale, selection and action map are restored before the
    /// scene restarts.
    /// </summary>
    public void RestartLevel()
    {
        ClosePanel();
        GameManager.I.RestartScene(StartGameStateType.Gameplay);
    }

    public void AddResources()
    {
        // Walks integer values 1 up to the number of ResourceType members minus one, casting each
        // to the enum. Value 0 is never granted. Crates and quest resources are skipped; each
        // other type gets 100000.
        for (int i = 1; i < Enum.GetValues(typeof(ResourceType)).Length; i++)
        {
            if ((ResourceType) i == ResourceType.ResourceCrate ||
                 ResourceData.QuestResources.Contains((ResourceType) i)) continue;

            SaveManager.I.Resources.AddResource((ResourceType)i, 100000);
        }

        ShowInfoPopup("Added resources");
    }

    public void AddQuestResources()
    {
        // Starts at index 1, so the first entry of QuestResources is not granted.
        for (int i = 1; i < ResourceData.QuestResources.Length; i++)
        {
            ResourceType type = ResourceData.QuestResources[i];
            if (type == ResourceType.ResourceCrate) continue;

            SaveManager.I.Resources.AddResource(type, 100000);
        }
    }

    public void ClearResources()
    {
        // The cleared resources are saved before the restart, so the reloaded level starts empty.
        SaveManager.I.Resources.ClearResources();
        SaveManager.I.Resources.Save();
        RestartLevel();
        ShowInfoPopup("Cleared resources");
    }

    public void UpgradeTools()
    {
        // Goes from the highest integer ToolType value down to 1, skipping None, Universal and
        // FishingRod. Each remaining type is upgraded by one level through nested callbacks.
        for (int i = Enum.GetValues(typeof (ToolType)).Length - 1; i > 0; i--)
        {
            ToolType type = (ToolType)i;
            if (type is ToolType.None or ToolType.Universal or ToolType.FishingRod) continue;

            SaveManager.I.Items.GetToolHighestLevel(type, highestUnlockedTool =>
            {
                // With no unlocked tool the next level is 0; otherwise it is one above the highest
                // unlocked.
                int nextLevel = 0;
                if (highestUnlockedTool != null)
                    nextLevel = highestUnlockedTool.Level + 1;

                _assetManager.Assets.ToolRepository.LoadToolData(type, nextLevel, toolData =>
                {
                    if (toolData == null) return;

                    // Only Axe, Pickaxe and Sword pass this switch; any other type returns at
                    // default. A loaded level at or above the cap is not unlocked. Example: with
                    // maxAxeLevel 3 and level 2 unlocked, level 3 loads, 3 ≥ 3 holds, and nothing
                    // changes. The highest axe reachable here is therefore level 2.
                    switch (type)
                    {
                        case ToolType.Axe: if (toolData.Level >= maxAxeLevel) return; break;
                        case ToolType.Pickaxe: if (toolData.Level >= maxPickAxeLevel) return; break;
                        case ToolType.Sword: if (toolData.Level >= maxSwordLevel) return; break;
                        case ToolType.None:
                        case ToolType.Universal: break;
                        default: return;
                    }

                    SaveManager.I.Items.UnlockTool(toolData.name, type, true);

                    // The new tool is given to and equipped on every living player. Dead players
                    // are skipped.
                    foreach (var player in LevelManager.I.CurrentLevel.Players.Where(d => d.State.Alive))
                    {
                        player.Inventory.SetTool(toolData, _ =>
                        {
                            player.Inventory.EquipTool(toolData.Type, true);
                        });
                    }
                });
            });
        }

        SaveManager.I.Items.Save();
        SaveManager.I.Game.Save();
        ShowInfoPopup("Upgraded tools");
    }

    public void UpgradeArmors()
    {
        // Loops over every ArmorType value except None, and each pass requests the
        // highest-unlocked dictionary again.
        for (int i = Enum.GetValues(typeof (ArmorType)).Length - 1; i >= 0; i--)
        {
            ArmorType type = (ArmorType)i;
            if (type == ArmorType.None) continue;

            ArmorData currentArmorData = null;
            SaveManager.I.Items.GetHighestUnlockedArmorsDictionary(highestArmors =>
            {
                // Chestplate and helmet each receive level 0 whenever the dictionary has no entry
                // for them.
                if (!highestArmors.ContainsKey(ArmorType.Chestplate))
                {
                    _assetManager.Assets.ArmorRepository.LoadArmorData(ArmorType.Chestplate, 0, data =>
                    {
                        if (!data) return;

                        SaveManager.I.Items.UnlockArmor(data.name, ArmorType.Chestplate, true);
                        foreach (var player in LevelManager.I.CurrentLevel.Players.Where(player => player.State.Alive))
                            player.Inventory.SetArmor(data);
                    }, false);
                }

                if (!highestArmors.ContainsKey(ArmorType.Helmet))
                {
                    _assetManager.Assets.ArmorRepository.LoadArmorData(ArmorType.Helmet, 0, armorData =>
                    {
                        if (!armorData) return;

                        SaveManager.I.Items.UnlockArmor(armorData.name, ArmorType.Helmet, true);
                        foreach (var player in LevelManager.I.CurrentLevel.Players.Where(player => player.State.Alive))
                            player.Inventory.SetArmor(armorData);
                    }, false);
                }

                // currentArmorData only changes when an entry has a value, so a null entry reuses
                // the previous entry's data. The level loaded comes from currentArmorData, while
                // the type comes from the outer loop's type.
                foreach (var kvp in highestArmors)
                {
                    if (kvp.Value != null) currentArmorData = kvp.Value;

                    if(!currentArmorData)
                    {
                        _assetManager.Assets.ArmorRepository.LoadArmorData(type, 0, data =>
                        {
                            if (!data) return;

                            SaveManager.I.Items.UnlockArmor(data.name, type, true);
                            foreach (var player in LevelManager.I.CurrentLevel.Players.Where(player => player.State.Alive))
                                player.Inventory.SetArmor(data);
                        }, false);
                    }
                    else
                    {
                        // A return here leaves the whole dictionary callback, so later entries in
                        // the dictionary are not processed. Example: with maxHelmetLevel 2 and a
                        // level-2 helmet, the callback stops there.
                        switch (currentArmorData.Type)
                        {
                            case ArmorType.Chestplate: if (currentArmorData.Level >= maxChestPlateLevel) return; break;
                            case ArmorType.Helmet: if (currentArmorData.Level >= maxHelmetLevel) return; break;
                        }

                        _assetManager.Assets.ArmorRepository.LoadArmorData(type, currentArmorData.Level + 1, newData =>
                        {
                            if (!newData) return;

                            SaveManager.I.Items.UnlockArmor(newData.name, type, true);
                            foreach (var player in LevelManager.I.CurrentLevel.Players.Where(player => player.State.Alive))
                                player.Inventory.SetArmor(newData);
                        }, false);
                    }
                }
            });
        }

        SaveManager.I.Items.Save();
        SaveManager.I.Game.Save();
        ShowInfoPopup("Upgraded armors");
    }

    public void ResetPlayerProgress()
    {
        // Clears unlocked tools and armor, then sets tool refineries to tier 1 and tailor
        // refineries to tier 0. The player save is replaced with null before the restart.
        SaveManager.I.Items.ClearTools();
        SaveManager.I.Items.ClearArmors();
        SaveManager.I.Items.Save();

        SaveManager.I.Game.SetRefineryTier(RefineryType.Axe, 1);
        SaveManager.I.Game.SetRefineryTier(RefineryType.Pickaxe, 1);
        SaveManager.I.Game.SetRefineryTier(RefineryType.Sword, 1);
        SaveManager.I.Game.SetRefineryTier(RefineryType.TailorChestplate, 0);
        SaveManager.I.Game.SetRefineryTier(RefineryType.TailorHelmet, 0);

        SaveManager.I.OverridePlayerSave(null);
        RestartLevel();

        ShowInfoPopup("Reset player progress");
    }

    public void UnlockAllSkins()
    {
        // Skins are unlocked by the Addressables GUID of each skin's asset reference.
        foreach (AssetData.PlayerSkinData skinData in _assetManager.Assets.PlayerSkins)
            SaveManager.I.Skins.UnlockSkin(skinData.AssetReference.AssetGUID);

        ShowInfoPopup("Unlocked all skins");
    }

    public void ConstructAll()
    {
        LevelManager.I.CurrentLevel.CompleteAllConstructions();
        ShowInfoPopup("Constructed all");
    }

    private void ConstructNext()
    {
        LevelManager.I.CurrentLevel.CompleteNextConstructions();
        ShowInfoPopup("Constructed next");
    }

    public void ToggleGodMode()
    {
        godModeEnabled = !godModeEnabled;
        godModeToggleOnImage.enabled = godModeEnabled;

        // Health is only changed when a level is loaded, and then for every player, alive or not.
        // Turning the mode off refills health with SetFullHealth.
        if (LevelManager.I && LevelManager.I.CurrentLevel)
        {
            if (godModeEnabled)
            {
                foreach (var player in LevelManager.I.CurrentLevel.Players)
                    player.Health.SetHealth(1, AttackType.None);
            }
            else
            {
                foreach (var player in LevelManager.I.CurrentLevel.Players)
                    player.Health.SetFullHealth();
            }
        }

        ShowInfoPopup(godModeEnabled ? "God mode: ON" : "God mode: OFF");
    }

    private void KillNearby()
    {
        if (!LevelManager.I || !LevelManager.I.CurrentLevel) return;
        KillNearby(LevelManager.I.CurrentLevel.MainPlayer.transform.position);
    }

    /// <summary>
    /// Works on a copy of ActivePawns, so pawns leaving that list as they are killed do not disturb
    /// the loop.
    /// </summary>
    public void KillNearby(Vector3 position)
    {
        var otherPawns = new List<Pawn>(LevelManager.I.CurrentLevel.ActivePawns);

        for (int i = otherPawns.Count - 1; i >= 0; i--)
        {
            Pawn pawn = otherPawns[i];
            // Only pawns outside Gang.None and Gang.Player are killed.
            if (pawn.Gang == Gang.None || pawn.Gang == Gang.Player) continue;

            float sqrDist = (pawn.transform.position - position).sqrMagnitude;
            // 36 is the squared radius, so only pawns closer than 6 units die. Example: a pawn 5
            // units away gives 25 and is killed; one exactly 6 away gives 36 and survives.
            if (sqrDist < 36f) pawn.Kill(AttackType.None);
        }

        ShowInfoPopup("Killed nearby enemies");
    }

    public void ResetCurrentLevel()
    {
        // The current level's save slot is replaced with null. The restart goes directly through
        // GameManager instead of RestartLevel, so ClosePanel is not called here.
        SaveManager.I.OverrideCurrentLevelSave(SaveManager.I.CurrentLevel.FileInfo.index, null);
        GameManager.I.RestartScene(StartGameStateType.Gameplay);
        ShowInfoPopup("Reset current level");
    }

    public void ClearRefineryUpgrades()
    {
        SaveManager.I.Game.ClearRefineryUpgrades();
        SaveManager.I.Game.Save();
    }

    public void MakeArmorToolsMax()
    {
        SaveManager.I.Items.ClearTools();
        SaveManager.I.Items.ClearArmors();
        SaveManager.I.Items.Save();

        // Each refinery tier is set one above its configured cap. Example: maxSwordLevel 4 gives
        // the Sword refinery tier 5. Tools and armor are cleared and saved first.
        for (int i = Enum.GetValues(typeof (ToolType)).Length - 1; i > 0; i--)
        {
            switch ((ToolType) i)
            {
                case ToolType.Sword: SaveManager.I.Game.SetRefineryTier(RefineryType.Sword, maxSwordLevel + 1); break;
                case ToolType.Pickaxe: SaveManager.I.Game.SetRefineryTier(RefineryType.Pickaxe, maxPickAxeLevel + 1); break;
                case ToolType.Axe: SaveManager.I.Game.SetRefineryTier(RefineryType.Axe, maxAxeLevel + 1); break;
            }
        }

        for (int i = Enum.GetValues(typeof (ArmorType)).Length - 1; i > 0; i--)
        {
            switch ((ArmorType) i)
            {
                case ArmorType.Chestplate: SaveManager.I.Game.SetRefineryTier(RefineryType.TailorChestplate, maxChestPlateLevel + 1); break;
                case ArmorType.Helmet: SaveManager.I.Game.SetRefineryTier(RefineryType.TailorHelmet, maxHelmetLevel + 1); break;
            }
        }

        SaveManager.I.Game.Save();
        RestartLevel();
    }

    public void LevelUpPlayers()
    {
        // Sets each player's experience to exactly the amount required for the next level.
        foreach (var player in LevelManager.I.CurrentLevel.Players)
            player.Attributes.Experience = player.Attributes.ExperienceRequirementForNextLevel;
    }

    private IEnumerator ResetAllRoutine()
    {
        // Waits for the achievement reset to finish before the save is deleted and the level
        // restarted.
        yield return AchievementManager.I.ResetAll();
        SaveManager.I.DeleteSave(true);
        RestartLevel();
    }
}
