using UnityEngine;

namespace Managers.Effect
{
    /// <summary>
    /// Sits on a pawn skin and plays its effects while the player it was initialized for has
    /// level-up boosters waiting to be picked, stopping them once the last offer is taken or lost.
    /// The one-off burst on each level-up is played by the player's attributes instead.
    /// </summary>
    public class LevelUpEffectController : MonoBehaviour
    {
        [SerializeField]
        private Effect[] upgradesAvailableEffects = new Effect[0];

        private global::Player player;
        private bool effectsPlaying;

        /// <summary>
        /// Follows the given player's booster offers. A skin moved to another player lets go of the
        /// previous one.
        /// </summary>
        public void Initialize(global::Player player)
        {
            Unsubscribe();

            this.player = player;

            if (this.player != null && this.player.Boosters != null)
            {
                this.player.Boosters.OnBoosterUpgradesGenerated += Refresh;
                this.player.Boosters.OnBoosterUpgradesRemoved += Refresh;
            }

            Refresh();
        }

        private void OnDisable()
        {
            StopEffects();
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void Refresh()
        {
            bool upgradesWaiting = player != null && player.Boosters != null && player.Boosters.HasUpgradeBoosters;

            if (upgradesWaiting && isActiveAndEnabled)
            {
                if (!effectsPlaying)
                {
                    effectsPlaying = true;
                    EffectManager.Play(upgradesAvailableEffects);
                }
            }
            else
            {
                StopEffects();
            }
        }

        private void StopEffects()
        {
            if (!effectsPlaying)
            {
                return;
            }

            effectsPlaying = false;
            EffectManager.Stop(upgradesAvailableEffects);
        }

        private void Unsubscribe()
        {
            if (player != null && player.Boosters != null)
            {
                player.Boosters.OnBoosterUpgradesGenerated -= Refresh;
                player.Boosters.OnBoosterUpgradesRemoved -= Refresh;
            }

            player = null;
        }
    }
}
