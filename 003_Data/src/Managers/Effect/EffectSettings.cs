using System;
using UnityEngine;

namespace Managers.Effect
{
    /// <summary>
    /// Where and how a spawned effect appears. Given a position and rotation, the effect is placed
    /// there in world space, under Parent or under the effect holder. Given a transform, it is
    /// attached to that transform and follows it. A zero Scale keeps the effect's own scale.
    /// </summary>
    [Serializable]
    public class EffectSettings
    {
        [SerializeField] private Vector3 position;
        [SerializeField] private Quaternion rotation = Quaternion.identity;
        [SerializeField] private Vector3 scale;
        [SerializeField] private Transform parent;
        [SerializeField] private bool attachToParent;
        [SerializeField] private bool playOnAwake = true;
        [SerializeField] private bool autoRelease = true;
        [NonSerialized] private EffectModuleSettings moduleSettings;

        public Vector3 Position => position;
        /// <summary>
        /// An unset (all zero) rotation reads as no rotation.
        /// </summary>
        public Quaternion Rotation => rotation.x == 0f && rotation.y == 0f && rotation.z == 0f && rotation.w == 0f ? Quaternion.identity : rotation;
        public Vector3 Scale => scale;
        public Transform Parent => parent;
        /// <summary>
        /// True when the effect sits at the parent's origin and moves with it.
        /// </summary>
        public bool AttachToParent => attachToParent;
        /// <summary>
        /// True: the manager starts the effect's particle systems as soon as it appears. False: the
        /// effect object is only switched on, and starts by its own means.
        /// </summary>
        public bool PlayOnAwake => playOnAwake;
        /// <summary>
        /// True: the effect is destroyed once its particle systems have run their duration, when
        /// the Effect itself gives no duration. False: without a duration it stays until it is
        /// destroyed by its key or by DestroyAll.
        /// </summary>
        public bool AutoRelease => autoRelease;
        public EffectModuleSettings ModuleSettings => moduleSettings;

        public EffectSettings()
        {
        }

        public EffectSettings(Vector3 position, Quaternion rotation, Vector3 scale = default, Transform parent = null,
            EffectModuleSettings moduleSettings = default, bool playOnAwake = true, bool autoRelease = true)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
            this.parent = parent;
            this.moduleSettings = moduleSettings;
            this.playOnAwake = playOnAwake;
            this.autoRelease = autoRelease;
            attachToParent = false;
        }

        /// <summary>
        /// Attaches the effect to the target: it appears at the target's origin and follows it.
        /// </summary>
        public EffectSettings(Transform target, EffectModuleSettings moduleSettings = default, bool playOnAwake = true,
            bool autoRelease = true)
        {
            parent = target;
            rotation = Quaternion.identity;
            this.moduleSettings = moduleSettings;
            this.playOnAwake = playOnAwake;
            this.autoRelease = autoRelease;
            attachToParent = target != null;
        }
    }
}
