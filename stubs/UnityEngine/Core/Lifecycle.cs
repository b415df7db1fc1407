// Stand-in for the engine's object bookkeeping: which objects live, Unity's message lifecycle on activation, and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> Assets = new List<ScriptableObject>();
        static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly HashSet<Object> doomed = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        /// <summary>Set while Instantiate builds a clone, so Awake waits until all its fields are copied.</summary>
        internal static int suspendMessages;

        internal static void Register(GameObject gameObject)
        {
            Host.EnsureContext();
            GameObjects.Add(gameObject);
        }

        internal static Component Attach(GameObject gameObject, Type type, bool sendMessages)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = gameObject;
            gameObject.components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Behaviours.Add(behaviour);
                if (sendMessages && suspendMessages == 0 && gameObject.activeInHierarchy) Activate(behaviour);
            }
            return component;
        }

        internal static Transform ReplaceTransform(GameObject gameObject, Type type)
        {
            var old = gameObject.transform;
            if (type.IsInstanceOfType(old)) return old;
            var replacement = (Transform)Activator.CreateInstance(type, true);
            replacement.owner = gameObject;
            replacement.localPosition = old.localPosition;
            replacement.localRotation = old.localRotation;
            replacement.localScale = old.localScale;
            replacement.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = replacement;
            foreach (var child in old.children)
            {
                child.parentTransform = replacement;
                replacement.children.Add(child);
            }
            gameObject.components[0] = replacement;
            old.destroyed = true;
            return replacement;
        }

        /// <summary>Awake (once), then OnEnable when the behaviour is enabled; Start follows before its first Update.</summary>
        internal static void Activate(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Messages.Send(behaviour, "Awake");
                if (behaviour.destroyed || !behaviour.gameObject.activeInHierarchy) return;
            }
            if (behaviour.enabled && !behaviour.onEnableCalled)
            {
                behaviour.onEnableCalled = true;
                Messages.Send(behaviour, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour behaviour)
        {
            if (!behaviour.onEnableCalled) return;
            behaviour.onEnableCalled = false;
            Messages.Send(behaviour, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mono) || mono.owner == null || !mono.owner.activeInHierarchy || !mono.awoken) return;
            if (mono.enabled) Activate(mono);
            else Deactivate(mono);
        }

        static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToArray())
                foreach (var gameObject in Tree(child.gameObject))
                    yield return gameObject;
        }

        internal static List<(GameObject, bool)> ActiveStates(GameObject root)
            => Tree(root).Select(g => (g, g.activeInHierarchy)).ToList();

        /// <summary>Sends OnEnable/OnDisable (and a first Awake) to the objects whose activeInHierarchy changed.</summary>
        internal static void ApplyActiveChanges(List<(GameObject gameObject, bool wasActive)> before)
        {
            if (suspendMessages > 0) return;
            foreach (var (gameObject, wasActive) in before)
            {
                var isActive = gameObject.activeInHierarchy;
                if (isActive == wasActive) continue;
                foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (gameObject.activeInHierarchy != isActive) break;
                    if (isActive) Activate(behaviour);
                    else
                    {
                        Deactivate(behaviour);
                        Coroutines.StopAll(behaviour);
                    }
                }
            }
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target == null) return;
            pendingDestroys.Add((target, Time.time + delay));
            if (delay <= 0f) doomed.Add(target);
        }

        /// <summary>Destroy without delay was called on the behaviour or an object above it: it gets no more Start or updates before it goes.</summary>
        internal static bool Doomed(MonoBehaviour behaviour)
        {
            if (doomed.Count == 0) return false;
            if (doomed.Contains(behaviour)) return true;
            for (var t = behaviour.transform; t != null; t = t.parent)
                if (doomed.Contains(t.gameObject)) return true;
            return false;
        }

        /// <summary>Runs at the end of each frame: destroys what Destroy queued for this frame or earlier.</summary>
        internal static void ProcessDestroys()
        {
            var due = pendingDestroys.Where(p => p.time <= Time.time).ToList();
            pendingDestroys.RemoveAll(p => p.time <= Time.time);
            foreach (var (target, _) in due)
            {
                doomed.Remove(target);
                DestroyNow(target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null) return;
            switch (target)
            {
                case GameObject gameObject:
                    var tree = Tree(gameObject).ToList();
                    foreach (var g in tree)
                        foreach (var behaviour in g.components.OfType<MonoBehaviour>().ToArray())
                            if (g.activeInHierarchy) Deactivate(behaviour);
                    gameObject.transform.parentTransform?.children.Remove(gameObject.transform);
                    foreach (var g in tree)
                    {
                        foreach (var component in g.components.ToArray()) DestroyComponent(component, false);
                        g.destroyed = true;
                        GameObjects.Remove(g);
                    }
                    break;
                case Transform transform:
                    Debug.LogError("Can't destroy Transform component. Destroy the GameObject instead.");
                    break;
                // The component is removed even when another component on the object requires it
                // through RequireComponent. Unity refuses that removal and logs an error.
                case Component component:
                    DestroyComponent(component, true);
                    component.owner.components.Remove(component);
                    break;
                case ScriptableObject asset:
                    Messages.Send(asset, "OnDisable");
                    Messages.Send(asset, "OnDestroy");
                    asset.destroyed = true;
                    Assets.Remove(asset);
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component component, bool disable)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (disable) Deactivate(behaviour);
                Coroutines.StopAll(behaviour);
                Invocations.Cancel(behaviour, null);
                if (behaviour.awoken) Messages.Send(behaviour, "OnDestroy");
                Behaviours.Remove(behaviour);
            }
            component.destroyed = true;
        }

        /// <summary>
        /// A child object moves its whole tree from the root into the DontDestroyOnLoad scene here.
        /// Unity accepts only root objects, or components on them, and logs a warning for others.
        /// </summary>
        internal static void DontDestroyOnLoad(Object target)
        {
            var gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject == null) return;
            foreach (var g in Tree(gameObject.transform.root.gameObject)) g.ownerScene = SceneManager.DontDestroyOnLoadScene;
        }

        internal static IEnumerable<Component> InChildren(GameObject root, Type type, bool includeInactive)
            => Tree(root).Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c) && !c.destroyed);

        internal static IEnumerable<Component> InParent(GameObject start, Type type, bool includeInactive)
        {
            for (var t = start.transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var component in t.gameObject.components)
                        if (type.IsInstanceOfType(component) && !component.destroyed)
                            yield return component;
        }

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject) || type.IsSubclassOf(typeof(GameObject)))
                return GameObjects.Where(g => includeInactive || g.activeInHierarchy).ToArray();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return Assets.Where(type.IsInstanceOfType).ToArray();
            return GameObjects.Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
        }

        /// <summary>Destroys every object at once: the host's way to start over (tests).</summary>
        internal static void DestroyAll()
        {
            foreach (var gameObject in GameObjects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(gameObject);
            foreach (var asset in Assets.ToArray()) DestroyNow(asset);
            pendingDestroys.Clear();
            doomed.Clear();
        }
    }
}
