/*
 * Shows a caught fish's name, weight and resource reward, switches the player's input to the UI
 * action map and waits for Submit to dismiss the popup. Close runs once per Appear: it removes the
 * Submit listener, raises OnClose and triggers the hide animation. Initialize must run first so
 * the player is known and the listener is also removed when the fishing screen closes.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.PerPlayerUI.FishingMinigame
{
    public class CatchPopUp : MonoBehaviour
    {
        [SerializeField] private Localize titleText = null;
        [SerializeField] private TextMeshProUGUI weightText = null;
        [SerializeField] private TextMeshProUGUI rewardText = null;
        [SerializeField] private TextMeshProUGUI acceptInputIcon = null;
        [SerializeField] private Image icon = null;
        [SerializeField] private Image resourceIcon = null;
        [SerializeField] private SoundData sound = null;
        /// <summary>
        /// Passed as the icon size when building the Submit input sprite string.
        /// </summary>
        [SerializeField] private float inputIconSize = 170;

        [SerializeField] [Header("Animation")] private Animator animator = null;

        private Player _player;
        /// <summary>
        /// Reset by Appear and set by Close, so a second Submit or Close call during the hide
        /// animation does nothing.
        /// </summary>
        private bool closing = false;

        public event System.Action OnClose = null;

        public void Initialize(FishingScreen fishingScreen, Player player)
        {
            _player = player;
            fishingScreen.OnClosed.AddListener(RemoveListener);
        }

        private void RemoveListener()
        {
            _player.Controls.RemoveListener("Submit", Close, 0);
        }

        public void Appear(int weight, Data.Repositories.FishRepository.Entities.IFishingEntity fishingEntity)
        {
            closing = false;
            _player.User.TryGetTarget(out InputManagement.InputUser user);
            // The UI map is needed for the Submit action that dismisses the popup.
            user.SetActionMap("UI");
            gameObject.SetActive(true);
            Sound.PlaySound(sound);

            SetVisual(weight, fishingEntity);

            _player.Controls.AddListener("Submit", Close, 0);
            // Each appearance starts centered on its parent.
            transform.localPosition = Vector3.zero;

            animator.SetTrigger(AnimHash.Show);
        }

        private void SetVisual(int weight, Data.Repositories.FishRepository.Entities.IFishingEntity fishingEntity)
        {
            titleText.SetTerm($"Fishes/{fishingEntity.Title}");
            // weight counts tenths of a kilogram, so a weight of 25 shows 2.5 KG.
            weightText.text = $"{weight * .1f:F1} KG";

            // The reward is weight × Amount / 100, rounded; for example, weight 25 with Amount 40
            // gives 10.
            int reward = Mathf.RoundToInt(weight * fishingEntity.Amount * .01f);

            rewardText.text = "+" + MathExt.GetNumberWithSuffix(reward);

            _player.User.TryGetTarget(out InputManagement.InputUser user);
            acceptInputIcon.text = InputSpriteHandler.GetSpriteString(user, "Submit", new InputSpriteConfig(size: $"{inputIconSize}", offset: "-0.19")) + " ";
            icon.sprite = fishingEntity.Sprite;
            // The resource icon arrives after two asynchronous loads, so it can appear after the
            // popup is already visible.
            AssetData.LoadResourceData(fishingEntity.ResourceType, (ResourceData resourceData) =>
            {
                resourceData.LoadSprite((Sprite sprite) =>
               {
                   resourceIcon.sprite = sprite;
               });
            });
        }

        private void Close(InputAction.CallbackContext context)
        {
            // Dismisses on press (Started phase), not on release.
            if (context.phase != InputActionPhase.Started) 
                return;
            
            Close();
        }
        
        public void Close()
        {
            if (closing)
                return;
            
            closing = true;
            
            SoundManager.I.ButtonClick();
            _player.Controls.RemoveListener("Submit", Close, 0);
            // Listeners on OnClose run before the hide animation is triggered.
            OnClose.Invoke();
            DissapearAnimation();
        }

        private void DissapearAnimation()
        {
            animator.SetTrigger(AnimHash.Hide);
        }
    }
}
