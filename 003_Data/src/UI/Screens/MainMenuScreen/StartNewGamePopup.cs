/*
 * Runs the confirmation popup for starting a new game. Show fades the canvas group in, registers
 * select and back listeners on the player and puts two matching entries on the controls overlay.
 * Both the input listeners and the overlay buttons lead to StartNewGame or GoBack. Each of those
 * removes the listeners and fades the popup out. StartNewGame then deletes the save and restarts
 * the scene into character selection, while GoBack hands control back to
 * MainMenuScreen.ShowButtons.
 */
using System.Collections.Generic;
using DG.Tweening;
using Managers;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI.Screens.MainMenuScreen
{
    public sealed class StartNewGamePopup : MonoBehaviour
    {
        [Space]
        [SerializeField] private CanvasGroup canvasGroup;

        private MainMenuScreen _mainMenuScreen;
        private Player _player;
        private Tween _animationTween;

        public void Initialize(MainMenuScreen mainMenuScreen, Player player)
        {
            _mainMenuScreen = mainMenuScreen;
            _player = player;

            // Starts hidden without animation and with alpha at 0, so the first Show fades in from
            // transparent.
            Hide(false);
        }

        public void Show(ControlsOverlay controlsOverlay)
        {
            // Called on the menu only while it is open.
            if (_mainMenuScreen && _mainMenuScreen.Opened)
            {
                _mainMenuScreen.ResetEvents();
            }

            gameObject.SetActive(true);

            // Kills a running fade, such as an unfinished hide, so that its OnComplete can't
            // deactivate the popup after this Show.
            _animationTween?.Kill();
        
            _animationTween = canvasGroup
                .DOFade(1f, 0.1f)
                .SetEase(Ease.InOutCubic)
                .SetUpdate(true)
                .OnKill(() =>
                {
                    _animationTween = null;
                });

            AddInputListeners();
            
            var buttonDatas = new List<ControlsOverlayButtonData>
            {
                new ControlsOverlayButtonData()
                    .AddInputAction("UIButtonRight")
                    .SetClickCallback(StartNewGame)
                    .SetTitle("start new game")
                    .Validate(),
                new ControlsOverlayButtonData()
                    .AddInputAction("UIButtonDown")
                    .SetTitle("back")
                    .SetClickCallback(GoBack)
                    .Validate()
            };
            controlsOverlay.Show(buttonDatas, false, true);
        }
    
        private void Hide(bool animate = true)
        {
            _animationTween?.Kill();

            // An instant hide sets the alpha to 0 directly, so the next Show starts from
            // transparent.
            if (!animate)
            {
                gameObject.SetActive(false);
                canvasGroup.alpha = 0f;
                return;
            }

            _animationTween = canvasGroup
                .DOFade(0f, 0.1f)
                .SetEase(Ease.InOutCubic)
                .SetUpdate(true)
                .OnComplete(() =>
                {
                    gameObject.SetActive(false);
                })
                .OnKill(() =>
                {
                    _animationTween = null;
                });
        }

        private void StartNewGame()
        {
            RemoveInputListeners();
            Hide();
            
            // Wipes the save and the playtime counter before restarting the scene in character
            // selection.
            SaveManager.I.DeleteSave(false);
            PlaytimeCounter.I.Clear();
            GameManager.I.RestartScene(StartGameStateType.CharacterSelection, StartGameSourceType.MainMenu, false);
        }

        private void GoBack()
        {
            RemoveInputListeners();
            Hide();
            
            _mainMenuScreen.ShowButtons();
        }

        private void AddInputListeners()
        {
            // A missing or destroyed player makes any listener change a no-op.
            if (!_player)
            {
                return;
            }
            
            _player.Controls.AddListener("UIButtonRight", OnSelectButton, 0);
            _player.Controls.AddListener("UIButtonDown", OnBackButton, 0);
        }

        private void RemoveInputListeners()
        {
            if (!_player)
            {
                return;
            }
            
            // Removes the same handlers with the same priority that AddInputListeners used.
            _player.Controls.RemoveListener("UIButtonRight", OnSelectButton, 0);
            _player.Controls.RemoveListener("UIButtonDown", OnBackButton, 0);
        }
        
        private void OnSelectButton(InputAction.CallbackContext context)
        {
            // Acts only in the Performed phase.
            if (context.phase != InputActionPhase.Performed)
            {
                return;
            }

            StartNewGame();
        }

        private void OnBackButton(InputAction.CallbackContext context)
        {
            if (context.phase != InputActionPhase.Performed)
            {
                return;
            }
            
            GoBack();
        }
    }
}
