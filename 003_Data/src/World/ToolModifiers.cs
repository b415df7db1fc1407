using System.Collections.Generic;
using System.Linq;
using Managers.Effect;

namespace World
{
    /// <summary>
    /// Extras that boosters add to one tool instance, keyed by the booster's id so a booster adds
    /// its entry only once.
    /// </summary>
    public class ToolModifiers
    {
        /// <summary>
        /// Hit effects per booster id, spawned on every hit in addition to the tool's own.
        /// </summary>
        public Dictionary<string, Effect[]> HitVFX { get; } = new Dictionary<string, Effect[]>();

        /// <summary>
        /// Every booster's hit effects in one array, e.g. two boosters with 1 and 2 effects give 3.
        /// </summary>
        public Effect[] AllHitVFX => HitVFX.Values
            .Where(effects => effects != null)
            .SelectMany(effects => effects)
            .ToArray();
    }
}
