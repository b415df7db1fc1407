// Stand-in for UnityEngine.Animator (engine animation): keeps its parameters by name hash and the state each layer was told to play; there is no controller, so nothing changes state by itself.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public class Motion : Object
    {
    }

    public class AnimationClip : Motion
    {
    }

    public struct AnimatorClipInfo
    {
        readonly AnimationClip animationClip;

        internal AnimatorClipInfo(AnimationClip clip) => animationClip = clip;

        public AnimationClip clip => animationClip;
    }

    public struct AnimatorStateInfo
    {
        internal int fullHash, shortHash, tagHash;
        internal float time;

        public int fullPathHash => fullHash;
        /// <summary>Loops count in the integer part: 1.5 is halfway through the second loop.</summary>
        public float normalizedTime => time;

        public bool IsName(string name)
        {
            var hash = Animator.StringToHash(name);
            return hash == fullHash || hash == shortHash;
        }

        public bool IsTag(string tag) => Animator.StringToHash(tag) == tagHash;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        /// <summary>Runtime state; not serialized, so a clone starts with no parameters and no states.</summary>
        class Runtime
        {
            public readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
            public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
            public readonly Dictionary<int, int> ints = new Dictionary<int, int>();
            public readonly Dictionary<int, AnimatorStateInfo> layers = new Dictionary<int, AnimatorStateInfo>();
        }

        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly List<Animator> playing = new List<Animator>();
        static readonly AnimatorClipInfo[] noClips = new AnimatorClipInfo[0];
        static bool hooked;

        Runtime runtime;
        Runtime State => runtime ??= new Runtime();

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }

        /// <summary>A stable 32-bit hash of the name (FNV-1a over its characters).</summary>
        public static int StringToHash(string name)
        {
            if (name == null) return 0;
            var hash = 2166136261u;
            foreach (var c in name)
            {
                hash ^= c;
                hash *= 16777619u;
            }
            var result = (int)hash;
            lock (names) names[result] = name;
            return result;
        }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => State.bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => State.bools.TryGetValue(id, out var value) && value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => State.floats[id] = value;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => State.ints[id] = value;
        /// <summary>A trigger is a bool that stays set until ResetTrigger (no state machine consumes it).</summary>
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => State.bools[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => State.bools[id] = false;

        /// <summary>The state this layer was last told to play (an empty state before that).</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => State.layers.TryGetValue(layerIndex, out var info) ? info : default;
        /// <summary>Without transitions there is no next state.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        /// <summary>States have no clips without a controller.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => noClips;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => Play(StringToHash(stateName), layer, normalizedTime);

        /// <summary>Enters the state on the layer (layer -1: the first); negative infinity keeps the time of a state already playing, else starts at 0.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (layer < 0) layer = 0;
            var layers = State.layers;
            layers.TryGetValue(layer, out var current);
            var info = new AnimatorStateInfo { fullHash = stateNameHash, shortHash = ShortHash(stateNameHash), tagHash = StringToHash("") };
            if (!float.IsNegativeInfinity(normalizedTime)) info.time = normalizedTime;
            else if (current.fullHash == stateNameHash) info.time = current.time;
            layers[layer] = info;
            if (!hooked)
            {
                hooked = true;
                Host.OnUpdate += () => AdvanceAll(false);
                Host.OnFixedUpdate += () => AdvanceAll(true);
            }
            if (!playing.Contains(this)) playing.Add(this);
        }

        /// <summary>Moves the states on by deltaTime seconds times speed; a state lasts one second, having no clip.</summary>
        public void Update(float deltaTime)
        {
            var layers = State.layers;
            foreach (var layer in new List<int>(layers.Keys))
            {
                var info = layers[layer];
                info.time += deltaTime * speed;
                layers[layer] = info;
            }
        }

        static int ShortHash(int fullHash)
        {
            string name;
            lock (names) names.TryGetValue(fullHash, out name);
            var dot = name?.LastIndexOf('.') ?? -1;
            return dot < 0 ? fullHash : StringToHash(name.Substring(dot + 1));
        }

        static void AdvanceAll(bool fixedStep)
        {
            playing.RemoveAll(a => a == null);
            foreach (var animator in playing.ToArray())
            {
                if (!animator.isActiveAndEnabled || (animator.updateMode == AnimatorUpdateMode.AnimatePhysics) != fixedStep) continue;
                animator.Update(fixedStep ? Time.fixedDeltaTime : animator.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }
    }
}
