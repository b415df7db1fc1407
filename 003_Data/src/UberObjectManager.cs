using System;
using System.Collections.Generic;
using UberUtilities;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// This class contains methods controlling the Uber Objects. Contains the references to the Post-Process Volumes and Lights inside of the scene.
/// </summary>
[CreateAssetMenu(fileName = "UberObjectManager", menuName = "Uber Shader Framework/Uber Object Manager")]
public class UberObjectManager : GraphicsModule<UberObjectManager>
{
	/// <summary>
    /// The maximum amount of directional lights allowed for both Vertex and Pixel rendering.
    /// </summary>
    private const int MaxDirectionalLights = 4;

	/// <summary>
    /// The maximum amount of non-directional lights (Point, Spot, Projector) allowed for both Vertex and Pixel rendering.
    /// </summary>
    private const int MaxLights = 32;

	/// <summary>
    /// A reference to the scene's Main Light, which is the highest intensity Directional Light that is Pixel rendered.
    /// </summary>
    private UberLight mainLight;

    /// <summary>
    /// A 4x1 vector holding the color of the Main Light.
    /// </summary>
    private Vector4 mainLightColor;

    /// <summary>
    /// A 4x4 matrix holding the transform information of the Main Light.
    /// - Row 0 = Position
    /// - Row 1 = Rotation
    /// </summary>
    private Matrix4x4 mainLightTransform;

    /// <summary>
    /// A 4x4 matrix holding the property information of the Main Light.
    /// - Row 0 = Range Feather, Falloff, Falloff Type, Surface Bias
    /// - Row 1 = Infinite Range
    /// </summary>
    private Matrix4x4 mainLightProperties;

	/// <summary>
    /// The texture array containing all used Light Textures as slots in the atlas.
    /// </summary>
    [SerializeField]
    private RenderTexture lightTextureArray;

    /// <summary>
    /// The shader ID for the PCF shadow filter.
    /// </summary>
    private static GlobalKeyword shadowFilterPCF;

    /// <summary>
    /// The shader ID for the bilinear shadow map result interpolation.
    /// </summary>
    private static GlobalKeyword shadowInterpolationBilinear;

    /// <summary>
    /// An 8x8 cubemap used to represent the sky's exposure.
    /// </summary>
	[field: SerializeField]
    public Cubemap SkyCubemap { get; private set; }

    /// <summary>
    /// A float containing the sky's color scale.
    /// </summary>
	[field: SerializeField, Range(-10f, 10f)]
    public float SkyExposure { get; private set; } = 0;

    /// <summary>
    /// A list of all registered Post-Process Volumes.
    /// </summary>
	[field: SerializeField]
    public List<UberPostProcessVolume> PostProcessVolumes { get; private set; } = new List<UberPostProcessVolume>();

    /// <summary>
    /// A color representing the albedo of the sky -- Good to use when sampling sky cubemap.
    /// </summary>
    [field: SerializeField]
    public Color SkyColor { get; private set; } = Color.white;

	/// <summary>
    /// A float representing the amount of blurring added to the sky Cubemap.
    /// </summary>
	[field: SerializeField, Range(0f, 2f)]
    public float SkyDiffusion { get; private set; } = 1.0f;

	/// <summary>
    /// A list of all registered Directional Lights objects that are Vertex rendered.
    /// </summary>
	[field: SerializeField]
    public List<UberLight> VertexDirectionalLights { get; private set; } = new List<UberLight>();

    /// <summary>
    /// A list of all registered Point Lights objects that are Vertex rendered.
    /// </summary>
	[field: SerializeField]
    public List<UberLight> VertexPointLights { get; private set; } = new List<UberLight>();

    /// <summary>
    /// An array of vectors holding the forward direction and range of all Vertex directional lights.
    /// </summary>
    private Vector4[] vertexDirectionalLightsTransforms = new Vector4[MaxDirectionalLights];

    /// <summary>
    /// An array of colors containing the colors of all Vertex directional lights.
    /// </summary>
    private Vector4[] vertexDirectionalLightsColors = new Vector4[MaxDirectionalLights];

    /// <summary>
    /// An array of vectors holding the property information of all Vertex directional lights.
    /// - 0, 0, 0, Surface Bias
    /// </summary>
    private Vector4[] vertexDirectionalLightsProperties = new Vector4[MaxDirectionalLights];

    /// <summary>
    /// An array of vectors holding the position and range of all Vertex point lights.
    /// </summary>
    private Vector4[] vertexPointLightsTransforms = new Vector4[MaxLights];

    /// <summary>
    /// An array of colors containing the colors of all Vertex point lights.
    /// </summary>
    private Vector4[] vertexPointLightsColors = new Vector4[MaxLights];

    /// <summary>
    /// An array of vectors holding the property information of all Vertex point lights.
    /// - Range Feather, Falloff, Falloff Type, Surface Bias
    /// </summary>
    private Vector4[] vertexPointLightsProperties = new Vector4[MaxLights];

	/// <summary>
    /// A list of all registered Directional Lights objects that are Pixel rendered.
    /// </summary>
	[field: SerializeField]
    public List<UberLight> DirectionalLights { get; private set; } = new List<UberLight>();

    /// <summary>
    /// A list of all registered Point Lights objects.
    /// </summary>
	[field: SerializeField]
    public List<UberLight> PointLights { get; private set; } = new List<UberLight>();

    /// <summary>
    /// A list of all registered Spot Lights objects.
    /// </summary>
	[field: SerializeField]
    public List<UberLight> SpotLights { get; private set; } = new List<UberLight>();

    /// <summary>
    /// A list of all registered Projector Lights objects.
    /// </summary>
	[field: SerializeField]
    public List<UberLight> ProjectorLights { get; private set; } = new List<UberLight>();

    /// <summary>
    /// An array of colors containing the colors of all Directional lights.
    /// </summary>
    private Vector4[] directionalLightsColors = new Vector4[MaxDirectionalLights];

