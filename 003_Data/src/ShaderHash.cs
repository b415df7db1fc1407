/*
 * Collects the names the rendering code uses to talk to shaders. Keyword constants stay plain
 * strings because shader keywords are switched on and off by name. Every property name is turned
 * into an integer ID once, when the class is first touched, through Shader.PropertyToID. Material
 * and global shader setters can then use the ID instead of hashing the string on each call. An ID
 * matches a shader property only through the exact string given here, not through the C# field
 * name.
 */
using UnityEngine;

/// <summary>
/// A static class representing unique integer hashes for all relevant shader properties + enum-like constant strings for mapping to a shader_feature on/off toggle
/// </summary>
public static class ShaderHash
{
    /// <summary>
    /// Keyword strings must match the keyword names declared in the shaders exactly, or enabling
    /// them has no effect.
    /// </summary>
    public const string OVERRIDE_ALPHA_KEYWORD = "OVERRIDE_ALPHA";
    public const string LOW_END_KEYWORD = "LOW_END";

    public const string DITHERING_HIGH_KEYWORD = "DITHERING_HIGH";
    public const string DITHERING_MEDIUM_KEYWORD = "DITHERING_MEDIUM";
    public const string MEDIUM_GRAPHICS_KEYWORD = "MEDIUM_GRAPHICS";
    public const string LOW_GRAPHICS_KEYWORD = "LOW_GRAPHICS";
    public const string FOG_KEYWORD = "FOG";

    public const string POINT_LIGHTS_ENABLED_KEYWORD = "POINT_LIGHTS_ENABLED";

    /// <summary>
    /// Each ID is computed once in the static initializer, and the same string always maps to the
    /// same ID for the rest of the run.
    /// </summary>
    public static readonly int UNSCALED_TIME = Shader.PropertyToID("_UnscaledTime");
    public static readonly int UNSCALED_TIME_TOGGLE = Shader.PropertyToID("_UnscaledTimeToggle");

    public static readonly int COLOR = Shader.PropertyToID("_Color");
    public static readonly int MAIN_TEX = Shader.PropertyToID("_MainTex");
    public static readonly int ALBEDO_TINT = Shader.PropertyToID("_AlbedoTint");
    public static readonly int EMISSION_COLOR = Shader.PropertyToID("_EmissionColor");

    public static readonly int RENDER_MODE = Shader.PropertyToID("_RenderMode");
    /// <summary>
    /// The property string, not the field name, decides what is set: SMOOTHNESS writes the shader's
    /// _Glossiness value.
    /// </summary>
    public static readonly int SMOOTHNESS = Shader.PropertyToID("_Glossiness");
    public static readonly int METALLIC = Shader.PropertyToID("_Metallic");

    public static readonly int PAWN_COUNT = Shader.PropertyToID("_PawnCount");
    public static readonly int PAWN_POSITIONS = Shader.PropertyToID("_PawnPositions");
    /// <summary>
    /// PLAYER_POSITION and XRAY_PLAYERPOS both hash _PlayerPos, so they are one ID and setting
    /// either sets the same value.
    /// </summary>
    public static readonly int PLAYER_POSITION = Shader.PropertyToID("_PlayerPos");

    public static readonly int USE_SKYBOX = Shader.PropertyToID("_UseSkybox");
    public static readonly int SKY_TEXTURE = Shader.PropertyToID("_SkyTexture");
    public static readonly int SKY_BLEND = Shader.PropertyToID("_SkyboxBlend");

    /// <summary>
    /// Sky A and sky B use parallel property sets, and each gradient key array is paired with a
    /// separate length value.
    /// </summary>
    public static readonly int SKY_A_OVERLAY_ANGLE = Shader.PropertyToID("_SkyAOverlayAngle");
    public static readonly int SKY_A_OVERLAY_PIVOT = Shader.PropertyToID("_SkyAOverlayPivot");
    public static readonly int SKY_A_GRADIENT_MODE = Shader.PropertyToID("_SkyboxAGradientMode");
    public static readonly int SKY_A_GRADIENT_COLOR_KEYS = Shader.PropertyToID("_SkyboxAGradientColorKeys");
    public static readonly int SKY_A_GRADIENT_COLOR_KEYS_LENGTH = Shader.PropertyToID("_SkyboxAGradientColorKeysLength");

    public static readonly int SKY_B_OVERLAY_ANGLE = Shader.PropertyToID("_SkyBOverlayAngle");
    public static readonly int SKY_B_OVERLAY_PIVOT = Shader.PropertyToID("_SkyBOverlayPivot");
    public static readonly int SKY_B_GRADIENT_MODE = Shader.PropertyToID("_SkyboxBGradientMode");
    public static readonly int SKY_B_GRADIENT_COLOR_KEYS = Shader.PropertyToID("_SkyboxBGradientColorKeys");
    public static readonly int SKY_B_GRADIENT_COLOR_KEYS_LENGTH = Shader.PropertyToID("_SkyboxBGradientColorKeysLength");

