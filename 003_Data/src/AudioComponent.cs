using UnityEngine;

/// <summary>
/// Base for audio parts: the manager injects itself and, when needed, the player; components start
/// disabled.
/// </summary>
public class AudioComponent : MonoBehaviour {

    protected SoundManager _manager;
    protected Player _player;
    protected bool _disabled;

    /// <summary>
    /// Clear References
    /// </summary>
    public virtual void OnDestroy()
    {
        _manager = null;
        _player  = null;
    }



    /// <summary>
    /// Setup Default Values
    /// </summary>
    public virtual void Awake()
    {
        // Subclasses must call base.Awake to start disabled; AmbienceControl clears the flag only
        // in single player.
        _disabled = true;
    }
    
    /// <summary>
    /// Request Audio Manager
    /// </summary>
    public virtual void OnInitialize(SoundManager manager)
    {
        _manager = manager;
    }

    /// <summary>
    /// Request Player When Strictly Necessary
    /// </summary>
    public virtual void SetPlayer(Player player)
    {
        _player = player;
    }



    /// <summary>
    /// Soft Mute When User Outside Game
    /// </summary>
    public virtual void OnFocusChanged(bool focus){}
    /// <summary>
    /// Unity calls this on each component, so each subclass handles focus through the
    /// OnFocusChanged override.
    /// </summary>
    private void OnApplicationFocus(bool focus) {
        OnFocusChanged(focus);
    }
}