    /// <summary>
    /// An array of 4x4 matrices holding the transform information of all Directional lights.
    /// - Row 0 = Position, Range
    /// - Row 1 = Forward Direction
    /// </summary>
    private Matrix4x4[] directionalLightsTransforms = new Matrix4x4[MaxDirectionalLights];

    /// <summary>
    /// An array of 4x4 matrices holding the property information of all Directional lights.
    /// - Row 0 = Range Feather, Falloff, Falloff Type, Surface Bias
    /// - Row 1 = Infinite Range
    /// - Row 2 = Shadow Bias, Half Shadow Volume Size, Shadow Far Plane, Shadow Intensity
    /// </summary>
    private Matrix4x4[] directionalLightsProperties = new Matrix4x4[MaxDirectionalLights];

	/// <summary>
    /// An array of 4x4 matrices holding the shadow matrices of all Directional lights.
    /// </summary>
    private Matrix4x4[] directionalLightsShadowMatrices = new Matrix4x4[MaxDirectionalLights];

	/// <summary>
    /// An array of render textures holding reference to all Directional light shadow maps.
    /// </summary>
    private RenderTexture[] directionalLightsShadowMaps = new RenderTexture[MaxDirectionalLights];

	/// <summary>
    /// An array of vectors holding the position and range of all Point lights.
    /// </summary>
    private Vector4[] pointLightsTransforms = new Vector4[MaxLights];

    /// <summary>
    /// An array of colors containing the colors of all Point lights.
    /// </summary>
    private Vector4[] pointLightsColors = new Vector4[MaxLights];

    /// <summary>
    /// An array of vectors holding the property information of all Point lights.
    /// - Range Feather, Falloff, Falloff Type, Surface Bias
    /// </summary>
    private Vector4[] pointLightsProperties = new Vector4[MaxLights];

    /// <summary>
    /// An array of colors containing the colors of all spot lights.
    /// </summary>
    private Vector4[] spotLightsColors = new Vector4[MaxLights];

    /// <summary>
    /// An array of 4x4 matrices holding the transform information of all spot lights.
    /// - Row 0 = Position, Range
    /// - Row 1 = Forward Direction
    /// </summary>
    private Matrix4x4[] spotLightsTransforms = new Matrix4x4[MaxLights];

    /// <summary>
    /// An array of 4x4 matrices holding the property information of all spot lights.
    /// - Row 0 = Range Feather, Falloff, Falloff Type, Surface Bias
    /// - Row 1 = Spot Angle, Spot Feather, 0, 0
    /// </summary>
    private Matrix4x4[] spotLightsProperties = new Matrix4x4[MaxLights];

	/// <summary>
    /// An array of colors containing the colors of all projector lights.
    /// </summary>
    private Vector4[] projectorLightsColors = new Vector4[MaxLights];

    /// <summary>
    /// An array of vectors holding the position and range of all projector lights.
    /// </summary>
    private Vector4[] projectorLightsTransforms = new Vector4[MaxLights];

	/// <summary>
    /// An array of 4x4 matrices holding the projection matrix of all projector lights.
    /// </summary>
    private Matrix4x4[] projectorLightsMatrices = new Matrix4x4[MaxLights];

    /// <summary>
    /// An array of 4x4 matrices holding the property information of all projector lights.
    /// - Row 0 = Range Feather, Falloff, Falloff Type, Surface Bias
    /// - Row 1 = Texture Index, Projection Type, Projector Feather, Far Plane
    /// </summary>
    private Matrix4x4[] projectorLightsProperties = new Matrix4x4[MaxLights];

    /// <summary>
    /// A setting to control the Directional Light Shadow Volume.
    /// </summary>
    [field: SerializeField]
    public float ShadowDistance { get; private set; } = 50.0f;

    /// <summary>
    /// The desired shadow map resolution.
    /// </summary>
    [field: SerializeField]
    public UberLightEnums.ShadowMapResolutionTypes ShadowMapResolution { get; private set; } = UberLightEnums.ShadowMapResolutionTypes._512;

    /// <summary>
    /// Filter type for directional shadow maps.
    /// </summary>
    [field: SerializeField]
    public UberLightEnums.ShadowFilterTypes ShadowFilter { get; private set; }

    /// <summary>
    /// The shadow filter texel size.
    /// </summary>
    [field: SerializeField, Range(0.5f, 2.0f)]
    public float ShadowFilterSize { get; private set; } = 1.0f;

    /// <summary>
    /// The kernel size for the shadow filter.
    /// </summary>
    [field: SerializeField, Range(1, 3)]
    public int ShadowFilterKernelSize { get; private set; } = 3;

    /// <summary>
    /// The shadow map filter method.
    /// </summary>
    [field: SerializeField]
    public FilterMode ShadowDepthMapFilter { get; private set; }

    /// <summary>
    /// Shadow interpolation type for directional shadow maps.
    /// </summary>
    [field: SerializeField]
    public UberLightEnums.ShadowInterpolationTypes ShadowInterpolation { get; private set; }

    /// <summary>
    /// The remapped greyscale value of the shadows.
    /// </summary>
    [field: SerializeField]
    public Vector2 ShadowRemap { get; private set; } = new Vector2(0, 1);

	/// <summary>
    /// The size of each Light Texture slot in the texture atlas.
    /// </summary>
    [SerializeField]
    private UberLightEnums.TextureArraySlotSizeTypes lightTextureMaxSize = UberLightEnums.TextureArraySlotSizeTypes._1024x1024;

    /// <summary>
    /// An array of Light Textures used to atlas together into a 2D Texture Array.
    /// </summary>
    [SerializeField]
    private Texture2D[] lightTextures = new Texture2D[16];

    /// <summary>
    /// A static reference to the shader ID for the Sky Cubemap.
    /// </summary>
    private static readonly int SkyCubemapID = Shader.PropertyToID("_UberSkyCUBE");

