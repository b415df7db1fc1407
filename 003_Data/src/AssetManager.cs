/*
 * Caches Addressables loads in one static table keyed by address or asset GUID, so repeated
 * requests for the same key share one handle and one request counter. A request for an absent key
 * starts an async load and adds a Loading entry at once. Requests that arrive before the load
 * completes queue callbacks, which run after the first caller's callback. Keys loaded as dynamic
 * also join a per-level set: call UpdatePreviousLevelAssets, then load the next level, then
 * UnloadUnusedAssets to release whatever the new level did not request again. The component itself
 * is a persistent singleton that exposes data assets and starts Addressables initialization.
 */
using System;
using System.Collections.Generic;
using Rennotra.ProcessManagement;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using AsyncOperationHandle = UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle;
using Object = UnityEngine.Object;

public class AssetManager : MonoBehaviour
{
    private static AssetManager _instance;
    private static AssetManager _instanceEditor;

    /// <summary>
    /// Static, so entries outlive the component; each entry holds the handle, the result, a request
    /// count and the callbacks waiting for completion.
    /// </summary>
    private static readonly Dictionary<string, LoadedAsset> loadedAssets = new();
    /// <summary>
    /// Keys requested as dynamic since the last UpdatePreviousLevelAssets; UnloadUnusedAssets
    /// compares them with previousLevelAssets to decide what to release.
    /// </summary>
    private static readonly HashSet<string> currentLevelAssets = new();
    private static HashSet<string> previousLevelAssets = new();
    private static bool addressableInitializationStarted;
    [Space, SerializeField] private MathData mathData;
    [SerializeField] private AssetData assetData;
    [SerializeField] private CurveData curveData;
    [Space, SerializeField] private ProcessManager processManager;

    /// <summary>
    /// In play mode this is the instance registered in Awake; outside play mode the separate editor
    /// field is returned.
    /// </summary>
    public static AssetManager I => Application.isPlaying ? _instance : _instanceEditor;
    public ProcessManager ProcessManager => processManager;
    public MathData Math => mathData;
    public AssetData Assets => assetData;
    public CurveData Curves => curveData;
    public static bool Initialized { get; private set; }

    private void OnDestroy()
    {
        // Only the registered instance clears the references, so destroying a duplicate leaves the
        // live singleton in place.
        if (_instance != this && _instanceEditor != this) return;
        _instance = null;
        _instanceEditor = null;
    }

    private void Awake()
    {
        if (!Application.isPlaying) return;
        // A second manager destroys its whole GameObject, and the first one persists across scene
        // loads.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        _instanceEditor = null;
        DontDestroyOnLoad(gameObject);
    }

    public void Initialize()
    {
        // Initialized turns true only when Addressables initialization completes, not when this
        // method returns; the static flag below keeps InitializeAsync from starting more than
        // once.
        if (Initialized) return;
        Assets.Initialize();
        Math.Initialize();
        PoolManager.Initialize(transform);

        if (addressableInitializationStarted) return;
        addressableInitializationStarted = true;
        Addressables.InitializeAsync().Completed += operation => { Initialized = true; };
    }

    public static void LoadSpriteAsset(string address, Action callBack = null)
    {
        // Read before LoadAsset, because LoadAsset adds the entry and the state would no longer be
        // None; only the request that starts the load registers the sprite asset with TextMesh Pro
        // under its name hash.
        var first = GetAssetState(address) == LoadedAssetState.None;

        // cast true loads the TMP_SpriteAsset itself, and dynamic false keeps it out of the
        // per-level release sets.
        LoadAsset<TMP_SpriteAsset>(address, spriteAsset =>
        {
            if (first) MaterialReferenceManager.AddSpriteAsset(TMP_TextUtilities.GetSimpleHashCode(spriteAsset.name), spriteAsset);
            callBack?.Invoke();
        }, true, false);
    }

    public static void LoadSpriteAsset(AssetReference assetReference, Action<TMP_SpriteAsset> callBack = null)
    {
        var first = GetAssetState(assetReference.AssetGUID) == LoadedAssetState.None;

        LoadAsset<TMP_SpriteAsset>(assetReference, spriteAsset =>
        {
            if (first) MaterialReferenceManager.AddSpriteAsset(TMP_TextUtilities.GetSimpleHashCode(spriteAsset.name), spriteAsset);
            callBack?.Invoke(spriteAsset);
        }, true, false);
    }

