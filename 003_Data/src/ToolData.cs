/*
 * Asset describing one tool: prefab references, type, hand, level, sprites, hit effects, attribute
 * modifiers and swoosh color. Setup can override the configured level at runtime, and Level
 * returns the override whenever it is positive. The prefab and the sprite asset are loaded through
 * AssetManager, which hands the result to a callback. ToolStatsLevelData is a separate per-level
 * block of damage and knockback ranges plus a health buff.
 */
using System;
using System.Linq;
using Data;
using Data.Repositories;
using Data.Repositories.EffectRepository.Effects.Records;
using Managers.Effect;
using Pawns.Attributes;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(fileName = "Tool", menuName = "Data/Items/Tool", order = 0)]
public class ToolData : ScriptableObject
{
    [SerializeField] AssetReference _toolPrefabReference;
    [SerializeField] AssetReference _toolPickupReference;

    [SerializeField] ToolType type;
    [SerializeField] RefineryType refineryType;
    [SerializeField] Hand hand = Hand.Right;

    [SerializeField] int level;
    [SerializeField] int actionAnimationId = 1;

    [SerializeField] AssetReferenceT<Sprite> spriteReference;
    [SerializeField] AssetReferenceT<Sprite> offerSpriteReference;
    [SerializeField] AssetReferenceT<TMP_SpriteAsset> spriteAssetReference;

    [SerializeField] Effect[] hitVFX = Array.Empty<Effect>();
    [SerializeField] EffectRecord[] hitEffects = Array.Empty<EffectRecord>();
    [SerializeField] EffectRecord[] effects = Array.Empty<EffectRecord>();

    [SerializeField] bool isPlayerTool;
    [SerializeField] bool isSkin;

    [SerializeField] ToolAttributeModifier[] attributeModifiers = Array.Empty<ToolAttributeModifier>();

    [SerializeField] Color swooshColor = Color.white;
    
    /// <summary>
    /// Not serialized, so the override is not saved with the asset, and zero means no override.
    /// </summary>
    int _levelOverride = 0;
    
    public ToolType Type => type;
    public RefineryType RefineryType => refineryType;

    public Hand Hand => hand;
    /// <summary>
    /// With level 3, Setup(5) makes Level 5, while Setup(0) or Setup(-1) brings back 3.
    /// </summary>
    public int Level => _levelOverride <= 0 ? level : _levelOverride;
    public int LevelOverride => _levelOverride;
    public int ActionAnimationId => actionAnimationId;
    public AssetReferenceT<Sprite> SpriteReference => spriteReference;
    public AssetReferenceT<Sprite> OfferSpriteReference => offerSpriteReference;
    public bool IsPlayerTool => isPlayerTool;
    public bool IsSkin => isSkin;
    public Effect[] HitVFX => hitVFX;
    public EffectRecord[] HitEffects => hitEffects;
    public EffectRecord[] Effects => effects;
    public ToolAttributeModifier[] AttributeModifiers => attributeModifiers;
    public Color SwooshColor => swooshColor;

    /// <summary>
    /// Calling Setup with no argument clears any override.
    /// </summary>
    public void Setup(int levelOverride = 0)
    {
        _levelOverride = levelOverride;
    }
    
    public void GetToolPrefab(Action<Tool> callback)
    {
        AssetManager.LoadAsset(_toolPrefabReference, callback, false, true);
    }

    public void GetToolSpriteAsset(Action<TMP_SpriteAsset> callback)
    {
        AssetManager.LoadSpriteAsset(spriteAssetReference, callback);
    }

    public ToolAttributeModifier GetAttributeModifier(AttributeModifierType attributeModifierType)
    {
        // Returns the first modifier of that type, or the type's default value when none matches.
        return attributeModifiers.FirstOrDefault(item => item.Type == attributeModifierType);
    }
}

[Serializable]
public struct ToolStatsLevelData
{
    /// <summary>
    /// Each range is stored as separate min and max floats. The properties build a new RangeF from
    /// a pair on every read, and the constructor splits ranges back apart.
    /// </summary>
    [SerializeField] float d0;
    [SerializeField] float d1;
    [SerializeField] float ku0;
    [SerializeField] float ku1;
    [SerializeField] float kb0;
    [SerializeField] float kb1;
    [SerializeField] float hb;
    
    public RangeF Damage => new RangeF(d0, d1);
    public RangeF KnockbackUp => new RangeF(ku0, ku1);
    public RangeF KnockbackBack => new RangeF(kb0, kb1);
    public float HealthBuff => hb;

    public ToolStatsLevelData(RangeF damage, RangeF knockbackUp, RangeF knockbackBack, float healthBuff)
    {
        d0 = damage.min;
        d1 = damage.max;
        ku0 = knockbackUp.min;
        ku1 = knockbackUp.max;
        kb0 = knockbackBack.min;
        kb1 = knockbackBack.max;
        hb = healthBuff;
    }
}
