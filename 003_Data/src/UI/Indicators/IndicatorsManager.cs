/*
 * Each frame this finds its owning player if not yet known and decides whether indicators may
 * show, then destroys indicators whose player left the level, was destroyed or is hidden by the
 * setting. After that it creates one tinted image per other initialized player and places it. The
 * dictionary owns every image it creates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Indicators
{
    /// <summary>
    /// On one player's screen, marks each other local player in their colour: above their head
    /// while in view, held at the screen edge otherwise. Shown only while the player indicators
    /// setting is on.
    /// </summary>
    public class IndicatorsManager : MonoBehaviour
    {
        [SerializeField] private RectTransform container;
        [SerializeField] private Image indicatorPrefab;
        /// <summary>
        /// World units along the other player's up axis.
        /// </summary>
        [SerializeField] private float heightOffset = 2.5f;
        /// <summary>
        /// Canvas units kept clear of each container edge.
        /// </summary>
        [SerializeField] private float edgePadding = 32f;

        private readonly Dictionary<Player, Image> _indicators = new Dictionary<Player, Image>();
        /// <summary>
        /// Reused each frame because the dictionary cannot be changed while it is enumerated.
        /// </summary>
        private readonly List<Player> _removed = new List<Player>();
        private Player _player;

        private void LateUpdate()
        {
            if (!_player)
                _player = GetComponentInParent<Player>();

            Level level = LevelManager.I ? LevelManager.I.CurrentLevel : null;
            Camera playerCamera = _player && _player.Initialized ? _player.CameraController.Camera : null;
            bool show = level && playerCamera && SaveManager.I.Settings.ShowPlayerIndicators;

            _removed.Clear();

            foreach (KeyValuePair<Player, Image> pair in _indicators)
            {
                // While show is false, level may be null; the check on show comes first, so level
                // is not touched then.
                if (!show || !pair.Key || !level.Players.Contains(pair.Key))
                    _removed.Add(pair.Key);
            }

            foreach (Player removed in _removed)
            {
                // The image may already be destroyed, yet its key is still removed.
                if (_indicators[removed])
                    Destroy(_indicators[removed].gameObject);

                _indicators.Remove(removed);
            }

            if (!show)
                return;

            foreach (Player other in level.Players)
            {
                if (!other || other == _player || !other.Initialized)
                    continue;

                if (!_indicators.TryGetValue(other, out Image indicator))
                {
                    indicator = Instantiate(indicatorPrefab, container);
                    indicator.color = AssetManager.I.Assets.GetPlayerColor(other.Index);
                    _indicators.Add(other, indicator);
                }

                // Dead players keep their image, hidden, so it returns without a new instance.
                indicator.gameObject.SetActive(other.State.Alive);
                indicator.rectTransform.anchoredPosition = GetCanvasPosition(playerCamera, other);
            }
        }

        /// <summary>
        /// Viewport position of the point above the player, mirrored when it is behind the camera,
        /// clamped inside the container's padded rect and centred on it.
        /// </summary>
        private Vector2 GetCanvasPosition(Camera playerCamera, Player other)
        {
            Transform otherTransform = other.transform;
            Vector3 viewport = playerCamera.WorldToViewportPoint(otherTransform.position + otherTransform.up * heightOffset);

            // Behind the camera the projection comes out mirrored; flipping it back puts the
            // clamped marker on the edge nearest the player.
            if (viewport.z < 0f)
                viewport = new Vector3(1f - viewport.x, 1f - viewport.y, -viewport.z);

            Vector2 size = container.rect.size;
            // Max keeps the range valid on narrow containers: width 50 with padding 32 gives
            // Clamp(v, 32, 32), so x is 32.
            float x = Mathf.Clamp(viewport.x * size.x, edgePadding, Mathf.Max(edgePadding, size.x - edgePadding));
            float y = Mathf.Clamp(viewport.y * size.y, edgePadding, Mathf.Max(edgePadding, size.y - edgePadding));

            // Size 800×600 at viewport (0.5, 0.5) gives (400, 300), then (0, 0).
            return new Vector2(x - size.x * 0.5f, y - size.y * 0.5f);
        }
    }
}