    /// <summary>
    /// With cast true the asset itself is loaded as T; otherwise a GameObject prefab is loaded and
    /// its T component is returned. Dynamic keys join the current level set and are released by the
    /// per-level cleanup. A T that is not a component (a ScriptableObject, Sprite or GameObject) is
    /// always loaded as itself, as with cast true.
    /// </summary>
    public static void LoadAsset<T>(string address, Action<T> callback, bool cast = false, bool @dynamic = true) where T : Object
    {
        if (string.IsNullOrEmpty(address))
        {
            Debug.LogError("Failed to load asset: please provide a valid address");
            return;
        }

        // Example: for T = ScriptableObject, which is not a Component, cast becomes true and the
        // asset is loaded directly; for T = a MonoBehaviour type, the caller's cast value stands.
        cast |= !typeof(Component).IsAssignableFrom(typeof(T));
        if (@dynamic)
        {
            currentLevelAssets.Add(address);
        }

        if (loadedAssets.ContainsKey(address))
        {
            var loadedAsset = loadedAssets[address];
            // Every request on an existing key raises the count that ReleaseAssetInstances later
            // lowers, including requests made while the load is still running.
            loadedAsset.instances++;

            if (loadedAsset.state == LoadedAssetState.Done)
            {
                // The cached result is returned synchronously; a request whose T differs from the
                // stored object's type receives null from the as cast.
                callback(cast ? loadedAsset.loadedObject as T : loadedAsset.loadedComponent as T);
                return;
            }

            // Waiters queued during loading run once the load finishes; on failure they receive
            // null.
            loadedAsset.onLoaded.Enqueue(() => { callback(cast ? loadedAsset.loadedObject as T : loadedAsset.loadedComponent as T); });
            return;
        }

        // With cast false the prefab GameObject is loaded, and T is fetched from it on completion.
        AsyncOperationHandle asyncOperationHandle = cast ? (AsyncOperationHandle)Addressables.LoadAssetAsync<T>(address) : Addressables.LoadAssetAsync<GameObject>(address);
        var loadedAssetInstance = new LoadedAsset(asyncOperationHandle);
        // Added before completion so that requests arriving meanwhile find the Loading entry and
        // queue, instead of starting a second load.
        loadedAssets.Add(address, loadedAssetInstance);

        asyncOperationHandle.Completed += operation =>
        {
            var loadedObject = operation.Result as Object;

            // A failed load drops the entry and releases its handle; the caller and queued waiters
            // receive null, and later requests start a new load.
            if (loadedObject == null)
            {
                Debug.LogError($"Failed to load asset: {address}, type: {typeof(T)}");
                loadedAssets.Remove(address);
                currentLevelAssets.Remove(address);
                FailLoad(loadedAssetInstance, callback);
                return;
            }

            loadedAssetInstance.loadedObject = loadedObject;

            // The first caller's callback runs while the state is still Loading, so a request it
            // makes for the same key is queued and then served by the loop below.
            if (cast)
            {
                callback(loadedObject as T);
            }
            else if ((loadedObject as GameObject).TryGetComponent<T>(out var component))
            {
                loadedAssetInstance.loadedComponent = component as Component;
                callback(component);
            }
            else
            {
                Debug.LogError($"Failed to load asset: {address}, type: {typeof(T)}");
                // A prefab without T drops the entry and releases its handle; the caller and queued
                // waiters receive null.
                loadedAssets.Remove(address);
                currentLevelAssets.Remove(address);
                FailLoad(loadedAssetInstance, callback);
                return;
            }

            // Set only after success; from here on, new requests get the cached result at once.
            loadedAssetInstance.state = LoadedAssetState.Done;

            while (loadedAssetInstance.onLoaded.Count > 0)
            {
                loadedAssetInstance.onLoaded.Dequeue().Invoke();
            }
        };
    }

    public static void LoadAsset<T>(AssetReference assetReference, Action<T> callback, bool cast = false, bool @dynamic = true) where T : Object
    {
        if (assetReference == null)
        {
            Debug.LogError("Failed to load asset: please provide a valid asset reference ");
            return;
        }

        cast |= !typeof(Component).IsAssignableFrom(typeof(T));
        // Same flow as the string overload, keyed by the reference's AssetGUID.
        if (@dynamic) currentLevelAssets.Add(assetReference.AssetGUID);

        if (loadedAssets.ContainsKey(assetReference.AssetGUID))
        {
            var loadedAsset = loadedAssets[assetReference.AssetGUID];
            loadedAsset.instances++;

            if (loadedAsset.state == LoadedAssetState.Done)
            {
                callback(cast ? loadedAsset.loadedObject as T : loadedAsset.loadedComponent as T);
                return;
            }

            loadedAsset.onLoaded.Enqueue(() => { callback(cast ? loadedAsset.loadedObject as T : loadedAsset.loadedComponent as T); });
            return;
        }

        AsyncOperationHandle asyncOperationHandle = cast ? (AsyncOperationHandle)Addressables.LoadAssetAsync<T>(assetReference) : Addressables.LoadAssetAsync<GameObject>(assetReference);
        var loadedAssetInstance = new LoadedAsset(asyncOperationHandle);
        loadedAssets.Add(assetReference.AssetGUID, loadedAssetInstance);

        asyncOperationHandle.Completed += operation =>
        {
            var loadedObject = operation.Result as Object;

            if (loadedObject == null)
            {
                Debug.LogError($"Failed to load asset: {assetReference.AssetGUID}, type: {typeof(T)}");
                loadedAssets.Remove(assetReference.AssetGUID);
                currentLevelAssets.Remove(assetReference.AssetGUID);
                FailLoad(loadedAssetInstance, callback);
                return;
            }

            loadedAssetInstance.loadedObject = loadedObject;

            if (cast)
            {
                callback(loadedObject as T);
            }
            else if ((loadedObject as GameObject).TryGetComponent<T>(out var component))
            {
                loadedAssetInstance.loadedComponent = component as Component;
                callback(component);
            }
            else
            {
                Debug.LogError($"Failed to load asset: {assetReference.AssetGUID}, type: {typeof(T)}");
                loadedAssets.Remove(assetReference.AssetGUID);
                currentLevelAssets.Remove(assetReference.AssetGUID);
                FailLoad(loadedAssetInstance, callback);
                return;
            }

            loadedAssetInstance.state = LoadedAssetState.Done;

            while (loadedAssetInstance.onLoaded.Count > 0)
            {
                loadedAssetInstance.onLoaded.Dequeue().Invoke();
            }
        };
    }

