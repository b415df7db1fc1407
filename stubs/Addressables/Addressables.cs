// Stand-in for UnityEngine.AddressableAssets.Addressables: loads what the host registered under a key, completing on a later frame; an unknown key fails.
using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator { }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>Raised (as the failed operation's exception) for a key nothing was registered under.</summary>
    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public InvalidKeyException(object key, Type type) : base($"No asset of type {type.Name} is registered under key '{key}'") { Key = key; }
    }

    public static class Addressables
    {
        static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();
        static readonly Dictionary<object, string> sceneNames = new Dictionary<object, string>();

        sealed class Locator : IResourceLocator
        {
            public readonly object[] keys;
            public Locator(IEnumerable<object> keys) { this.keys = new List<object>(keys).ToArray(); }
        }

        /// <summary>An AssetReference is looked up by its GUID, as Addressables does with its RuntimeKey.</summary>
        static object Key(object key) => key is AssetReference reference ? reference.RuntimeKey : key;

        /// <summary>The host's part: what loading this key (an address or an AssetReference's GUID) gives.</summary>
        public static void Register(object key, Object asset) => assets[Key(key)] = asset;

        /// <summary>The host's part: the SceneManager scene that loading this key as a scene builds; by default the key itself is the scene name.</summary>
        public static void RegisterScene(object key, string sceneName) => sceneNames[Key(key)] = sceneName;

        /// <summary>Runs the work on the next frame; its exception fails the operation, which is logged as Addressables does.</summary>
        static HandleOperation Later(Func<object> work)
        {
            var operation = new HandleOperation();
            Host.NextFrame(() =>
            {
                object result;
                try
                {
                    result = work();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    operation.Fail(exception);
                    return;
                }
                operation.Succeed(result);
            });
            return operation;
        }

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
            => new AsyncOperationHandle<IResourceLocator>(Later(() => new Locator(assets.Keys)));

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var lookup = Key(key);
            return new AsyncOperationHandle<TObject>(Later(() =>
            {
                if (lookup != null && assets.TryGetValue(lookup, out var asset) && asset is TObject) return asset;
                throw new InvalidKeyException(lookup, typeof(TObject));
            }));
        }

        /// <summary>Only registered assets have dependencies to download; there is nothing to fetch, so it succeeds on the next frame.</summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            var lookup = Key(key);
            var operation = Later(() =>
            {
                if (lookup == null || !assets.ContainsKey(lookup) && !(lookup is string name && SceneManager.IsRegistered(name))) throw new InvalidKeyException(lookup, typeof(Object));
                return null;
            });
            var handle = new AsyncOperationHandle(operation);
            if (autoReleaseHandle) handle.Completed += done => Release(done);
            return handle;
        }

        /// <summary>Builds the scene the host registered with SceneManager on the next frame; the instance activates at once or when ActivateAsync is called.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            var lookup = Key(key);
            var sceneName = lookup != null && sceneNames.TryGetValue(lookup, out var mapped) ? mapped : lookup as string;
            return new AsyncOperationHandle<SceneInstance>(Later(() =>
            {
                if (sceneName == null || !SceneManager.IsRegistered(sceneName)) throw new InvalidKeyException(lookup, typeof(SceneInstance));
                return new SceneInstance(SceneManager.Load(sceneName, loadMode), activateOnLoad);
            }));
        }

        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.op != null) handle.op.released = true;
        }
    }
}
