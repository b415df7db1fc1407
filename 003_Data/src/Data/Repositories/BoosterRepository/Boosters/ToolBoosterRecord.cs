/*
 * Asset-menu booster record for a tool type, holding hit VFX and attribute modifiers, that creates
 * ToolBoosterEntity instances.
 */
using System.Collections.Generic;
using Data.Repositories.BoosterRepository.Entities;
using Managers.Effect;
using Pawns.Attributes;
using UnityEngine;

namespace Data.Repositories.BoosterRepository.Boosters
{
    [CreateAssetMenu(fileName = "ToolBooster", menuName = "Records/Boosters/Tool")]
    public class ToolBoosterRecord : BoosterRecord
    {
        [field: SerializeField] public ToolType ToolType { get; private set; }
        [field: SerializeField] public Effect[] HitVFX { get; private set; }
        [field: SerializeField] public AttributeModifier[] AttributeModifiers { get; private set; }

        public override BoosterEntity CreateEntity()
        {
            return new ToolBoosterEntity(this);
        }

        protected override List<int> GetValues()
        {
            // Contributes no values; each call returns a new empty list.
            return new List<int>();
        }
    }
}