    /// <summary>
    /// A static reference to the shader ID for the Current Sky Color.
    /// </summary>
    private static readonly int SkyColorID = Shader.PropertyToID("_UberSkyColor");

    /// <summary>
    /// A static reference to the shader ID for the Current Sky Exposure.
    /// </summary>
    private static readonly int SkyExposureID = Shader.PropertyToID("_UberSkyExposure");

    /// <summary>
    /// A static reference to the shader ID for the Sky Diffusion.
    /// </summary>
    private static readonly int SkyDiffusionID = Shader.PropertyToID("_UberSkyDiffusion");

    /// <summary>
    /// A static reference to the shader ID for the Main Light's color.
    /// </summary>
    private static readonly int MainLightColorID = Shader.PropertyToID("_UberMainLightColor");

    /// <summary>
    /// A static reference to the shader ID for the Main Light's transform.
    /// </summary>
    private static readonly int MainLightTransformID = Shader.PropertyToID("_UberMainLightTransform");

    /// <summary>
    /// A static reference to the shader ID for the Main Light's properties.
    /// </summary>
    private static readonly int MainLightPropertiesID = Shader.PropertyToID("_UberMainLightProperties");

    /// <summary>
    /// A static reference to the shader ID for the amount of Vertex Directional Lights.
    /// </summary>
    private static readonly int VertexDirectionalLightsCountID = Shader.PropertyToID("_UberVertexDirectionalLightsCount");

    /// <summary>
    /// A static reference to the shader ID for the Vertex Directional Lights Colors.
    /// </summary>
    private static readonly int VertexDirectionalLightsColorsID = Shader.PropertyToID("_UberVertexDirectionalLightsColors");

    /// <summary>
    /// A static reference to the shader ID for the Vertex Directional Lights Transforms.
    /// </summary>
    private static readonly int VertexDirectionalLightsTransformsID = Shader.PropertyToID("_UberVertexDirectionalLightsTransforms");

    /// <summary>
    /// A static reference to the shader ID for the Vertex Directional Lights Properties.
    /// </summary>
    private static readonly int VertexDirectionalLightsPropertiesID = Shader.PropertyToID("_UberVertexDirectionalLightsProperties");

    /// <summary>
    /// A static reference to the shader ID for the amount of Vertex Point Lights.
    /// </summary>
    private static readonly int VertexPointLightsCountID = Shader.PropertyToID("_UberVertexPointLightsCount");

    /// <summary>
    /// A static reference to the shader ID for the Vertex Point Lights Colors.
    /// </summary>
    private static readonly int VertexPointLightsColorsID = Shader.PropertyToID("_UberVertexPointLightsColors");

    /// <summary>
    /// A static reference to the shader ID for the Vertex Point Lights Transforms.
    /// </summary>
    private static readonly int VertexPointLightsTransformsID = Shader.PropertyToID("_UberVertexPointLightsTransforms");

    /// <summary>
    /// A static reference to the shader ID for the Vertex Point Lights Properties.
    /// </summary>
    private static readonly int VertexPointLightsPropertiesID = Shader.PropertyToID("_UberVertexPointLightsProperties");

	/// <summary>
    /// A static reference to the shader ID for the amount of Directional Lights.
    /// </summary>
    private static readonly int DirectionalLightsCountID = Shader.PropertyToID("_UberDirectionalLightsCount");

    /// <summary>
    /// A static reference to the shader ID for the Directional Lights Colors.
    /// </summary>
    private static readonly int DirectionalLightsColorsID = Shader.PropertyToID("_UberDirectionalLightsColors");

    /// <summary>
    /// A static reference to the shader ID for the Directional Lights Transforms.
    /// </summary>
    private static readonly int DirectionalLightsTransformsID = Shader.PropertyToID("_UberDirectionalLightsTransforms");

    /// <summary>
    /// A static reference to the shader ID for the Directional Lights Properties.
    /// </summary>
    private static readonly int DirectionalLightsPropertiesID = Shader.PropertyToID("_UberDirectionalLightsProperties");

    /// <summary>
    /// A static reference to the shader ID for the Directional Lights Shadow Matrices.
    /// </summary>
    private static readonly int DirectionalLightsShadowMatricesID = Shader.PropertyToID("_UberDirectionalLightsShadowMatrices");

	/// <summary>
    /// A static reference to the shader ID for the amount of Point Lights.
    /// </summary>
    private static readonly int PointLightsCountID = Shader.PropertyToID("_UberPointLightsCount");

    /// <summary>
    /// A static reference to the shader ID for the Point Lights Colors.
    /// </summary>
    private static readonly int PointLightsColorsID = Shader.PropertyToID("_UberPointLightsColors");

    /// <summary>
    /// A static reference to the shader ID for the Point Lights Transforms.
    /// </summary>
    private static readonly int PointLightsTransformsID = Shader.PropertyToID("_UberPointLightsTransforms");

    /// <summary>
    /// A static reference to the shader ID for the Point Lights Properties.
    /// </summary>
    private static readonly int PointLightsPropertiesID = Shader.PropertyToID("_UberPointLightsProperties");

    /// <summary>
    /// A static reference to the shader ID for the amount of spot Lights.
    /// </summary>
    private static readonly int SpotLightsCountID = Shader.PropertyToID("_UberSpotLightsCount");

    /// <summary>
    /// A static reference to the shader ID for the spot Lights Colors.
    /// </summary>
    private static readonly int SpotLightsColorsID = Shader.PropertyToID("_UberSpotLightsColors");

    /// <summary>
    /// A static reference to the shader ID for the Spot Lights Transforms.
    /// </summary>
    private static readonly int SpotLightsTransformsID = Shader.PropertyToID("_UberSpotLightsTransforms");

    /// <summary>
    /// A static reference to the shader ID for the Spot Lights Properties.
    /// </summary>
    private static readonly int SpotLightsPropertiesID = Shader.PropertyToID("_UberSpotLightsProperties");

