/*
 * A screen where the player chooses between automatic and manual actions, each shown by an
 * animated preview. Load fetches the preview prefab through a callback. Open and that callback
 * each check for the other, so whichever runs second builds the previews. Open fills the attack
 * input sprite into the texts, registers the select listener and makes automatic the default
 * choice. SetSelected switches the Active animator flags so the chosen side animates.
 * UseActionType saves the choice, applies the control settings, refreshes each player's action map
 * and switches to gameplay.
 */
using System.Collections.Generic;
using I2.Loc;
using InputManagement;
using VALLALIO;
using VALLALIO.UI.Elements;
using TMPro;
using UI.Elements.Selectable;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class SelectActionTypeScreen : GameScreen
{
    [SerializeField] private Preview automaticPreview, manualPreview;
    [SerializeField] private SelectActionTypeElement manualSelectable, automaticSelectable;
    [SerializeField] private LocalizationParamsManager manualDescriptionParams;
    [SerializeField] private TextMeshProUGUI controlsSprite;
    [SerializeField] private Animator buttonAnimator;
    
    private ControlsOverlay _controlsOverlay;
    private PreviewObject _previewPrefab;
    /// <summary>
    /// Taken from the preview instances built in SetupPreviews; SetSelected relies on them.
    /// </summary>
    private Animator _manualPreviewAnimator, _automaticPreviewAnimator;
    private Level _level;
    public SelectActionTypeElement SelectedActionTypeElement { get; private set; }

    public override void Initialize(GameUI gameUI)
    {
        base.Initialize(gameUI);

        _level = LevelManager.I.CurrentLevel;
        _controlsOverlay = gameUI.ControlsOverlay;
        manualSelectable.Initialize(this);
        automaticSelectable.Initialize(this);
    }

    protected override void Load()
    {
        AssetManager.LoadAsset<PreviewObject>($"SelectActionTypePreview", prefab =>
        {
            _previewPrefab = prefab;
            // If the screen opened before the prefab arrived, the previews are built now;
            // otherwise Open builds them.
            if (Opened)
            {
                SetupPreviews(prefab);
            }
            
            Loaded = true;
        });
    }

    public override void Open(bool animate = true)
    {
        SetButtonSprite();

        // Puts the attack input sprite for all players into param1 of the manual description.
        manualDescriptionParams.SetParameterValue("param1", $"{InputSpriteHandler.GetSpriteStringForAllPlayers($"Attack")}<line-height=100%> ", true);
        
        base.Open(animate);

        SetControls();
        automaticPreview.Setup();
        manualPreview.Setup();

        if (_previewPrefab)
            SetupPreviews(_previewPrefab);
        
        _level.MainPlayer.Controls.SelectionController.SetDefaultSelectable(automaticSelectable);

    }

    public override void Close(bool animate = true)
    {
        base.Close(animate);
        
        automaticPreview.Release();
        manualPreview.Release();
    }

    public void SetSelected(SelectActionTypeElement selectActionTypeElement)
    {
        SelectedActionTypeElement = selectActionTypeElement;
        // The selected side's preview gets Active true and the other gets false. The button
        // animator follows the manual side.
        if (SelectedActionTypeElement == manualSelectable)
        {
            _manualPreviewAnimator.SetBool(AnimHash.Active, true);
            buttonAnimator.SetBool(AnimHash.Active, true);
            _automaticPreviewAnimator.SetBool(AnimHash.Active, false);
        }
        else
        {
            _manualPreviewAnimator.SetBool(AnimHash.Active, false);
            buttonAnimator.SetBool(AnimHash.Active, false);
            _automaticPreviewAnimator.SetBool(AnimHash.Active, true);
        }
    }

    public void UseActionType(SelectActionTypeElement actionTypeElement)
    {
        // Records in the game save that a choice has been made.
        SaveManager.I.Game.ActionTypeSelected = true;
        
        SaveManager.I.Settings.SetManualActionsEnabled(actionTypeElement.ManualActions);
        Managers.SettingsManager.I.ApplyControlsSettings();
        
        _gameUI.SettingsScreen.UpdateModules();
        
        // Players whose user reference no longer resolves are skipped.
        foreach (var player in LevelManager.I.CurrentLevel.Players)
        {
            if (player.User.TryGetTarget(out var user))
            {
                user.SetActionMap();
            }
        }

        // Removed here because Close does not remove this listener.
        MainPlayer.Controls.RemoveListener("UIButtonRight", OnButtonRight);
        _level.MainPlayer.Controls.SelectionController.Deselect();
        
        _controlsOverlay.Hide();
        Close();
        _gameUI.OpenScreen(GameScreenType.Gameplay);
    }

    private void UseSelectedActionType()
    {
        UseActionType(SelectedActionTypeElement);
    }

    private void SetupPreviews(PreviewObject previewPrefab)
    {
        Orientation orientation = new();
        // A new instance is created, initialized and registered under the prefab name only when
        // Show returns false for that name.
        if (!automaticPreview.Show(previewPrefab.name))
        {
            var o = Instantiate(previewPrefab);
            o.Initialize(automaticPreview.Scene, orientation);
            _automaticPreviewAnimator = o.GetComponent<Animator>();
            automaticPreview.Add(previewPrefab.name, o);
        }
        
        if (!manualPreview.Show(previewPrefab.name))
        {
            var o = Instantiate(previewPrefab);
            o.Initialize(manualPreview.Scene, orientation);
            _manualPreviewAnimator = o.GetComponent<Animator>();
            manualPreview.Add(previewPrefab.name, o);
            // Only the manual instance gets the Special flag, which sets its animation apart from
            // the automatic one.
            _manualPreviewAnimator.SetBool(AnimHash.Special, true);
        }
    }

    private void SetControls()
    {
        MainPlayer.Controls.AddListener("UIButtonRight", OnButtonRight);
        
        var buttonDatas = new List<ControlsOverlayButtonData>
        {
            new ControlsOverlayButtonData()
                .AddInputAction("Move")
                .SetTitle("navigate")
                .Validate(),
            new ControlsOverlayButtonData()
                .AddInputAction("UIButtonRight")
                .SetClickCallback(UseSelectedActionType)
                .SetTitle("select")
                .Validate(),
        };
        
        _controlsOverlay.Show(buttonDatas, false, true);
    }

    private void OnButtonRight(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Started)
        {
            return;
        }
        
        UseSelectedActionType();
    }

    private void SetButtonSprite()
    {
        _gameUI.Level.MainPlayer.User.TryGetTarget(out var user);
        // Shows the main player's Attack binding as a sprite string on the controls text.
        controlsSprite.text = InputSpriteHandler.GetSpriteString(user, "Attack", new InputSpriteConfig("", "100", "-0.19"));
    }
}
