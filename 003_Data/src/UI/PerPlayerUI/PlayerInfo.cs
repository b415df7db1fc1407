/*
 * Shows a "P1", "P2" style label, tinted with the player's color, when the level has two or more
 * players, and hides itself otherwise. Initialize subscribes Refresh to split-screen updates,
 * Setup binds the player and refreshes, and OnDestroy unsubscribes.
 */
using System;
using InputManagement;
using Sirenix.OdinInspector;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace UI.PerPlayerUI
{
    public sealed class PlayerInfo : MonoBehaviour
    {
        [Space]
        [SerializeField] 
        private TextMeshProUGUI playerTitleText;
        [SerializeField] 
        private Image[] controllerLedImages;

        [SerializeField] 
        private GameObject controllerImages;

        private Player _player;

        private void OnDestroy()
        {
            if (!InputManager.I)
                return;
            
            InputManager.I.OnSplitScreenUpdated -= Refresh;
        }

        public void Initialize()
        {
            if (!InputManager.I)
                return;

            InputManager.I.OnSplitScreenUpdated += Refresh;
        }
        
        public void Setup(Player player)
        {
            _player = player;
            Refresh();
        }

        public void Refresh()
        {
            // With no player or no live user, the panel keeps its current state.
            if (!_player || !_player.User.TryGetTarget(out InputUser user))
                return;
            
            if (_player.Level.Players.Count < 2)
            {
                gameObject.TrySetActive(false);
                return;
            }
            
            gameObject.TrySetActive(true);
            // User index 0 is shown as "P1".
            playerTitleText.text = $"P{user.Index + 1}";
            playerTitleText.color = AssetManager.I.Assets.GetPlayerColor(user.Index);
            
            // Controller images are hidden on every refresh that reaches this point.
            controllerImages.SetActive(false);
        }
    }
}
