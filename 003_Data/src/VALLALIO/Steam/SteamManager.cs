/*
 * Singleton that starts the Steam API, exposes the app and game ids, and pumps Steam callbacks.
 * Initialize must run before anything uses Steam. It checks the binaries, may quit so that Steam
 * relaunches the game, then calls SteamAPI.Init; on success it records the ids and installs a
 * warning hook. Update runs callbacks every frame while initialized, and OnDestroy shuts the API
 * down for the owning instance.
 */
using UnityEngine;
using Steamworks;
using System.Text;
using AOT;

namespace VALLALIO.Steam {
    public class SteamManager : MonoBehaviour {
        [SerializeField]
        private uint appId = 480;

        private SteamAPIWarningMessageHook_t _steamAPIWarningMessageHook;

        public static SteamManager I { get; private set; }
        public bool Initialized { get; private set; }
        public CGameID GameId { get; private set; }
        public AppId_t AppId { get; private set; }

        /// <summary>
        /// Static and marked for AOT so native code can call back into it; Steam warnings go to the
        /// Unity log.
        /// </summary>
        [MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
        private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText) {
            Debug.LogWarning(pchDebugText);
        }

        private void Awake() {
            if (I) {
                Destroy(gameObject);
                return;
            } else {
                I = this;
            }
        }

        public void Initialize() {
            if(Initialized) {
                return;
            }

            // A failed check is only logged, and initialization continues.
            if(!Packsize.Test()) {
                Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
            }

            if(!DllCheck.Test()) {
                Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
            }

            try {
                // A true result means Steam will relaunch the game, so this process quits.
                if(SteamAPI.RestartAppIfNecessary((AppId_t)appId)) {
                    Application.Quit();
                    return;
                }
            } catch(System.DllNotFoundException e) {
                Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
                Application.Quit();
                return;
            }

            Initialized = SteamAPI.Init();

            if(!Initialized) {
                Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
                return;
            }

            AppId = SteamUtils.GetAppID();
            GameId = new CGameID(AppId);
            // The delegate is kept in a field so it is not collected while native code holds it.
            _steamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(_steamAPIWarningMessageHook);
        }

        private void OnDestroy() {
            if(I != this) {
                return;
            }
            I = null;
            if(!Initialized) {
                return;
            }
            SteamAPI.Shutdown();
        }

        private void Update() {
            if(!Initialized) {
                return;
            }

            SteamAPI.RunCallbacks();
        }
    }
}
