/*
 * Defines an armor item as an editor-created asset that holds its type, refinery, level, sprites,
 * effects and attribute modifiers, and loads its prefabs and sprite through AssetManager when
 * asked. Setup can set a runtime level override, which Level then prefers over the authored level.
 * The override is stored on this asset object in memory and is not saved with it.
 */
using System;
using System.Linq;
using Data.Repositories.EffectRepository.Effects.Records;
using Pawns.Attributes;
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(fileName = "Armor", menuName = "Data/Items/Armor")]
public class ArmorData : ScriptableObject
{
    [SerializeField] private AssetReference _armorPrefabReference;
    [SerializeField] private AssetReference _armorPickupReference;
    
    [SerializeField] private ArmorType type;
    [SerializeField] private RefineryType refineryType = RefineryType.Tailor;
    [SerializeField] private int level;
    [SerializeField] private AssetReferenceT<Sprite> spriteReference;
    [SerializeField] private AssetReferenceT<Sprite> offerSpriteReference;
    [SerializeField] private string spriteAsset;
    
    [SerializeField] private EffectRecord[] effects = Array.Empty<EffectRecord>();
    [SerializeField] private AttributeModifier[] attributeModifiers = Array.Empty<AttributeModifier>();

    /// <summary>
    /// Not serialized, so it starts at 0, and any value set by Setup is lost when the asset is
    /// reloaded.
    /// </summary>
    private int _levelOverride;

    public ArmorType Type => type;
    public RefineryType RefineryType => refineryType;
    /// <summary>
    /// A positive override wins. With level 3, Setup(5) gives 5, while Setup(0) or a negative value
    /// falls back to 3.
    /// </summary>
    public int Level => _levelOverride > 0 ? _levelOverride : level;
    public int LevelOverride => _levelOverride;
    public AssetReferenceT<Sprite> SpriteReference => spriteReference;
    public AssetReferenceT<Sprite> OfferSpriteReference => offerSpriteReference;
    public string SpriteAsset => spriteAsset;
    public EffectRecord[] Effects => effects;
    
    public AttributeModifier[] AttributeModifiers => attributeModifiers;
    
    public void Setup(int levelOverride = 0)
    {
        _levelOverride = levelOverride;
    }

    public void GetArmorPrefab(Action<Armor> callback)
    {
        AssetManager.LoadAsset(_armorPrefabReference, callback, false, true);
    }
    
    public void GetPickupPrefab(Action<PickupObject> callback)
    {
        AssetManager.LoadAsset(_armorPickupReference,  callback, false, true);
    }
    
    public void LoadSprite(Action<Sprite> callback)
    {
        AssetManager.LoadAsset(SpriteReference, callback, true, true);
    }

    /// <summary>
    /// Returns the first modifier of the requested type, or the type's default when none matches.
    /// Duplicates after the first are ignored.
    /// </summary>
    public AttributeModifier GetAttributeModifier(AttributeModifierType attributeModifierType)
    {
        return attributeModifiers.FirstOrDefault(item => item.Type == attributeModifierType);
    }
}
