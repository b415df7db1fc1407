/*
 * A profile screen that lists the save slots and lets the player pick, load or delete one.
 * Initialize loads each slot's game and time saves from a numbered folder under the remote
 * directory and passes them to the matching element. Open preselects the slot stored in settings.
 * Each change of selection updates the profile title and, when the slot's emptiness differs, the
 * controls overlay. Deleting goes through a popup: OpenPopup and ClosePopup swap which canvas
 * group takes input and remove the current listeners at once. The next set of listeners is added
 * only when the fade completes, so input is not handled mid-fade.
 */
using System.Collections.Generic;
using DG.Tweening;
using Rennotra.ProcessManagement;
using VALLALIO;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.InputSystem;

public class SaveSlotScreen : GameScreen
{
    /// <summary>
    /// Length of the popup cross-fade, in seconds.
    /// </summary>
    private const float FadeDuration = 0.16f;
    
    [SerializeField] private SaveSlotElement[] saveSlotElements;
    [SerializeField] private I2.Loc.Localize selectedProfileTitle;
    [SerializeField] private CanvasGroup screenContent;
    [SerializeField] private CanvasGroup popupContent;

    private SettingsSave _settingsSave;
    public SaveSlotElement SelectedSaveSlotElement { get; private set; }
    private ControlsOverlay _controlsOverlay;
    
    /// <summary>
    /// The running fade. It is killed before a new one starts and cleared by its OnKill callback.
    /// </summary>
    private Sequence _fadeSequence;

    public override void Initialize(GameUI gameUI)
    {
        base.Initialize(gameUI);

        _settingsSave = SaveManager.I.Settings;
        _controlsOverlay = gameUI.ControlsOverlay;
        
        // Element indices equal array positions, so the slot folders are named 0, 1, 2 and so on.
        for (var i = 0; i < saveSlotElements.Length; i++)
        {
            saveSlotElements[i].Initialize(this, i);
            var gameSaveSuccess = SaveManager.I.LoadSaveFile
            (
                SaveManager.I.GetFileInfo($"{SaveManager.I.RemoteDirectory}/{saveSlotElements[i].Index}", GameSave.FileName, -1),
                out GameSave gameSave,
                validate: true, resetOnFail: true
            );
            var timeSaveSuccess = SaveManager.I.LoadSaveFile
            (
                SaveManager.I.GetFileInfo($"{SaveManager.I.RemoteDirectory}/{saveSlotElements[i].Index}", TimeSave.FileName, -1),
                out TimeSave timeSave,
                validate: true, resetOnFail: true
            );
            // A failed load passes null, which Setup shows as an empty slot.
            saveSlotElements[i].Setup(gameSaveSuccess ? gameSave : null, timeSaveSuccess ? timeSave : null);
        }
    }

    public override void Open(bool animate = true)
    {
        if (Opened)
        {
            return;
        }
        
        base.Open(animate);
        var index = 0;
        // A stored index at or past the array length falls back to slot 0. For example, index 5
        // with 3 elements selects slot 0.
        if (_settingsSave.SaveSlotIndex < saveSlotElements.Length)
        {
            index = _settingsSave.SaveSlotIndex;
        }
        // Assigned before SetScreenControls because the overlay reads IsEmpty from this element.
        SelectedSaveSlotElement = saveSlotElements[index];
        
        MainPlayer.Controls.SelectionController.SetDefaultSelectable(SelectedSaveSlotElement);
        
        SetScreenControls();
    }

    public override void Close(bool animate = true)
    {
        if (!Opened)
        {
            return;
        }
        
        base.Close(animate);
        
        MainPlayer.Controls.RemoveListener("UIButtonDown", OnButtonDown);
        MainPlayer.Controls.RemoveListener("UIButtonUp", OnButtonUp);
    }

    public void SetSelectedSaveSlot(SaveSlotElement saveSlotElement)
    {
        // Unity's object-to-bool check is false while nothing is selected, so the first selection
        // does not redraw. After that, the overlay is rebuilt only when empty and filled slots
        // swap, because only the delete button depends on it.
        var updateOverlay = SelectedSaveSlotElement && SelectedSaveSlotElement.IsEmpty != saveSlotElement.IsEmpty;
                
        SelectedSaveSlotElement = saveSlotElement;

        // The title uses a 1-based number: Index 0 appends " 1" to the "profile" term.
        selectedProfileTitle.TermSuffix = $" {SelectedSaveSlotElement.Index + 1}";
        selectedProfileTitle.SetTerm("profile");

        if (updateOverlay)
        {
            UpdateScreenControlsOverlay();
        }
    }

    public void UseSaveSlot(SaveSlotElement saveSlotElement)
    {
        SoundManager.I.ButtonClick(SoundManager.ButtonType.Default);
        // Choosing the active, undeleted slot again just moves on to the coop screen. Any other
        // slot, or the active slot after deletion, writes the index to settings and restarts the
        // scene.
        if (_settingsSave.SaveSlotIndex == saveSlotElement.Index && !saveSlotElement.DataDeleted)
        {
            Close();
            _gameUI.OpenScreen(GameScreenType.Coop);
            return;
        }
        
        _settingsSave.SetSaveSlotIndex(saveSlotElement.Index);
        GameManager.I.RestartScene();
    }

    private void UseSelectedSaveSlot()
    {
        UseSaveSlot(SelectedSaveSlotElement);
    }