    /// <summary>
    /// A static reference to the shader ID for the amount of Projector Lights.
    /// </summary>
    private static readonly int ProjectorLightsCountID = Shader.PropertyToID("_UberProjectorLightsCount");

    /// <summary>
    /// A static reference to the shader ID for the Projector Lights Colors.
    /// </summary>
    private static readonly int ProjectorLightsColorsID = Shader.PropertyToID("_UberProjectorLightsColors");

    /// <summary>
    /// A static reference to the shader ID for the Projector Lights Matrices.
    /// </summary>
    private static readonly int ProjectorLightsMatricesID = Shader.PropertyToID("_UberProjectorLightsMatrices");

    /// <summary>
    /// A static reference to the shader ID for the Projector Lights Transforms.
    /// </summary>
    private static readonly int ProjectorLightsTransformsID = Shader.PropertyToID("_UberProjectorLightsTransforms");

    /// <summary>
    /// A static reference to the shader ID for the Projector Lights Properties.
    /// </summary>
    private static readonly int ProjectorLightsPropertiesID = Shader.PropertyToID("_UberProjectorLightsProperties");

    /// <summary>
    /// A static reference to the shader ID for the Shadow Distance.
    /// </summary>
    private static readonly int ShadowDistanceID = Shader.PropertyToID("_UberShadowDistance");

    /// <summary>
    /// A static reference to the shader ID for the Shadow Filter Size.
    /// </summary>
    private static readonly int ShadowFilterSizeID = Shader.PropertyToID("_UberShadowFilterSize");

    /// <summary>
    /// A static reference to the shader ID for the Shadow Filter Kernel Size.
    /// </summary>
    private static readonly int ShadowFilterKernelSizeID = Shader.PropertyToID("_UberShadowFilterKernelSize");

    /// <summary>
    /// A static reference to the shader ID for the Shadow Remap.
    /// </summary>
    private static readonly int ShadowRemapID = Shader.PropertyToID("_UberShadowRemap");

	#region Main Methods
	/// <summary>
    /// A runtime method to immediately reinitialize the object system data the moment the object manager is loaded (Different from the OnEnable).
    /// <para>Steps: Updates the sky, updates the shadows, creates the shader keywords.</para>
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Initialize()
    {
        // Runs before the first scene loads, so the sky and shadow globals are in place before any
        // object renders.
        Instance.UpdateSky();
        Instance.UpdateShadows();
        Instance.CreateShaderKeywords();
    }

	/// <summary>
    /// '[UNITY BASE METHOD]' Called when the object gets enabled.
    /// <para>Steps: Creates the shader keywords.</para>
    /// </summary>
    public void OnEnable()
    {
        // The keyword handles are static, so every instance shares them. Each enable rebuilds them
        // by name.
        CreateShaderKeywords();
    }

    /// <summary>
    /// A method to add Post-Process volumes to the list.
    /// </summary>
    /// <param name="volume">A reference to the volume.</param>
    public void RegisterPostProcessVolume(UberPostProcessVolume volume)
    {
        // Destroyed volumes are pruned before the Contains check, and the check keeps each volume
        // in the list only once.
        PostProcessVolumes.RemoveAll((vol) => vol == null);
        if (!PostProcessVolumes.Contains(volume))
        {
            PostProcessVolumes.Add(volume);
        }
    }

    /// <summary>
    /// A method to remove Post-Process volumes from the list.
    /// </summary>
    /// <param name="volume">A reference to the volume.</param>
    public void UnregisterPostProcessVolume(UberPostProcessVolume volume)
    {
        PostProcessVolumes.RemoveAll((vol) => vol == null);
        PostProcessVolumes.Remove(volume);
    }

    /// <summary>
    /// A method to add lights to the appropriate light list depends on its type.
    /// </summary>
    /// <param name="light">A reference to the light.</param>
    public void RegisterLight(UberLight light)
    {
        // Directional and point lights are sorted by quality: only Vertex and Pixel are added, and
        // any other quality type registers nothing. Spot and projector lights go to one list
        // whatever their quality.
        switch (light.UberLightType)
        {
            case UberLightEnums.UberLightTypes.Directional:
                if (light.QualityType == UberLightEnums.QualityTypes.Vertex)
                {
                    if (!VertexDirectionalLights.Contains(light))
                    {
                        VertexDirectionalLights.Add(light);
                    }
                }
                else if (light.QualityType == UberLightEnums.QualityTypes.Pixel)
                {
                    if (!DirectionalLights.Contains(light))
                    {
                        DirectionalLights.Add(light);
                    }
                }
                break;
            case UberLightEnums.UberLightTypes.Point:
                if (light.QualityType == UberLightEnums.QualityTypes.Vertex)
                {
                    if (!VertexPointLights.Contains(light))
                    {
                        VertexPointLights.Add(light);
                    }
                }
                else if (light.QualityType == UberLightEnums.QualityTypes.Pixel)
                {
                    if (!PointLights.Contains(light))
                    {
                        PointLights.Add(light);
                    }
                }
                break;
            case UberLightEnums.UberLightTypes.Spot:
                if (!SpotLights.Contains(light))
                {
                    SpotLights.Add(light);
                }
                break;
            case UberLightEnums.UberLightTypes.Projector:
                if (!ProjectorLights.Contains(light))
                {
                    ProjectorLights.Add(light);
                }
                break;
            default:
                break;
        }

        // Every registration repacks all light arrays and redraws the atlas.
        UpdateLights();
    }

    /// <summary>
    /// A method to remove lights from the appropriate light list depends on its type.
    /// </summary>
    /// <param name="light">A reference to the light.</param>
    public void UnregisterLight(UberLight light)
    {
        // The light is removed from every list, so unregistering works even if its type or quality
        // changed after it was registered.
        VertexDirectionalLights.Remove(light);
        VertexPointLights.Remove(light);
        DirectionalLights.Remove(light);
        PointLights.Remove(light);
        SpotLights.Remove(light);
        ProjectorLights.Remove(light);

        UpdateLights();
    }
    #endregion
    