    public static void UnloadAsset(string key, bool updateCurrentLevelAssets = true, bool updatePreviousLevelAssets = true)
    {
        if (string.IsNullOrEmpty(key))
        {
            Debug.LogError("Failed to unload asset: please provide a valid address");
            return;
        }

        if (updateCurrentLevelAssets && currentLevelAssets.Contains(key)) currentLevelAssets.Remove(key);
        if (updatePreviousLevelAssets && previousLevelAssets.Contains(key)) previousLevelAssets.Remove(key);

        // For an unknown key only the set memberships are removed; otherwise the handle is
        // released and the entry dropped, whatever the request count.
        if (!loadedAssets.TryGetValue(key, out var loadedAsset)) return;

        Addressables.Release(loadedAsset.asyncOperationHandle);
        loadedAssets.Remove(key);
    }

    public static void UnloadAsset(AssetReference assetReference, bool updateCurrentLevelAssets = true, bool updatePreviousLevelAssets = true)
    {
        if (assetReference == null)
        {
            Debug.LogError("Failed to unload asset: please provide a valid asset reference");
            return;
        }

        UnloadAsset(assetReference.AssetGUID, updateCurrentLevelAssets, updatePreviousLevelAssets);
    }

    public static void ReleaseAssetInstances(string key, int instances)
    {
        if (string.IsNullOrEmpty(key))
        {
            Debug.LogError("Failed to release asset requests: please provide a valid address");
            return;
        }

        if (!loadedAssets.ContainsKey(key)) return;

        // Example: three LoadAsset calls leave instances at 3. Releasing 2 leaves 1 and keeps the
        // asset; releasing 1 more reaches 0, which unloads it and also drops the key from both
        // level sets.
        loadedAssets[key].instances -= instances;

        if (loadedAssets[key].instances <= 0)
        {
            UnloadAsset(key);
        }
    }

    public static void ReleaseAssetInstances(AssetReference assetReference, int instances)
    {
        if (assetReference == null)
        {
            Debug.LogError("Failed to release asset requests: please provide a valid asset reference");
            return;
        }

        ReleaseAssetInstances(assetReference.AssetGUID, instances);
    }

    public static LoadedAssetState GetAssetState(AssetReference assetReference) => GetAssetState(assetReference.AssetGUID);

    public static LoadedAssetState GetAssetState(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            Debug.LogError("Failed to get asset state: please provide a valid address");
            return LoadedAssetState.None;
        }

        // Returns None for unknown or empty keys and Loading or Done for cached ones, since failed
        // loads are removed rather than marked.
        return loadedAssets.ContainsKey(key) ? loadedAssets[key].state : LoadedAssetState.None;
    }

    public static void UpdatePreviousLevelAssets()
    {
        // A copy is taken because currentLevelAssets is then cleared and refilled by the next
        // level's loads.
        previousLevelAssets = new HashSet<string>(currentLevelAssets);
        currentLevelAssets.Clear();
    }

    public static void UnloadUnusedAssets()
    {
        // Example: previous {A, B} with current {B, C} unloads only A. Passing false, false keeps
        // UnloadAsset from removing keys from previousLevelAssets while it is being enumerated;
        // the set is cleared afterwards instead.
        foreach (var address in previousLevelAssets)
        {
            if (currentLevelAssets.Contains(address)) continue;
            UnloadAsset(address, false, false);
        }

        previousLevelAssets.Clear();
    }

    private static void FailLoad<T>(LoadedAsset loadedAsset, Action<T> callback) where T : Object
    {
        // The failing caller is answered first, then the queued waiters, and the handle is
        // released last.
        callback(null);
        while (loadedAsset.onLoaded.Count > 0)
        {
            loadedAsset.onLoaded.Dequeue().Invoke();
        }

        Addressables.Release(loadedAsset.asyncOperationHandle);
    }

    /// <summary>
    /// Entry for one key; instances starts at 1 for the request that created it, and state stays
    /// Loading until a successful completion.
    /// </summary>
    private class LoadedAsset
    {
        public AsyncOperationHandle asyncOperationHandle;
        public Object loadedObject;
        public Component loadedComponent;
        public int instances;
        public LoadedAssetState state;
        public Queue<Action> onLoaded = new();

        public LoadedAsset(AsyncOperationHandle asyncOperationHandle)
        {
            this.asyncOperationHandle = asyncOperationHandle;
            instances = 1;
            state = LoadedAssetState.Loading;
        }
    }
}
