using System;
using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.EffectRepository.Effects.Records;
using Pawns.Attributes;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Shared data of a kind of pawn: its name, type and gang, where its body and skin prefabs are, its
/// base attributes, default tools, effects and abilities, interaction reach, tool hit window,
/// health regeneration and the movement data for each movement mode.
/// </summary>
[CreateAssetMenu(fileName = "Pawn", menuName = "Data/Pawns/Pawn", order = 0)]
public class PawnData : ScriptableObject
{
    /// <summary>
    /// Opacity flash played on the skin when the pawn is hit: up from StartOpacity to TargetOpacity
    /// over UpDuration, then down over DownDuration.
    /// </summary>
    [Serializable]
    public class FlashSettings
    {
        [SerializeField] private float startOpacity;
        [SerializeField] private float targetOpacity = 1f;
        [SerializeField] private float upDuration = 0.05f;
        [SerializeField] private float downDuration = 0.15f;

        public float StartOpacity => startOpacity;
        public float TargetOpacity => targetOpacity;
        public float UpDuration => upDuration;
        public float DownDuration => downDuration;
    }

    [SerializeField] private string pawnName;
    [SerializeField] private PawnType type = PawnType.None;
    [SerializeField] private Gang gang = Gang.None;

    [Header("Prefabs")]
    [SerializeField] private AssetReference pawnPrefabReference = new AssetReference();
    [SerializeField] private AssetReference pawnSkinPrefabReference = new AssetReference();

    [Header("Attributes")]
    [SerializeField] private BaseAttributes baseAttributes = new BaseAttributes();
    [SerializeField] private ToolData[] toolsDefault = Array.Empty<ToolData>();
    [SerializeField] private bool forceDefaultTools;
    [SerializeField] private EffectRecord[] defaultEffects = Array.Empty<EffectRecord>();

    [Header("Abilities")]
    [SerializeField] private List<AbilityRecord> abilities = new List<AbilityRecord>();
    [SerializeField] private float abilityCooldown = 5f;
    [SerializeField] private float initialAbilityCastingCooldown = 2f;

    [Header("Interaction")]
    [SerializeField] private Vector3 interactionBodyOffset = new Vector3(0f, 1f, 0f);
    [SerializeField] private float interactionRadius = 1.5f;
    [SerializeField] private float interactionFieldOfView = 120f;

    [Header("Tool")]
    [SerializeField] private float damageRange = 120f;
    [SerializeField, Range(0f, 1f)] private float toolTimeOffsetStart = 0.2f;
    [SerializeField, Range(0f, 1f)] private float toolTimeOffsetEnd = 0.6f;

    [Header("Health")]
    [SerializeField] private int healthRegenerationRate;
    [SerializeField] private float healthRegenerationDelay = 3f;
    [SerializeField] private float healthBarDisappearDelay = 3f;
    [SerializeField] private FlashSettings flashData = new FlashSettings();

    [Header("Movement")]
    [SerializeField] private MovementDatas movementDatas = new MovementDatas();

    public string PawnName => pawnName;
    public PawnType Type => type;
    public Gang Gang => gang;

    public BaseAttributes BaseAttributes => baseAttributes;
    public ToolData[] ToolsDefault => toolsDefault;
    /// <summary>
    /// With this set, the pawn always gets its default tools instead of the equipped ones from the
    /// save, and loading them unlocks nothing in the save.
    /// </summary>
    public bool ForceDefaultTools => forceDefaultTools;
    public EffectRecord[] DefaultEffects => defaultEffects;

    public List<AbilityRecord> Abilities => abilities;
    /// <summary>
    /// Seconds between two ability casts.
    /// </summary>
    public float AbilityCooldown => abilityCooldown;
    /// <summary>
    /// Seconds after spawning before the first ability may be cast.
    /// </summary>
    public float InitialAbilityCastingCooldown => initialAbilityCastingCooldown;

    /// <summary>
    /// Local offset of the body centre used for interaction and hit probes.
    /// </summary>
    public Vector3 InteractionBodyOffset => interactionBodyOffset;
    public float InteractionRadius => interactionRadius;
    /// <summary>
    /// Full view angle in degrees; half of it on either side of forward.
    /// </summary>
    public float InteractionFieldOfView => interactionFieldOfView;

    /// <summary>
    /// Full arc in degrees swept by a tool hit.
    /// </summary>
    public float DamageRange => damageRange;
    /// <summary>
    /// Normalised animation time at which a tool swing starts hitting.
    /// </summary>
    public float ToolTimeOffsetStart => toolTimeOffsetStart;
    /// <summary>
    /// Normalised animation time at which a tool swing stops hitting.
    /// </summary>
    public float ToolTimeOffsetEnd => toolTimeOffsetEnd;

    /// <summary>
    /// Zero means no regeneration; otherwise each tick heals full health divided by this rate.
    /// </summary>
    public int HealthRegenerationRate => healthRegenerationRate;
    /// <summary>
    /// Seconds after taking damage before regeneration resumes.
    /// </summary>
    public float HealthRegenerationDelay => healthRegenerationDelay;
    public float HealthBarDisappearDelay => healthBarDisappearDelay;
    public FlashSettings FlashData => flashData;

    public MovementDatas MovementDatas => movementDatas;

    /// <summary>
    /// Loads the body prefab and hands over its Pawn component through the callback.
    /// </summary>
    public void GetPawnPrefab(Action<Pawn> callback)
    {
        AssetManager.LoadAsset(pawnPrefabReference, callback, false, true);
    }

    /// <summary>
    /// Loads the skin prefab and hands over its PawnSkin component through the callback.
    /// </summary>
    public void GetPawnSkinPrefab(Action<PawnSkin> callback)
    {
        AssetManager.LoadAsset(pawnSkinPrefabReference, callback, false, true);
    }
}