    #region MAIN METHODS
    /// <summary>
    /// A method to update the scene's light data. Used at the end of the register/unregister methods and can be called any time a light's change occurs.
    /// </summary>
    public void UpdateLights()
    {
        // The atlas and shadow settings are pushed first, and the main light is chosen before the
        // per-type arrays are packed. The main light step also prunes destroyed directional
        // lights.
        UpdateLightTextureArray();
        UpdateShadows();
        UpdateMainLight();

        // Unity's overloaded == counts destroyed objects as null, so this also drops lights whose
        // objects were destroyed without being unregistered.
        VertexDirectionalLights.RemoveAll((light) => light == null);

        // The arrays are cleared on every update so that slots left by removed lights go to zero
        // instead of keeping stale data. The shader arrays always keep the full fixed length.
        Array.Clear(vertexDirectionalLightsColors, 0, vertexDirectionalLightsColors.Length);
        Array.Clear(vertexDirectionalLightsTransforms, 0, vertexDirectionalLightsTransforms.Length);
        Array.Clear(vertexDirectionalLightsProperties, 0, vertexDirectionalLightsProperties.Length);

        // Only the first MaxDirectionalLights entries, in registration order, are sent. Lights
        // beyond the cap stay registered but have no effect in the shaders.
        for (int i = 0; i < VertexDirectionalLights.Count && i < MaxDirectionalLights; i++)
        {
            UberLight light = VertexDirectionalLights[i];

            Color color = new Color(light.Color.r, light.Color.g, light.Color.b, light.Intensity);
            // Vertex directional lights send the forward direction with Range in w, not the
            // position.
            Vector4 transform = new Vector4(light.transform.forward.x, light.transform.forward.y, light.transform.forward.z, light.Range);
            Vector4 properties = new Vector4(0f, 0f, 0f, light.SurfaceBias);

            vertexDirectionalLightsColors[i] = color;
            vertexDirectionalLightsTransforms[i] = transform;
            vertexDirectionalLightsProperties[i] = properties;
        }

        // The count is clamped to the array cap, so shaders never read past the packed entries.
        Shader.SetGlobalInt(VertexDirectionalLightsCountID, Mathf.Min(VertexDirectionalLights.Count, MaxDirectionalLights));
        Shader.SetGlobalVectorArray(VertexDirectionalLightsTransformsID, vertexDirectionalLightsTransforms);
        Shader.SetGlobalVectorArray(VertexDirectionalLightsColorsID, vertexDirectionalLightsColors);
        Shader.SetGlobalVectorArray(VertexDirectionalLightsPropertiesID, vertexDirectionalLightsProperties);



        VertexPointLights.RemoveAll((light) => light == null);

        Array.Clear(vertexPointLightsColors, 0, vertexPointLightsColors.Length);
        Array.Clear(vertexPointLightsTransforms, 0, vertexPointLightsTransforms.Length);
        Array.Clear(vertexPointLightsProperties, 0, vertexPointLightsProperties.Length);

        // Point lights are capped at MaxLights (32) in registration order. The same cap applies to
        // the pixel point, spot and projector lists below.
        for (int i = 0; i < VertexPointLights.Count && i < MaxLights; i++)
        {
            UberLight light = VertexPointLights[i];

            Color color = new Color(light.Color.r, light.Color.g, light.Color.b, light.Intensity);
            Vector4 transform = new Vector4(light.transform.position.x, light.transform.position.y, light.transform.position.z, light.Range);
            Vector4 properties = new Vector4(light.RangeFeather, light.Falloff, (int)light.FalloffType, light.SurfaceBias);

            vertexPointLightsColors[i] = color;
            vertexPointLightsTransforms[i] = transform;
            vertexPointLightsProperties[i] = properties;
        }

        Shader.SetGlobalInt(VertexPointLightsCountID, Mathf.Min(VertexPointLights.Count, MaxLights));
        Shader.SetGlobalVectorArray(VertexPointLightsTransformsID, vertexPointLightsTransforms);
        Shader.SetGlobalVectorArray(VertexPointLightsColorsID, vertexPointLightsColors);
        Shader.SetGlobalVectorArray(VertexPointLightsPropertiesID, vertexPointLightsProperties);




        DirectionalLights.RemoveAll((light) => light == null);

        Array.Clear(directionalLightsColors, 0, directionalLightsColors.Length);
        Array.Clear(directionalLightsTransforms, 0, directionalLightsTransforms.Length);
        Array.Clear(directionalLightsProperties, 0, directionalLightsProperties.Length);

        for (int i = 0; i < DirectionalLights.Count && i < MaxDirectionalLights; i++)
        {
            UberLight light = DirectionalLights[i];

            Color color = new Color(light.Color.r, light.Color.g, light.Color.b, light.Intensity);
            directionalLightsColors[i] = color;
			Vector4 transform = new Vector4(light.transform.position.x, light.transform.position.y, light.transform.position.z, light.Range);
			Vector4 rotation = new Vector4(light.transform.forward.x, light.transform.forward.y, light.transform.forward.z, 0);
			Vector4 properties = new Vector4(light.RangeFeather, light.Falloff, (int)light.FalloffType, light.SurfaceBias);
            Vector4 properties2 = new Vector4(light.InfiniteRange ? 1 : 0, 0, 0, 0);

            directionalLightsColors[i] = color;

            directionalLightsTransforms[i] = new Matrix4x4();
            directionalLightsTransforms[i].SetRow(0, transform);
            directionalLightsTransforms[i].SetRow(1, rotation);

            directionalLightsProperties[i] = new Matrix4x4();
            directionalLightsProperties[i].SetRow(0, properties);
            directionalLightsProperties[i].SetRow(1, properties2);

            // Row 2, the shadow map and the shadow matrix are only written for lights that render
            // a shadow map and have a shadow camera. Otherwise row 2 stays zero after the clear
            // above.
            if (light.ShadowType == UberLightEnums.ShadowTypes.ShadowMap && light.ShadowCam != null)
            {
                // The shadow volume size is halved here to give an extent measured from the
                // centre.
                Vector4 properties3 = new Vector4(light.ShadowBias, light.ShadowVolumeSize / 2, light.ShadowCam.farClipPlane, light.ShadowIntensity);
                directionalLightsProperties[i].SetRow(2, properties3);

                directionalLightsShadowMaps[i] = light.ShadowCam.targetTexture;
                directionalLightsShadowMatrices[i] = light.ShadowMatrix;
            }
        }

        Shader.SetGlobalInt(DirectionalLightsCountID, Mathf.Min(DirectionalLights.Count, MaxDirectionalLights));
        Shader.SetGlobalMatrixArray(DirectionalLightsTransformsID, directionalLightsTransforms);
        Shader.SetGlobalVectorArray(DirectionalLightsColorsID, directionalLightsColors);
        Shader.SetGlobalMatrixArray(DirectionalLightsPropertiesID, directionalLightsProperties);
        
        // Shadow matrices and shadow maps are not part of the Array.Clear calls above. Their
        // entries only change when a light writes to them.
        Shader.SetGlobalMatrixArray(DirectionalLightsShadowMatricesID, directionalLightsShadowMatrices);
        UberUtilities.ShaderUtils.SetGlobalTextures("_UberDirectionalLightsShadowMap0", directionalLightsShadowMaps);




        PointLights.RemoveAll((light) => light == null);

        Array.Clear(pointLightsColors, 0, pointLightsColors.Length);
        Array.Clear(pointLightsTransforms, 0, pointLightsTransforms.Length);
        Array.Clear(pointLightsProperties, 0, pointLightsProperties.Length);

        for (int i = 0; i < PointLights.Count && i < MaxLights; i++)
        {
            UberLight light = PointLights[i];

            Color color = new Color(light.Color.r, light.Color.g, light.Color.b, light.Intensity);
            Vector4 transform = new Vector4(light.transform.position.x, light.transform.position.y, light.transform.position.z, light.Range);
            Vector4 properties = new Vector4(light.RangeFeather, light.Falloff, (int)light.FalloffType, light.SurfaceBias);

            pointLightsColors[i] = color;
            pointLightsTransforms[i] = transform;
            pointLightsProperties[i] = properties;
        }

        Shader.SetGlobalInt(PointLightsCountID, Mathf.Min(PointLights.Count, MaxLights));
        Shader.SetGlobalVectorArray(PointLightsTransformsID, pointLightsTransforms);
        Shader.SetGlobalVectorArray(PointLightsColorsID, pointLightsColors);
        Shader.SetGlobalVectorArray(PointLightsPropertiesID, pointLightsProperties);




        SpotLights.RemoveAll((light) => light == null);

        Array.Clear(spotLightsColors, 0, spotLightsColors.Length);
        Array.Clear(spotLightsTransforms, 0, spotLightsTransforms.Length);
        Array.Clear(spotLightsProperties, 0, spotLightsProperties.Length);

        for (int i = 0; i < SpotLights.Count && i < MaxLights; i++)
        {
            UberLight light = SpotLights[i];

            Color color = new Color(light.Color.r, light.Color.g, light.Color.b, light.Intensity);
            Vector4 transform = new Vector4(light.transform.position.x, light.transform.position.y, light.transform.position.z, light.Range);
            Vector4 rotation = new Vector4(light.transform.forward.x, light.transform.forward.y, light.transform.forward.z, 0);
            Vector4 properties = new Vector4(light.RangeFeather, light.Falloff, (int)light.FalloffType, light.SurfaceBias);
            Vector4 properties2 = new Vector4(light.SpotAngle, light.SpotFeather, 0, 0);

            spotLightsColors[i] = color;

            spotLightsTransforms[i] = new Matrix4x4();
            spotLightsTransforms[i].SetRow(0, transform);
            spotLightsTransforms[i].SetRow(1, rotation);

            spotLightsProperties[i] = new Matrix4x4();
            spotLightsProperties[i].SetRow(0, properties);
            spotLightsProperties[i].SetRow(1, properties2);
        }

        // Spot transforms and properties are sent as matrix arrays, and the colours as a vector
        // array.
        Shader.SetGlobalInt(SpotLightsCountID, Mathf.Min(SpotLights.Count, MaxLights));
        Shader.SetGlobalVectorArray(SpotLightsColorsID, spotLightsColors);
        Shader.SetGlobalMatrixArray(SpotLightsTransformsID, spotLightsTransforms);
        Shader.SetGlobalMatrixArray(SpotLightsPropertiesID, spotLightsProperties);
        



        ProjectorLights.RemoveAll((light) => light == null);

        Array.Clear(projectorLightsColors, 0, projectorLightsColors.Length);
        Array.Clear(projectorLightsTransforms, 0, projectorLightsTransforms.Length);
        Array.Clear(projectorLightsProperties, 0, projectorLightsProperties.Length);

        for (int i = 0; i < ProjectorLights.Count && i < MaxLights; i++)
        {
            if (ProjectorLights[i] != null)
            {
                UberLight light = ProjectorLights[i];

                Vector4 transform = new Vector4(light.transform.position.x, light.transform.position.y, light.transform.position.z, light.Range);
                Quaternion rotation = light.transform.rotation;
                Matrix4x4 matrix = new Matrix4x4();

                // These values are used only by the perspective case. far is also written into
                // properties row 1 w for both projection types.
                float ratio = 1f;
                float near = 0.001f;
                float far = light.Range;

                switch (light.ProjectorType)
                {
                    case UberLightEnums.ProjectionTypes.Orthographic:
                        Vector3 orthoScale = new Vector3(light.ProjectorOrthoSizeX, light.ProjectorOrthoSizeY, 1);
                        // The inverse of a TRS that includes the ortho sizes maps world space into
                        // a light-space box. In that box the projected area spans the ortho sizes
                        // on X and Y.
                        matrix = Matrix4x4.TRS(light.transform.position, rotation, orthoScale).inverse;
                        break;
                    case UberLightEnums.ProjectionTypes.Perspective:
                        Vector3 perspectiveScale = new Vector3(1.0f, 1.0f, 1.0f);
                        Matrix4x4 transformMatrix = Matrix4x4.TRS(light.transform.position, rotation, perspectiveScale).inverse;
                        matrix = transformMatrix;
                        // The projection is multiplied on the left, so world positions go into
                        // light space first and are then projected. The frustum is square (ratio
                        // 1) and reaches from 0.001 to the light's Range.
                        matrix = Matrix4x4.Perspective(light.ProjectorPerspectiveFOV, ratio, near, far) * transformMatrix;
                        break;
                    default:
                        break;
                }

                // Projector colours carry intensity already multiplied into RGB and keep the
                // colour's own alpha. Every other light type puts intensity in alpha instead, so
                // shaders must read the two layouts differently.
                Color color = new Color(light.Color.r * light.Intensity, light.Color.g * light.Intensity, light.Color.b * light.Intensity, light.Color.a);
                Vector4 properties = new Vector4(light.RangeFeather, light.Falloff, (int)light.FalloffType, light.SurfaceBias);
                // The texture index is sent as a float. It must match a slot that
                // UpdateLightTextureArray filled.
                Vector4 properties2 = new Vector4(light.ProjectorTextureIndex, (int)light.ProjectorType, light.ProjectorFeather, far);

                projectorLightsColors[i] = color;
                projectorLightsMatrices[i] = matrix;
                projectorLightsTransforms[i] = transform;

                projectorLightsProperties[i] = new Matrix4x4();
                projectorLightsProperties[i].SetRow(0, properties);
                projectorLightsProperties[i].SetRow(1, properties2);
            }
        }

        Shader.SetGlobalInt(ProjectorLightsCountID, Mathf.Min(ProjectorLights.Count, MaxLights));
        Shader.SetGlobalVectorArray(ProjectorLightsColorsID, projectorLightsColors);
        Shader.SetGlobalVectorArray(ProjectorLightsTransformsID, projectorLightsTransforms);
        Shader.SetGlobalMatrixArray(ProjectorLightsMatricesID, projectorLightsMatrices);
        Shader.SetGlobalMatrixArray(ProjectorLightsPropertiesID, projectorLightsProperties);
    }

