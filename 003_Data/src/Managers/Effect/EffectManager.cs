using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Managers.Effect
{
    /// <summary>
    /// Spawns, plays, stops and destroys effects.
    /// Spawn makes a copy of each effect object and places it by its settings (under the effect
    /// holder when no parent is given). After the effect's delay it is switched on, its particle
    /// systems start, and onStart is raised. It is destroyed (raising onEnd) after the effect's
    /// duration, or when it has none and its settings auto-release, after its particle systems have
    /// run their own duration; otherwise it stays until it is destroyed by its key or by DestroyAll.
    /// Play and Stop act on the effect object itself, for effects that are placed in the scene.
    /// Timing follows the game's time scale, sped up by the settings' simulation speed.
    /// </summary>
    public static class EffectManager
    {
        private static Transform holder;
        private static EffectRunner runner;
        private static readonly List<SpawnedEffect> spawned = new List<SpawnedEffect>();
        private static readonly Dictionary<GameObject, Coroutine> pendingPlays = new Dictionary<GameObject, Coroutine>();
        private static readonly HashSet<GameObject> playing = new HashSet<GameObject>();
        private static readonly EffectSettings defaultSettings = new EffectSettings();

        /// <summary>
        /// Sets the transform that spawned effects go under. Effects of the previous holder are
        /// destroyed first.
        /// </summary>
        public static void Initialize(Transform effectHolder)
        {
            DestroyAll();
            holder = effectHolder;
            runner = null;
        }

        #region Spawn
        public static void Spawn(EffectBuilder builder)
        {
            if (builder == null)
            {
                return;
            }

            // Copies that waited for their key and were destroyed with their parent are dropped.
            spawned.RemoveAll(record => record.Created && record.Instance == null);

            foreach (Effect effect in builder.Effects)
            {
                if (effect.effect == null)
                {
                    continue;
                }

                EffectSettings settings = builder.Settings ?? effect.settings ?? defaultSettings;
                SpawnedEffect record = new SpawnedEffect(effect, settings, builder.Key);
                spawned.Add(record);
                record.Routine = Runner.StartCoroutine(RunSpawned(record));
            }
        }

        private static IEnumerator RunSpawned(SpawnedEffect record)
        {
            float speed = SimulationSpeed(record.Settings);

            if (record.Effect.delay > 0f)
            {
                yield return new WaitForSeconds(record.Effect.delay / speed);
            }

            if (!CreateInstance(record))
            {
                // The parent it should attach to is gone.
                spawned.Remove(record);
                yield break;
            }

            record.Effect.events.onStart?.Invoke();

            float lifetime = Lifetime(record);
            if (lifetime < 0f)
            {
                yield break;
            }

            yield return new WaitForSeconds(lifetime / speed);
            Release(record, false);
        }

        private static bool CreateInstance(SpawnedEffect record)
        {
            EffectSettings settings = record.Settings;
            GameObject instance;

            if (settings.AttachToParent)
            {
                if (settings.Parent == null)
                {
                    return false;
                }

                instance = Object.Instantiate(record.Effect.effect, settings.Parent);
                instance.transform.localPosition = Vector3.zero;
                instance.transform.localRotation = Quaternion.identity;
            }
            else
            {
                Transform parent = settings.Parent != null ? settings.Parent : Holder;
                instance = Object.Instantiate(record.Effect.effect, settings.Position, settings.Rotation, parent);
            }

            if (settings.Scale != Vector3.zero)
            {
                instance.transform.localScale = settings.Scale;
            }

            // A copy of a switched-off template starts switched off, so it is switched on here.
            instance.SetActive(true);

            if (settings.PlayOnAwake)
            {
                foreach (ParticleSystem system in instance.GetComponentsInChildren<ParticleSystem>())
                {
                    system.Play(false);
                }
            }

            record.Instance = instance;
            record.Created = true;
            return true;
        }

        /// <summary>
        /// Seconds until the copy is released, before the simulation speed applies; -1 keeps it until
        /// it is destroyed by key. The longest particle system decides when the effect has no
        /// duration of its own.
        /// </summary>
        private static float Lifetime(SpawnedEffect record)
        {
            if (record.Effect.duration > 0f)
            {
                return record.Effect.duration;
            }

            if (!record.Settings.AutoRelease)
            {
                return -1f;
            }

            ParticleSystem[] systems = record.Instance.GetComponentsInChildren<ParticleSystem>(true);
            if (systems.Length == 0)
            {
                // Nothing tells how long the effect lasts.
                return -1f;
            }

            float longest = 0f;
            foreach (ParticleSystem system in systems)
            {
                longest = Mathf.Max(longest, system.main.duration);
            }

            return longest;
        }

        /// <summary>
        /// A missing or non-positive speed counts as normal speed.
        /// </summary>
        private static float SimulationSpeed(EffectSettings settings)
        {
            float? speed = settings.ModuleSettings.SimulationSpeed;
            return speed.HasValue && speed.Value > 0f ? speed.Value : 1f;
        }

        /// <summary>
        /// Destroys the copy and raises onEnd if it had started. stopRoutine is false when the
        /// effect's own routine releases it.
        /// </summary>
        private static void Release(SpawnedEffect record, bool stopRoutine)
        {
            if (record.Released)
            {
                return;
            }

            record.Released = true;
            spawned.Remove(record);

            if (stopRoutine && record.Routine != null && runner != null)
            {
                runner.StopCoroutine(record.Routine);
            }

            if (record.Created)
            {
                if (record.Instance != null)
                {
                    Object.Destroy(record.Instance);
                }

                record.Effect.events.onEnd?.Invoke();
            }
        }
        #endregion

        #region Play / Stop
        public static void Play(IEnumerable<Effect> effects)
        {
            if (effects == null)
            {
                return;
            }

            foreach (Effect effect in effects)
            {
                Play(effect);
            }
        }

        /// <summary>
        /// Plays the effect object in place after its delay: switches it on, starts its particle
        /// systems and raises onStart. With a duration it stops by itself once that has passed.
        /// Playing it again restarts it.
        /// </summary>
        public static void Play(Effect effect)
        {
            GameObject target = effect.effect;
            if (target == null)
            {
                return;
            }

            CancelPendingPlay(target);
            pendingPlays[target] = Runner.StartCoroutine(RunPlay(effect));
        }

        private static IEnumerator RunPlay(Effect effect)
        {
            GameObject target = effect.effect;

            if (effect.delay > 0f)
            {
                yield return new WaitForSeconds(effect.delay);
            }

            if (target == null)
            {
                pendingPlays.Remove(target);
                yield break;
            }

            target.SetActive(true);
            foreach (ParticleSystem system in target.GetComponentsInChildren<ParticleSystem>())
            {
                system.Play(false);
            }

            playing.Add(target);
            effect.events.onStart?.Invoke();

            if (effect.duration <= 0f)
            {
                pendingPlays.Remove(target);
                yield break;
            }

            yield return new WaitForSeconds(effect.duration);
            pendingPlays.Remove(target);
            StopNow(effect);
        }

        public static void Stop(IEnumerable<Effect> effects)
        {
            if (effects == null)
            {
                return;
            }

            foreach (Effect effect in effects)
            {
                Stop(effect);
            }
        }

        /// <summary>
        /// Cancels a pending play and stops the effect's particle systems, letting their particles
        /// fade. An effect object without particle systems is switched off instead. onEnd is raised
        /// only if the effect was playing.
        /// </summary>
        public static void Stop(Effect effect)
        {
            if (effect.effect == null)
            {
                return;
            }

            CancelPendingPlay(effect.effect);
            StopNow(effect);
        }

        private static void StopNow(Effect effect)
        {
            GameObject target = effect.effect;
            if (target == null)
            {
                return;
            }

            ParticleSystem[] systems = target.GetComponentsInChildren<ParticleSystem>(true);
            if (systems.Length == 0)
            {
                target.SetActive(false);
            }

            foreach (ParticleSystem system in systems)
            {
                system.Stop(false);
            }

            if (playing.Remove(target))
            {
                effect.events.onEnd?.Invoke();
            }
        }

        private static void CancelPendingPlay(GameObject target)
        {
            if (pendingPlays.TryGetValue(target, out Coroutine routine))
            {
                pendingPlays.Remove(target);
                if (runner != null && routine != null)
                {
                    runner.StopCoroutine(routine);
                }
            }
        }
        #endregion

        #region Destroy
        /// <summary>
        /// Destroys every spawned copy kept under the key, including those still waiting for their
        /// delay.
        /// </summary>
        public static void Destroy(string key)
        {
            if (key == null)
            {
                return;
            }

            for (int i = spawned.Count - 1; i >= 0; i--)
            {
                if (i < spawned.Count && spawned[i].Key == key)
                {
                    Release(spawned[i], true);
                }
            }
        }

        /// <summary>
        /// Destroys every spawned copy and cancels pending plays. Effect objects placed in the scene
        /// are left as they are.
        /// </summary>
        public static void DestroyAll()
        {
            for (int i = spawned.Count - 1; i >= 0; i--)
            {
                if (i < spawned.Count)
                {
                    Release(spawned[i], true);
                }
            }

            spawned.Clear();

            foreach (Coroutine routine in pendingPlays.Values)
            {
                if (runner != null && routine != null)
                {
                    runner.StopCoroutine(routine);
                }
            }

            pendingPlays.Clear();
            playing.Clear();
        }
        #endregion

        #region Holder
        /// <summary>
        /// Without Initialize, a holder object is made on first use.
        /// </summary>
        private static Transform Holder
        {
            get
            {
                if (holder == null)
                {
                    holder = new GameObject("Effects").transform;
                }

                return holder;
            }
        }

        /// <summary>
        /// The holder's component that runs the effects' timing.
        /// </summary>
        private static EffectRunner Runner
        {
            get
            {
                if (runner == null)
                {
                    runner = Holder.GetComponent<EffectRunner>();
                }

                if (runner == null)
                {
                    runner = Holder.gameObject.AddComponent<EffectRunner>();
                }

                return runner;
            }
        }

        private sealed class EffectRunner : MonoBehaviour
        {
        }

        private sealed class SpawnedEffect
        {
            public readonly Effect Effect;
            public readonly EffectSettings Settings;
            public readonly string Key;
            public GameObject Instance;
            public Coroutine Routine;
            public bool Created;
            public bool Released;

            public SpawnedEffect(Effect effect, EffectSettings settings, string key)
            {
                Effect = effect;
                Settings = settings;
                Key = key;
            }
        }
        #endregion
    }
}
