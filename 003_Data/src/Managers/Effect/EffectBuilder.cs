using System.Collections.Generic;
using System.Linq;

namespace Managers.Effect
{
    /// <summary>
    /// What EffectManager.Spawn creates: a set of effects, the settings they appear with, and an
    /// optional key under which they can be destroyed together. Without settings, each effect uses
    /// its own serialized settings.
    /// </summary>
    public class EffectBuilder
    {
        /// <summary>
        /// A copy of the effects given, so later changes to the caller's collection don't matter.
        /// </summary>
        public IReadOnlyList<Effect> Effects { get; }
        /// <summary>
        /// Null when the effects are not kept under a key.
        /// </summary>
        public string Key { get; }
        /// <summary>
        /// Null when each effect uses its own settings.
        /// </summary>
        public EffectSettings Settings { get; }

        public EffectBuilder(IEnumerable<Effect> effects, EffectSettings settings)
            : this(effects, null, settings)
        {
        }

        public EffectBuilder(Effect effect, EffectSettings settings)
            : this(new[] { effect }, null, settings)
        {
        }

        public EffectBuilder(IEnumerable<Effect> effects, string key, EffectSettings settings = null)
        {
            Effects = effects != null ? effects.ToArray() : new Effect[0];
            Key = key;
            Settings = settings;
        }
    }
}
