/*
 * Sets one shared local scale on a fixed list of UI transforms, chosen by the saved split-screen
 * preset and the current level's player count. Initialize subscribes Rescale to both the
 * preset-change event and the input manager's split-screen update, then applies it once, so
 * InputManager.I must exist at that point. OnDestroy removes both subscriptions, checking the
 * input manager first.
 */
using System.Linq;
using UI.PerPlayerUI;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    [System.Serializable]
    public class UISplitScreenScaler
    {
        [SerializeField]
        private RectTransform[] transformsToScale = System.Array.Empty<RectTransform>();
        [SerializeField]
        private System.Collections.Generic.List<PlayerScreenSplitScreenScale> splitScreenScale = new();

        public void OnDestroy()
        {
            if (InputManagement.InputManager.I) InputManagement.InputManager.I.OnSplitScreenUpdated -= Rescale;
            EventManager.Events.OnSplitScreenPresetChange.RemoveListener(Rescale);
        }

        #region Initialization
        public void Initialize()
        {
            EventManager.Events.OnSplitScreenPresetChange.AddListener(Rescale);
            InputManagement.InputManager.I.OnSplitScreenUpdated += Rescale;
            Rescale();
        }
        #endregion

        public void Rescale()
        {
            Rescale(SaveManager.I.Settings.SplitScreenPreset);
        }

        /// <summary>
        /// Takes the first entry whose preset and player count both match. With no match
        /// FirstOrDefault yields Vector3.zero, which becomes Vector3.one: preset 2 with three
        /// players and no such entry gives (1,1,1).
        /// </summary>
        public void Rescale(int preset)
        {
            if (transformsToScale.IsNullOrEmpty()) return;

            var scale = splitScreenScale.Where(screenScale => screenScale.Preset == preset)
                .Where(screenScale => screenScale.PlayerCount == LevelManager.I.CurrentLevel.PlayerCount)
                .Select(screenScale => screenScale.Scale).FirstOrDefault();
            scale = scale == Vector3.zero ? Vector3.one : scale;

            foreach (var transformToScale in transformsToScale)
            {
                transformToScale.localScale = scale;
            }
        }
    }
}