    /// <summary>
    /// A method to update the scene's Main Light information.
    /// </summary>
    private void UpdateMainLight()
    {
        // Destroyed lights are pruned first so that the intensity comparison never reads a
        // destroyed object.
        DirectionalLights.RemoveAll((light) => light == null);

        // The search starts from no main light, and a candidate must have strictly higher
        // intensity to take its place. On a tie the earlier light in the list is kept.
        mainLight = null;
        foreach (var light in DirectionalLights)
        {
            //Determining which light intensity is highest (Main Light Selection)

            if (mainLight == null || mainLight.Intensity < light.Intensity)
            {
                mainLight = light;
            }
        }

        // With no main light the main-light globals are cleared, so a removed light no longer
        // drives them.
        if (mainLight != null)
        {
            Color color = new Color(mainLight.Color.r, mainLight.Color.g, mainLight.Color.b, mainLight.Intensity);
            mainLightColor = color;

            // Row 0 holds the position with Range in w, and row 1 holds the forward direction.
            // This matches the layout of the directional light transforms.
            Vector4 transform = new Vector4(mainLight.transform.position.x, mainLight.transform.position.y, mainLight.transform.position.z, mainLight.Range);
            Vector4 properties = new Vector4(mainLight.transform.forward.x, mainLight.transform.forward.y, mainLight.transform.forward.z, 0);
            Vector4 properties2 = new Vector4(mainLight.RangeFeather, mainLight.Falloff, (int)mainLight.FalloffType, mainLight.SurfaceBias);
            Vector4 properties3 = new Vector4(mainLight.InfiniteRange ? 1 : 0, 0, 0, 0);

            mainLightTransform = new Matrix4x4();
            mainLightTransform.SetRow(0, transform);
            mainLightTransform.SetRow(1, properties);

            mainLightProperties = new Matrix4x4();
            mainLightProperties.SetRow(0, properties2);
            mainLightProperties.SetRow(1, properties3);

            Shader.SetGlobalColor(MainLightColorID, mainLightColor);
            Shader.SetGlobalMatrix(MainLightTransformID, mainLightTransform);
            Shader.SetGlobalMatrix(MainLightPropertiesID, mainLightProperties);
        }
        else
        {
            mainLightColor = Vector4.zero;
            mainLightTransform = Matrix4x4.zero;
            mainLightProperties = Matrix4x4.zero;

            Shader.SetGlobalColor(MainLightColorID, mainLightColor);
            Shader.SetGlobalMatrix(MainLightTransformID, mainLightTransform);
            Shader.SetGlobalMatrix(MainLightPropertiesID, mainLightProperties);
        }
    }

