/*
 * Plays a card popup whenever one of the player's boosters is removed, except while the booster
 * card screen is open. Initialize subscribes to the player's removal event and OnDestroy
 * unsubscribes. Each removal sets the rarity colour, title and icon, then restarts one named
 * process that waits `showDelay` seconds of real time and triggers the Show animation.
 */
using System.Collections;
using Data.Repositories.BoosterRepository.Boosters;
using Rennotra.ProcessManagement;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace UI.PerPlayerUI
{
    public class RemoveBoosterCardAnimation : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private Image rarity;
        [SerializeField] private Localize title;
        [SerializeField] private Image icon;
        [SerializeField] private float showDelay = 0.5f;

        private Player _player;
        private ProcessManager _processManager;
        /// <summary>
        /// A single named handle, so at most one delayed trigger is pending at a time.
        /// </summary>
        private readonly ProcessHandle _animationDelay = new ProcessHandle("RemoveAnimationBoosterCard/Animation Delay");

        public void Initialize(Player player)
        {
            _player = player;
            _processManager = AssetManager.I.ProcessManager;
            player.Boosters.OnBoosterRemoved += PlayRemoveCardAnimation;
        }

        private void PlayRemoveCardAnimation(BoosterRecord boosterRecord)
        {
            if (BoosterCardScreenOpened())
            {
                return;
            }

            rarity.color = boosterRecord.Rarity.Color;
            
            title.SetTerm($"BoosterCards/{boosterRecord.Title}");
            
            // The icon arrives asynchronously and can land after the delay has started.
            AssetManager.LoadAsset<Sprite>(boosterRecord.Sprite, sprite => icon.sprite = sprite);
            
            
            // Killing before Run restarts the delay on quick successive removals, so one Show
            // fires per burst and not one per removal.
            _processManager.Kill(_animationDelay);
            _processManager.Run(_animationDelay, AnimationDelay());
        }

        private bool BoosterCardScreenOpened()
        {
            // Checked for Unity null first, because ScreenModule only sets BoosterCardScreen once
            // that screen has been loaded.
            return _player.PlayerCanvas.Screens.BoosterCardScreen &&
                   _player.PlayerCanvas.Screens.BoosterCardScreen.Opened;
        }

        /// <summary>
        /// Stops a pending Show from firing after the popup is disabled.
        /// </summary>
        private void OnDisable()
        {
            _processManager.Kill(_animationDelay);
        }

        private void OnDestroy()
        {
            if (_player != null) _player.Boosters.OnBoosterRemoved -= PlayRemoveCardAnimation;
        }

        private IEnumerator AnimationDelay()
        {
            // Real-time wait, so the delay still passes when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(showDelay);
            animator.SetTrigger(AnimHash.Show);
        }

        public void PlaySound()
        {
            SoundManager.I.BoosterCardRemove();
        }
    }
}
