// Stand-in for UnityEngine.SceneManagement and AsyncOperation: scenes are built by what the host registered under their name, on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;

        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public int priority { get; set; }
        /// <summary>
        /// This flag is stored but never read here, so a load still completes on the next frame
        /// when it is false; in Unity, false holds a scene load at progress 0.9 until it is set
        /// back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            // A handler added after Complete has run is never called in this stub; Unity calls a
            // handler added to an already finished operation at once.
            add => onCompleted += value;
            remove => onCompleted -= value;
        }

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            onCompleted?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;

        public string name => SceneManager.Info(this)?.name;
        /// <summary>
        /// The path is just the name here; in Unity it is the scene's asset path, such as one under
        /// Assets ending in .unity.
        /// </summary>
        public string path => name;
        public int buildIndex => SceneManager.Info(this)?.buildIndex ?? -1;
        public bool isLoaded => SceneManager.Info(this)?.loaded ?? false;
        public bool IsValid() => SceneManager.Info(this) != null;
        public int rootCount => GetRootGameObjects().Length;

        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return Lifecycle.GameObjects.Where(g => g.transform.parent == null && g.ownerScene == self).ToArray();
        }

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene other && Equals(other);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo
        {
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> buildOrder = new List<string>();
        static int lastHandle;
        static Scene active;

        internal static readonly Scene DontDestroyOnLoadScene = new Scene { handle = -1 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => scenes.Count(s => s.Key > 0 && s.Value.loaded);

        internal static SceneInfo Info(Scene scene) => scenes.TryGetValue(scene.handle, out var info) ? info : null;

        /// <summary>The host's part: what loading the scene of this name creates (its objects, built in the active scene).</summary>
        public static void Register(string sceneName, Action build)
        {
            builders[sceneName] = build;
            if (!buildOrder.Contains(sceneName)) buildOrder.Add(sceneName);
        }

        internal static bool IsRegistered(string sceneName) => builders.ContainsKey(sceneName);

        public static Scene GetActiveScene()
        {
            if (active.handle == 0) active = Create("Untitled", true);
            return active;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var previous = active;
            active = scene;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        /// <summary>
        /// Unloaded scenes keep their entry here, so this can return a scene whose isLoaded is
        /// false; Unity searches only loaded scenes.
        /// </summary>
        public static Scene GetSceneByName(string name)
            => scenes.Where(s => s.Key > 0 && s.Value.name == name).Select(s => new Scene { handle = s.Key }).FirstOrDefault();

        public static Scene GetSceneAt(int index)
            => scenes.Where(s => s.Key > 0 && s.Value.loaded).Select(s => new Scene { handle = s.Key }).ElementAt(index);

        static Scene Create(string name, bool loaded)
        {
            var scene = new Scene { handle = ++lastHandle };
            scenes[scene.handle] = new SceneInfo { name = name, buildIndex = buildOrder.IndexOf(name), loaded = loaded };
            return scene;
        }

        /// <summary>
        /// This stub loads at once and throws ArgumentException for an unregistered name; Unity's
        /// LoadScene finishes on the next frame and only logs an error for a scene not in the build
        /// settings.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var operation = new AsyncOperation();
            Host.NextFrame(() =>
            {
                Load(sceneName, mode);
                operation.Complete();
            });
            return operation;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
            => LoadSceneAsync(buildOrder.ElementAtOrDefault(sceneBuildIndex) ?? "", mode);

        internal static Scene Load(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out var build)) throw new ArgumentException($"Scene '{sceneName}' is not registered");
            if (mode == LoadSceneMode.Single)
                foreach (var loaded in scenes.Where(s => s.Key > 0 && s.Value.loaded).Select(s => new Scene { handle = s.Key }).ToArray())
                    Unload(loaded);
            var scene = Create(sceneName, true);
            var previous = active;
            active = scene;
            build();
            if (mode == LoadSceneMode.Additive) active = previous.IsValid() && previous.isLoaded ? previous : scene;
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) return null;
            var operation = new AsyncOperation();
            Host.NextFrame(() =>
            {
                Unload(scene);
                operation.Complete();
            });
            return operation;
        }

        static void Unload(Scene scene)
        {
            foreach (var root in scene.GetRootGameObjects()) Lifecycle.DestroyNow(root);
            scenes[scene.handle].loaded = false;
            if (active == scene) active = scenes.Where(s => s.Key > 0 && s.Value.loaded).Select(s => new Scene { handle = s.Key }).FirstOrDefault();
            sceneUnloaded?.Invoke(scene);
        }

        internal static void Reset()
        {
            scenes.Clear();
            active = default;
        }
    }
}