    /// <summary>
    /// A method to update the Light Texture Array slots and passes it to the shader.
    /// </summary>
    private void UpdateLightTextureArray()
    {
        int height = 4096;
        // Any slot size other than the 1024 option is treated as 2048.
        int lightTextureSize = this.lightTextureMaxSize == UberLightEnums.TextureArraySlotSizeTypes._1024x1024 ? 1024 : 2048;
        // Slots per row: 4096 / 1024 = 4 columns, or 4096 / 2048 = 2 columns. Only slot indices
        // below the square of this value land inside the atlas, so 16 slots at 1024 and 4 slots at
        // 2048.
        int lightTextureGridWidth = height / lightTextureSize;

        // The atlas is a fixed 4096 by 4096 target, so once it exists it is only rebuilt when the
        // reference is lost. A change of slot size alters only the slot layout, not the texture
        // size.
        if (lightTextureArray == null || lightTextureArray.width != height || lightTextureArray.height != height)
        {
            if (lightTextureArray != null)
            {
                Destroy(lightTextureArray);
            }

            lightTextureArray = new RenderTexture(height, height, 0, RenderTextureFormat.ARGB32);
            lightTextureArray.name = "Projector Texture Atlas";
        }

        // Graphics.DrawTexture draws into the active render texture, so this must come before the
        // draw loop. The atlas is left as the active target when the method returns.
        RenderTexture.active = lightTextureArray;

        GL.PushMatrix();
        // The top edge is passed as 0, so y grows downward and row 0 is the top of the atlas.
        // Shaders that sample by texture index have to follow this same layout.
        GL.LoadPixelMatrix(0, lightTextureArray.width, lightTextureArray.height, 0);
        // Only the colour is cleared, because the target has no depth buffer. This wipes any slot
        // whose texture was taken out of the array since the last rebuild.
        GL.Clear(false, true, Color.clear);

        for (int i = 0; i < lightTextures.Length; i++)
        {
            Texture2D lightTexture = lightTextures[i];
            // Empty slots are skipped, and they stay clear after the clear above.
            if (lightTexture == null)
            {
                continue;
            }

            // Slots fill row by row. For example, index 5 with a grid width of 4 gives column 1,
            // row 1, which is drawn at pixel (1024, 1024).
            int x = i % lightTextureGridWidth;
            int y = i / lightTextureGridWidth;

            Graphics.DrawTexture(new Rect(x * lightTextureSize, y * lightTextureSize, lightTextureSize, lightTextureSize), lightTexture);
        }

        GL.PopMatrix();

        Shader.SetGlobalTexture("_UberLightTextureAtlas", lightTextureArray);
    }

