/*
 * Abstract base for effect assets, whose asset name serves as the Id. Unless a subclass overrides
 * them, the value is Flat zero and CreateEntity builds a plain EffectEntity. Every record carries
 * an optional lifetime and a lifetime type.
 */
using Data.Repositories.EffectRepository.Effects.Entities;
using UnityEngine;

namespace Data.Repositories.EffectRepository.Effects.Records
{
    public abstract class EffectRecord : ScriptableObject
    {
        public string Id => name;
        public virtual string Type { get; } = nameof(EffectRecord);
        
        public virtual Core.ValueType ValueType => Core.ValueType.Flat;
        public virtual float Value => 0;
        
        [field: SerializeField] public Optional<float> LifeTime { get; private set; }
        [field: SerializeField] public LifeTimeType LifeTimeType { get; private set; }

        public virtual EffectEntity CreateEntity() => new (this);
    }
}
