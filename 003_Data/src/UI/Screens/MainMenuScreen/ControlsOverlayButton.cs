/*
 * A controls-overlay button that fires its click callback either on release or, for hold buttons,
 * after one second of held input measured in unscaled time. Setup must run first: it sets the
 * localized title, puts the icon glyphs in front of the text, and resizes the button to the text
 * width. It also copies the callback and flags from ControlsOverlayButtonData and, for hold
 * buttons, registers InputAction on a player's Controls. Pointer events and input-action phases
 * both lead into OnInputDown and OnInputUp. While a hold is active, Update fills the progress
 * image, and Perform invokes the callback and then clears the progress.
 */
using System;
using DG.Tweening;
using TMPro;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace UI.Screens.MainMenuScreen
{
    public class ControlsOverlayButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private TextMeshProUGUI myText;
        [SerializeField] private Image holdProgressImage;
        [SerializeField] private GameObject holdProgressOuterImage;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private I2.Loc.Localize localize;
        /// <summary>
        /// Hold duration in seconds; Update sets fillAmount to _heldTime / HoldTime, so 0.5 s held
        /// shows a half-filled image.
        /// </summary>
        private const float HoldTime = 1;
        /// <summary>
        /// Added to the text's preferred width in Resize; the height is fixed at 112.
        /// </summary>
        private const float PaddingX = 15;
        private float _heldTime;
        private bool _holding;
        /// <summary>
        /// Set only by Setup for hold buttons, so for other buttons RemoveHoldListener returns at
        /// once.
        /// </summary>
        private string _inputAction;
        private Player _player;

        public Action HoldStart;
        public Action HoldEnd;
        public TextMeshProUGUI MyText => myText;

        public bool NotControlsOverlayButton { get; private set; }

        public bool Hold { get; private set; }

        public Action OnClickCallback { get; set; }


        private void Start()
        {
            Resize();

            // Reparenting makes the progress image the last child of the sub-mesh's parent, and
            // uGUI draws later siblings on top.
            TMP_SubMeshUI tmp_subMeshUI = GetComponentInChildren<TMP_SubMeshUI>();
            if (tmp_subMeshUI)
            {
                holdProgressImage.transform.SetParent(tmp_subMeshUI.transform.parent);
            }
        }

        public void Setup(ControlsOverlayButtonData buttonData, string icons, Transform parent, bool animate = true,
            Player player = null)
        {
            transform.SetParent(parent);

            localize.SetTerm(buttonData.Title);
            // Puts the icon string and two spaces in front of the text now shown, and Resize then
            // measures the combined width.
            MyText.text = icons + "  " + MyText.text;
            Resize();

            OnClickCallback = buttonData.OnClickCallback;
            Hold = buttonData.Hold;
            NotControlsOverlayButton = buttonData.NotControlsOverlayButton;

            Transform holdProgressImageParent = holdProgressImage.transform.parent;

            if (buttonData.Hold)
            {
                // The image is moved out while the text is rescaled, then moved back with
                // SetParent's default of keeping the world transform. When the text is the image's
                // parent, this keeps the image's on-screen size while the text shrinks to 0.8.
                holdProgressImage.transform.SetParent(transform);

                if (!NotControlsOverlayButton)
                {
                    myText.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                }

                holdProgressImage.transform.SetParent(holdProgressImageParent);

                // Size and offset come from the button data and are applied after the image is
                // back under its original parent.
                holdProgressImage.rectTransform.sizeDelta = buttonData.CircleSize;
                holdProgressImage.rectTransform.anchoredPosition =
                    new Vector3(buttonData.Offset.x, buttonData.Offset.y, 0);

                // Only the first input action drives the hold; any others in the list are not
                // listened to here.
                _inputAction = buttonData.InputActions[0];
                _player = player;
                // A null player means the listener goes on the current level's main player.
                if (player == null)
                {
                    LevelManager.I.CurrentLevel.MainPlayer.Controls.AddListener(buttonData.InputActions[0],
                        InputAction, 0);
                }
                else
                {
                    player.Controls.AddListener(buttonData.InputActions[0], InputAction, 0);
                }

                holdProgressOuterImage.SetActive(true);
            }
            else
            {
                // A reused button may still carry the 0.8 text scale from an earlier hold setup,
                // so it is restored the same way, keeping the image's size.
                if (myText.transform.localScale != Vector3.one)
                {
                    holdProgressImage.transform.SetParent(transform);
                    myText.transform.localScale = Vector3.one;
                    holdProgressImage.transform.SetParent(holdProgressImageParent);
                }
            }

            if (animate)
            {
                canvasGroup.alpha = 0;
                // SetUpdate(true) runs the fade on unscaled time, so it still plays when timeScale
                // is 0.
                canvasGroup.DOFade(1, 0.25f).SetUpdate(true);
            }
            else
            {
                canvasGroup.alpha = 1;
            }
        }

        public void HideOuterImage()
        {
            holdProgressOuterImage.SetActive(false);
        }

        public bool Interactable { get; private set; } = true;

        /// <summary>
        /// Started begins a hold and Canceled ends it, while Performed is ignored, so the callback
        /// fires only through OnInputUp or hold completion. Any phase outside the enum throws.
        /// </summary>
        private void InputAction(InputAction.CallbackContext context)
        {
            switch (context.phase)
            {
                case InputActionPhase.Disabled:
                    break;

                case InputActionPhase.Waiting:
                    break;

                case InputActionPhase.Started:
                    OnInputDown();
                    break;

                case InputActionPhase.Performed:
                    break;

                case InputActionPhase.Canceled:
                    OnInputUp();
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void Resize()
        {
            MyText.ForceMeshUpdate();
            var x = MyText.preferredWidth;
            transform.GetComponent<RectTransform>().sizeDelta = new Vector2(x + PaddingX, 112);
        }

        private void Update()
        {
            if (!Hold) return;
            if (!_holding) return;

            // Unscaled time lets the hold complete while the game is paused.
            _heldTime += Time.unscaledDeltaTime;
            holdProgressImage.fillAmount = _heldTime / HoldTime;

            if (Hold && _heldTime >= HoldTime)
            {
                // Clearing _holding stops a second Perform on the next frame. Perform also zeroes
                // _heldTime, so the later release takes the early-release branch in OnInputUp and
                // only invokes HoldEnd.
                _holding = false;
                Perform();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Non-hold buttons grow to 1.05 while pressed; OnPointerUp sets the scale back to 1
            // unless NotControlsOverlayButton is set.
            if (!Interactable) return;
            
            if (!Hold)
            {
                transform.localScale = Vector3.one * 1.05f;
            }
            OnInputDown();
        }

        /// <summary>
        /// Does nothing for non-hold buttons, which act only on release.
        /// </summary>
        private void OnInputDown()
        {
            if (!Interactable) return;
            if (!Hold) return;
            _heldTime = 0;
            _holding = true;
            HoldStart?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!NotControlsOverlayButton)
            {
                transform.localScale = Vector3.one;
            }
            OnInputUp();
        }

        /// <summary>
        /// A hold released before HoldTime clears progress and invokes HoldEnd without clicking. A
        /// non-hold button performs on release whenever it is interactable.
        /// </summary>
        private void OnInputUp()
        {
            _holding = false;

            if (Hold && _heldTime < HoldTime)
            {
                Reset();
                HoldEnd?.Invoke();
                return;
            }

            if (!Interactable) return;

            Perform();
        }

        private void Perform()
        {
            OnClickCallback?.Invoke();
            Reset();
        }

        public void Reset()
        {
            _heldTime = 0;
            holdProgressImage.fillAmount = 0;
        }

        public void RemoveHoldListener()
        {
            if (_inputAction == null) return;
            // Removes from the player Setup registered on or, if none, the main player.
            if (_player == null)
            {
                LevelManager.I.CurrentLevel.MainPlayer.Controls.RemoveListener(_inputAction, InputAction, 0);
            }
            else
            {
                _player.Controls.RemoveListener(_inputAction, InputAction, 0);
            }
        }

        public void SetInteractable(bool value)
        {
            Interactable = value;
        }

        /// <summary>
        /// Stops an active hold and clears its progress without invoking HoldEnd.
        /// </summary>
        public void ResetHoldingState()
        {
            _holding = false;
            Reset();
        }
    }
}