    private void Exit()
    {
        Close();
        _gameUI.OpenScreen(GameScreenType.MainMenu);
        _gameUI.MainMenuScreen.ShowButtons();
    }

    private void OpenPopup()
    {
        // Screen content stops taking clicks and the popup starts taking them before the fade, so
        // input switches immediately.
        screenContent.interactable = false;
        screenContent.blocksRaycasts = false;
        
        popupContent.interactable = true;
        popupContent.blocksRaycasts = true;

        MainPlayer.Controls.SelectionController.Deselect();
        MainPlayer.Controls.RemoveListener("UIButtonDown", OnButtonDown);
        MainPlayer.Controls.RemoveListener("UIButtonUp", OnButtonUp);

        // Stops an unfinished fade so two sequences do not drive the same alphas. Popup controls
        // are set only in OnComplete.
        _fadeSequence?.Kill();
        _fadeSequence = DOTween.Sequence();
        _fadeSequence.Join(screenContent.DOFade(0, FadeDuration));
        _fadeSequence.Join(popupContent.DOFade(1, FadeDuration));
        _fadeSequence.OnComplete(SetPopupControls);
        _fadeSequence.OnKill(() => _fadeSequence = null);
        // Runs on unscaled time, so the fade still plays while the time scale is zero.
        _fadeSequence.SetUpdate(true);
    }

    private void ClosePopup()
    {
        screenContent.interactable = true;
        screenContent.blocksRaycasts = true;
        
        popupContent.interactable = false;
        popupContent.blocksRaycasts = false;
        
        // Selection returns to the slot that was selected before the popup opened.
        MainPlayer.Controls.SelectionController.SetSelectedObject(SelectedSaveSlotElement);
        MainPlayer.Controls.RemoveListener("UIButtonDown", OnPopupButtonDown);
        
        _fadeSequence?.Kill();
        _fadeSequence = DOTween.Sequence();
        _fadeSequence.Join(screenContent.DOFade(1, FadeDuration));
        _fadeSequence.Join(popupContent.DOFade(0, FadeDuration));
        _fadeSequence.OnComplete(SetScreenControls);
        _fadeSequence.OnKill(() => _fadeSequence = null);
        _fadeSequence.SetUpdate(true);
    }

    private void SetScreenControls()
    {
        UpdateScreenControlsOverlay();

        MainPlayer.Controls.AddListener("UIButtonDown", OnButtonDown);
        MainPlayer.Controls.AddListener("UIButtonUp", OnButtonUp);
    }

    private void UpdateScreenControlsOverlay()
    {
        var buttonDatas = new List<ControlsOverlayButtonData>
        {
            new ControlsOverlayButtonData()
                .AddInputAction("UIButtonDown")
                .SetTitle("back")
                .SetClickCallback(Exit)
                .Validate(),
            new ControlsOverlayButtonData()
                .AddInputAction("UIButtonRight")
                .SetTitle("select")
                .SetClickCallback(UseSelectedSaveSlot)
                .Validate()
        };

        // Delete is offered only for a filled slot, matching the IsEmpty check in OnButtonUp.
        if (!SelectedSaveSlotElement.IsEmpty)
        {
            buttonDatas.Add(new ControlsOverlayButtonData()
                .AddInputAction("UIButtonUp")
                .AlignLeft()
                .SetTitle("delete")
                .SetClickCallback(OpenPopup)
                .Validate());
        }

        _controlsOverlay.Show(buttonDatas);
    }

    private void OnButtonDown(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Started)
        {
            return;
        }
        
        Exit();
    }

    private void OnButtonUp(InputAction.CallbackContext context)
    {
        // The up button opens the delete popup only for a filled slot.
        if (context.phase != InputActionPhase.Started || SelectedSaveSlotElement.IsEmpty)
        {
            return;
        }

        SoundManager.I.ButtonClick(SoundManager.ButtonType.Back);
        OpenPopup();
    }

    private void SetPopupControls()
    {
        // Deleting needs a hold, while back acts on a normal press.
        var buttonDatas = new List<ControlsOverlayButtonData>
        {
            new ControlsOverlayButtonData()
                .AddInputAction("UIButtonUp")
                .NeedToHold(new Vector2(64, 64))
                .AlignLeft()
                .SetTitle("(hold) delete")
                .SetClickCallback(DeleteSaveSlot)
                .Validate(),
            new ControlsOverlayButtonData()
                .AddInputAction("UIButtonDown")
                .SetTitle("back")
                .SetClickCallback(ClosePopup)
                .Validate()
        };
        
        _controlsOverlay.Show(buttonDatas);

        // Only back gets a direct listener here. Delete is reached through the overlay button's
        // callback.
        MainPlayer.Controls.AddListener("UIButtonDown", OnPopupButtonDown);
    }

    private void OnPopupButtonDown(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Started)
        {
            return;
        }
        
        ClosePopup();
    }

    private void DeleteSaveSlot()
    {
        // Removes the selected slot's folder. If it is the active slot, the loaded save data is
        // reset as well.
        SaveManager.I.DeleteSaveDirectory($"{SaveManager.I.RemoteDirectory}/{SelectedSaveSlotElement.Index}");

        if (SelectedSaveSlotElement.Index == SaveManager.I.Settings.SaveSlotIndex)
        {
            SaveManager.I.ResetSaveData();
        }
        
        // Marks the element empty. ClosePopup then ends in SetScreenControls, whose overlay no
        // longer offers delete.
        SelectedSaveSlotElement.DeleteData();
        ClosePopup();
    }
}
