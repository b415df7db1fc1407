using System;
using UnityEngine;

/// <summary>
/// Watches the screen size once per frame from the moment it is created. When the size changes it
/// raises OnResolutionChange with the new size, and when the screen also turns between landscape
/// and portrait it raises the matching EventManager.UI orientation event. Disable stops the
/// watching for good.
/// </summary>
public class ScreenResolutionListener
{
    /// <summary>
    /// The new screen size in pixels (width, height).
    /// </summary>
    public static event Action<Vector2Int> OnResolutionChange;

    private readonly GameObject _watcherObject;

    private Vector2Int _resolution;

    /// <summary>
    /// Portrait when the screen is taller than it is wide; a square screen counts as landscape.
    /// </summary>
    private bool Portrait => _resolution.y > _resolution.x;

    public ScreenResolutionListener()
    {
        _resolution = new Vector2Int(Screen.width, Screen.height);

        // A plain object cannot receive frame updates, so a hidden object that survives scene
        // loads polls the screen for it.
        _watcherObject = new GameObject(nameof(ScreenResolutionListener));
        _watcherObject.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(_watcherObject);
        _watcherObject.AddComponent<Watcher>().Listener = this;
    }

    public void Disable()
    {
        if (_watcherObject)
        {
            UnityEngine.Object.Destroy(_watcherObject);
        }
    }

    /// <summary>
    /// Compares the current screen size with the last one seen and raises the events on a change.
    /// </summary>
    private void Check()
    {
        var resolution = new Vector2Int(Screen.width, Screen.height);

        if (resolution == _resolution)
        {
            return;
        }

        bool wasPortrait = Portrait;
        _resolution = resolution;

        OnResolutionChange?.Invoke(resolution);

        if (Portrait == wasPortrait)
        {
            return;
        }

        if (Portrait)
        {
            EventManager.UI.OnOrientationChangedToPortrait.Invoke();
        }
        else
        {
            EventManager.UI.OnOrientationChangedToLandscape.Invoke();
        }
    }

    private class Watcher : MonoBehaviour
    {
        public ScreenResolutionListener Listener { get; set; }

        private void Update()
        {
            Listener?.Check();
        }
    }
}