    /// <summary>
    /// A method to update the scene's sky data. Used for the start method and can be called any time after the start method stage.
    /// </summary>
    public void UpdateSky()
    {
        Shader.SetGlobalTexture(SkyCubemapID, SkyCubemap);
        Shader.SetGlobalColor(SkyColorID, SkyColor);
        Shader.SetGlobalFloat(SkyExposureID, SkyExposure);
        Shader.SetGlobalFloat(SkyDiffusionID, SkyDiffusion);
    }

	/// <summary>
    /// A method to update the scene's shadow data.
    /// </summary>
    public void UpdateShadows()
    {
        Shader.SetGlobalFloat(ShadowDistanceID, ShadowDistance);

        // The PCF keyword is enabled only for the PCF filter, and the bilinear keyword only for
        // Smooth interpolation. Every other value turns them off.
        ShaderUtils.ToggleKeyword(shadowFilterPCF, ShadowFilter == UberLightEnums.ShadowFilterTypes.PCF);
        ShaderUtils.ToggleKeyword(shadowInterpolationBilinear, ShadowInterpolation == UberLightEnums.ShadowInterpolationTypes.Smooth);

        // The inspector range limits the kernel size to 1 through 3 and the filter size to 0.5
        // through 2.
        Shader.SetGlobalInt(ShadowFilterKernelSizeID, ShadowFilterKernelSize);
        Shader.SetGlobalFloat(ShadowFilterSizeID, ShadowFilterSize);

        Shader.SetGlobalVector(ShadowRemapID, ShadowRemap);
    }

    /// <summary>
    /// A method to create shader keywords that toggle different shadow features.
    /// </summary>
    private void CreateShaderKeywords()
    {
        // These names must match the keywords declared in the shaders.
        shadowFilterPCF = GlobalKeyword.Create("UBER_SHADOW_FILTER_PCF");
        shadowInterpolationBilinear = GlobalKeyword.Create("UBER_SHADOW_INTERPOLATION_BILINEAR");
    }

    /// <summary>
    /// A method to update the scene's sky with the user's input.
    /// </summary>
    /// <param name="newSkyCubemap">The Cubemap of the sky.</param>
    /// <param name="newSkyColor">The color of the sky -- Used in some functions (Multiplying to the Sky Cubemap).</param>
    /// <param name="newSkyExposure">The Exposure of the sky.</param>
    /// <param name="newSkyDiffusion">The Sky Blurring amount.</param>
    public void SetSky(Cubemap newSkyCubemap, Color newSkyColor, float newSkyExposure, float newSkyDiffusion)
    {
        // The values are assigned without the inspector's Range limits, so exposure or diffusion
        // outside those ranges reaches the shader unchanged.
        SkyCubemap = newSkyCubemap;
        SkyColor = newSkyColor;
        SkyExposure = newSkyExposure;
        SkyDiffusion = newSkyDiffusion;

        // The new values are pushed to the shaders at once.
        UpdateSky();
    }
    #endregion

    #region EDITOR METHODS
    /// <summary>
    /// Editor hook that rebuilds and requeues shadow maps for the main light and every pixel
    /// directional light, then pushes the sky again. The main light is also in DirectionalLights,
    /// so it is processed twice.
    /// </summary>
    public void OnGUIChanged()
    {
        if (mainLight != null)
        {
            // The old shadow map is released before a new one is made from the current settings.
            mainLight.ReleaseShadowMap();
            mainLight.UpdateShadowMap();

            mainLight.QueueShadowCameraUpdate();
            mainLight.QueueLightReset();
        }

        foreach (var light in DirectionalLights)
        {
            light.ReleaseShadowMap();
            light.UpdateShadowMap();

			light.QueueShadowCameraUpdate();
			light.QueueLightReset();
        }

        UpdateSky();
    }
    #endregion
}