    /// <summary>
    /// Start and end distances are set as a pair and bound the fog range.
    /// </summary>
    public static readonly int FOG_START_DISTANCE = Shader.PropertyToID("_FogStartDistance");
    public static readonly int FOG_END_DISTANCE = Shader.PropertyToID("_FogEndDistance");

    /// <summary>
    /// Minimum and maximum distances are set as a pair and bound the alpha fade range.
    /// </summary>
    public static readonly int FADE_MIN_DISTANCE = Shader.PropertyToID("_AlphaDistanceMin");
    public static readonly int FADE_MAX_DISTANCE = Shader.PropertyToID("_AlphaDistanceMax");

    public static readonly int CAMERA_FORWARD = Shader.PropertyToID("_CameraForward");
    public static readonly int CAMERA_UP = Shader.PropertyToID("_CameraUp");
    public static readonly int CAMERA_YAW = Shader.PropertyToID("_CameraYaw");
    public static readonly int CAMERA_PITCH = Shader.PropertyToID("_CameraPitch");
    public static readonly int CAMERA_ROLL = Shader.PropertyToID("_CameraRoll");
    
    public static readonly int OUTLINE_TOGGLE = Shader.PropertyToID("_OutlineToggle");
    public static readonly int OUTLINE_POSITION = Shader.PropertyToID("_OutlinePos");
    public static readonly int OUTLINE_THICKNESS = Shader.PropertyToID("_OutlineThickness");
    public static readonly int OUTLINE_COLOR = Shader.PropertyToID("_OutlineColor");

    public static readonly int VISIBILITY = Shader.PropertyToID("_Visibility");
    public static readonly int TRANSPARENCY = Shader.PropertyToID("_Transparency");
    
    public static readonly int NOISE_TEXTURE = Shader.PropertyToID("_NoiseMap");
    public static readonly int NOISE_CUTOFF = Shader.PropertyToID("_NoiseCutoff");
    
    /// <summary>
    /// Cutoff, blend factors and depth write are plain properties, so render state set through them
    /// is read back by the shader as values.
    /// </summary>
    public static readonly int CUTOFF = Shader.PropertyToID("_CutOff");
    public static readonly int SRC_BLEND = Shader.PropertyToID("_SrcBlend");
    public static readonly int DST_BLEND = Shader.PropertyToID("_DstBlend");
    public static readonly int ZWRITE = Shader.PropertyToID("_ZWrite");

    public static readonly int SCROLL_OFFSET = Shader.PropertyToID("_ScrollOffset");

    public static readonly int BLUR_AMOUNT = Shader.PropertyToID("_BlurAmount");
    public static readonly int SOLID_TOGGLE = Shader.PropertyToID("_SolidToggle");
    public static readonly int SOLID_OPACITY = Shader.PropertyToID("_SolidOpacity");
    public static readonly int SOLID_COLOR = Shader.PropertyToID("_SolidColor");
    public static readonly int SOLID_OVERRIDE_COLOR = Shader.PropertyToID("_SolidOverrideColor");
    public static readonly int SOLID_OVERRIDE_TRANSPARENCY = Shader.PropertyToID("_SolidOverrideTransparency");
    
    public static readonly int OUTLINE_DASH_TOGGLE = Shader.PropertyToID("_OutlineDashToggle");
    /// <summary>
    /// The ID is hashed from the literal _OutlineDashAmont, so the shader property must use that
    /// same spelling to be found.
    /// </summary>
    public static readonly int OUTLINE_DASH_AMOUNT = Shader.PropertyToID("_OutlineDashAmont");
    public static readonly int OUTLINE_DASH_WIDTH = Shader.PropertyToID("_OutlineDashWidth");
    public static readonly int OUTLINE_DASH_SPEED = Shader.PropertyToID("_OutlineDashSpeed");

    public static readonly int XRAY_RADIUS = Shader.PropertyToID("_XRayRadius");
    public static readonly int XRAY_FLOOR = Shader.PropertyToID("_XRayFloor");
    public static readonly int XRAY_FALLOFF = Shader.PropertyToID("_XRayFalloff");
    public static readonly int XRAY_ANGLE = Shader.PropertyToID("_XRayAngle");
    public static readonly int XRAY_INTENSITY = Shader.PropertyToID("_XRayIntensity");
    public static readonly int XRAY_PLAYERPOS = Shader.PropertyToID("_PlayerPos");
}
