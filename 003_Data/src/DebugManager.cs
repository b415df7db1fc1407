/*
 * Runtime singleton that decides whether debug mode is on, loads the debug panel scene additively
 * in that mode, and adds or removes a keyboard-and-mouse player through InputManager.
 */
using InputManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;

public class DebugManager : MonoBehaviour
{
    private const string DebugScriptingDefineSymbol = "DEBUG_MODE";
    private static DebugManager _instance;
    private static DebugManager _instanceEditor;
    [Space, SerializeField] private DebugData debugProfile;
    [SerializeField] private SkyboxData debugSkybox;

    public static DebugManager I => Application.isPlaying ? _instance : _instanceEditor;
    public DebugData Profile => debugProfile;

    /// <summary>
    /// Without a debug profile asset, the build's own debug flag decides.
    /// </summary>
    public bool DebugMode => !Profile ? Debug.isDebugBuild : Profile.DebugMode;

    private void OnDestroy()
    {
        if (_instance == this || _instanceEditor == this)
        {
            _instance = null;
            _instanceEditor = null;
        }
    }

    private void Awake()
    {
        if (!Application.isPlaying) return;
        if (_instance)
        {
            Destroy(this);
            return;
        }

        _instance = this;
        _instanceEditor = null;
    }

    public void Initialize()
    {
        // The scene is loaded only in debug mode and only if no DebugPanel instance exists yet.
        if (DebugMode && !DebugPanel.I)
        {
            Addressables.LoadSceneAsync("DebugPanel", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        }
    }

    public void AddPlayer()
    {
        var inputUser = InputManager.I.AddUser("Keyboard", Keyboard.current, Mouse.current);

        // A null user means InputManager did not add one, and nothing else changes.
        if (inputUser == null)
        {
            return;
        }

        // The user joins first, then gets the Player action map, and only then is the split screen
        // recomputed to include it.
        inputUser.Join();
        inputUser.SetActionMap("Player");
        InputManager.I.UpdateSplitScreen();
    }

    public void RemovePlayer()
    {
        // Removes the user at the highest index, UserCount - 1.
        InputManager.I.RemoveUser(InputManager.I.UserCount - 1);
    }
}
