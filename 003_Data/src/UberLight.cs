/*
 * Drives one light component in edit mode and in play mode: it keeps the light registered with the
 * shared UberObjectManager, and for directional shadow-mapped lights it owns a child orthographic
 * shadow camera and its RFloat shadow map. Change detection works by polling: trackers set up in
 * Awake compare the transform and properties each frame, and any change runs UpdateLight.
 * UpdateLight queues shadow-camera work for the next Update, moves the culling sphere and
 * re-registers the light. Non-directional lights are also registered and unregistered as their
 * bounding sphere enters and leaves the main camera's view.
 */
using System.Collections.Generic;
using UberLightEnums;
using UberUtilities;
using UnityEngine;

[ExecuteInEditMode]
public class UberLight : MonoBehaviour
{
    [field: SerializeField] public UberLightTypes UberLightType { get; set; }
    [field: SerializeField] public QualityTypes QualityType { get; set; }
    [field: SerializeField] public FalloffTypes FalloffType { get; set; } = FalloffTypes.InverseSquare;
    [field: SerializeField] public ProjectionTypes ProjectorType { get; set; }

    [field: SerializeField] public Color Color { get; set; } = Color.white;
    [field: SerializeField] public float Intensity { get; set; } = 1f;
    /// <summary>
    /// Falloff is clamped to 0.1–2 in the inspector only; setting the property from code bypasses
    /// the Range attribute.
    /// </summary>
    [field: SerializeField, Range(0.1f, 2f)] public float Falloff { get; set; } = 2f;
    [field: SerializeField] public float Range { get; set; } = 10f;
    [field: SerializeField, Range(0f, 1f)] public float RangeFeather { get; set; } = 0.25f;
    [field: SerializeField, Range(0f, 1f)] public float SurfaceBias { get; set; } = 0;

    [field: SerializeField, Range(0f, 1f)] public float ProjectorFeather { get; set; } = 0.001f;
    [field: SerializeField, Range(1f, 150f)] public float ProjectorPerspectiveFOV { get; set; } = 90f;
    [field: SerializeField] public float ProjectorOrthoSizeX { get; set; } = 10f;
    [field: SerializeField] public float ProjectorOrthoSizeY { get; set; } = 10f;
    [field: SerializeField] public int ProjectorTextureIndex { get; set; } = 0;

    [field: SerializeField, Range(1f, 150f)] public float SpotAngle { get; set; } = 45f;
    [field: SerializeField, Range(0f, 1f)] public float SpotFeather { get; set; } = 0.25f;

    /// <summary>
    /// Created or found by UpdateShadowCamera and destroyed by RemoveShadowCamera; null whenever
    /// the light has no shadow camera.
    /// </summary>
    public Camera ShadowCam { get; private set; }
    public Camera ShadowCamStatic { get; private set; }

    public UberShadowCamera UberShadowCam { get; private set; }
    public UberShadowCameraStatic UberShadowCamStatic { get; private set; }

    public Matrix4x4 ShadowMatrix { get; private set; }
    public RenderTexture ShadowMap { get; private set; }

    public Shader ShadowCasterShader { get; private set; }

    [field: SerializeField] public ShadowVolumeTypes ShadowProjectionVolume { get; private set; }
    [field: SerializeField] public ShadowTypes ShadowType { get; private set; } = ShadowTypes.None;
    [field: SerializeField] public bool InfiniteRange { get; set; } = true;
    /// <summary>
    /// Full width of the directional shadow volume; the camera's orthographicSize is half of this.
    /// </summary>
    [field: SerializeField] public float ShadowVolumeSize { get; private set; } = 20f;
    [field: SerializeField] public float ShadowVolumeRange { get; private set; } = 20f;
    [field: SerializeField, Range(0f, 1f)] public float ShadowBias { get; private set; } = 0.001f;
    [field: SerializeField, Range(0f, 1f)] public float ShadowIntensity { get; private set; } = 1f;

    [field: SerializeField] public bool AdaptiveCanvas { get; private set; } = false;
    [field: SerializeField] public bool VisualizeShadowMap { get; private set; } = false;

    [field: SerializeField] public StateTypes TransformsState { get; set; }
    [field: SerializeField] public StateTypes PropertiesState { get; set; }

    /// <summary>
    /// Created once on the first enable and disposed on disable, so it is null while the component
    /// is disabled.
    /// </summary>
    private CullingGroup cullingGroup;
    /// <summary>
    /// A single-element array handed to the culling group, which keeps reading it;
    /// UpdateBoundingSphere overwrites element 0 in place.
    /// </summary>
    private BoundingSphere[] boundingSpheres = new BoundingSphere[1];
    /// <summary>
    /// Filled once in Awake, so changing TransformsState or PropertiesState afterwards has no
    /// effect until ConfigureTrackers runs again.
    /// </summary>
    private IList<IPropertyTracker> trackers = new List<IPropertyTracker>();
    
    private bool queueShadowCameraUpdate;
    private bool queueLightReset;
    /// <summary>
    /// Becomes true only after a successful UpdateShadowCamera on a directional shadowed light, and
    /// is reset by RemoveShadowCamera. While it is false, ResetLight keeps re-queuing itself.
    /// </summary>
    private bool shadowCameraInitialized = false;

    void OnEnable()
    {
        // UpdateLight below sets this same flag, so the camera is built on the next Update rather
        // than here.
        queueShadowCameraUpdate = true;

        SetupCullingGroup();
        UpdateLight();
    }

    void Awake()
    {
        ConfigureTrackers();
    }

    void OnDisable()
    {
        // Releases the shadow map and destroys the child camera, so re-enabling the light builds a
        // fresh one.
        RemoveShadowCamera();
        RemoveCullingGroup();

        UnregisterLight();
    }

    void OnDestroy()
    {
        RemoveShadowCamera();
    }

    /// <summary>
    /// Returns at the first tracker that reports a change, so trackers after it are not polled in
    /// that frame.
    /// </summary>
    private bool CheckTrackers(IList<IPropertyTracker> trackerList)
    {
        foreach (var tracker in trackerList)
        {
            if (tracker.HasChanged()) return true;
        }

        return false;
    }

    private void ConfigureTrackers()
    {
        // Each pair is added only in Dynamic state; in any other state it is removed by name, so
        // the light does not react to those changes.
        if (TransformsState == StateTypes.Dynamic)
        {
            TrackerUtility.AddTracker(trackers, () => transform.position, "position");
            TrackerUtility.AddTracker(trackers, () => transform.rotation, "rotation");
        }
        else
        {
            TrackerUtility.RemoveTracker(trackers, "position");
            TrackerUtility.RemoveTracker(trackers, "rotation");
        }

        if (PropertiesState == StateTypes.Dynamic)
        {
            TrackerUtility.AddTracker(trackers, () => UberLightType, "UberLightType");
            TrackerUtility.AddTracker(trackers, () => QualityType, "QualityType");
            TrackerUtility.AddTracker(trackers, () => FalloffType, "FalloffType");
            TrackerUtility.AddTracker(trackers, () => ProjectorType, "ProjectorType");
            TrackerUtility.AddTracker(trackers, () => Color, "Color");
            TrackerUtility.AddTracker(trackers, () => Intensity, "Intensity");
            TrackerUtility.AddTracker(trackers, () => Falloff, "Falloff");
            TrackerUtility.AddTracker(trackers, () => Range, "Range");
            TrackerUtility.AddTracker(trackers, () => RangeFeather, "RangeFeather");
            TrackerUtility.AddTracker(trackers, () => SurfaceBias, "SurfaceBias");
            TrackerUtility.AddTracker(trackers, () => InfiniteRange, "InfiniteRange");
            TrackerUtility.AddTracker(trackers, () => ProjectorFeather, "ProjectorFeather");
            TrackerUtility.AddTracker(trackers, () => ProjectorPerspectiveFOV, "ProjectorPerspectiveFOV");
            TrackerUtility.AddTracker(trackers, () => ProjectorOrthoSizeX, "ProjectorOrthoSizeX");
            TrackerUtility.AddTracker(trackers, () => ProjectorOrthoSizeY, "ProjectorOrthoSizeY");
            TrackerUtility.AddTracker(trackers, () => ProjectorTextureIndex, "ProjectorTextureIndex");
            TrackerUtility.AddTracker(trackers, () => SpotAngle, "SpotAngle");
            TrackerUtility.AddTracker(trackers, () => SpotFeather, "SpotFeather");
            TrackerUtility.AddTracker(trackers, () => ShadowType, "ShadowType");
            TrackerUtility.AddTracker(trackers, () => ShadowBias, "ShadowBias");
            TrackerUtility.AddTracker(trackers, () => ShadowVolumeSize, "ShadowVolumeSize");
            TrackerUtility.AddTracker(trackers, () => ShadowVolumeRange, "ShadowVolumeRange");
            TrackerUtility.AddTracker(trackers, () => ShadowIntensity, "ShadowIntensity");
        }
        else
        {
            TrackerUtility.RemoveTracker(trackers, "UberLightType");
            TrackerUtility.RemoveTracker(trackers, "QualityType");
            TrackerUtility.RemoveTracker(trackers, "FalloffType");
            TrackerUtility.RemoveTracker(trackers, "ProjectorType");
            TrackerUtility.RemoveTracker(trackers, "Color");
            TrackerUtility.RemoveTracker(trackers, "Intensity");
            TrackerUtility.RemoveTracker(trackers, "Falloff");
            TrackerUtility.RemoveTracker(trackers, "Range");
            TrackerUtility.RemoveTracker(trackers, "RangeFeather");
            TrackerUtility.RemoveTracker(trackers, "SurfaceBias");
            TrackerUtility.RemoveTracker(trackers, "InfiniteRange");
            TrackerUtility.RemoveTracker(trackers, "ProjectorFeather");
            TrackerUtility.RemoveTracker(trackers, "ProjectorPerspectiveFOV");
            TrackerUtility.RemoveTracker(trackers, "ProjectorOrthoSizeX");
            TrackerUtility.RemoveTracker(trackers, "ProjectorOrthoSizeY");
            TrackerUtility.RemoveTracker(trackers, "ProjectorTextureIndex");
            TrackerUtility.RemoveTracker(trackers, "SpotAngle");
            TrackerUtility.RemoveTracker(trackers, "SpotFeather");
            TrackerUtility.RemoveTracker(trackers, "ShadowType");
            TrackerUtility.RemoveTracker(trackers, "ShadowBias");
            TrackerUtility.RemoveTracker(trackers, "ShadowVolumeSize");
            TrackerUtility.RemoveTracker(trackers, "ShadowVolumeRange");
            TrackerUtility.RemoveTracker(trackers, "ShadowIntensity");
        }
    }

    public void QueueShadowCameraUpdate()
    {
        queueShadowCameraUpdate = true;
    }

    public void QueueLightReset()
    {
        queueLightReset = true;
    }
    
    void Update()
    {
        // Runs in edit mode as well because of ExecuteInEditMode, so inspector edits to tracked
        // properties take effect without entering play mode.
        if (CheckTrackers(trackers))
        {
            UpdateLight();
        }

        if (queueShadowCameraUpdate)
        {
            // This runs after UpdateLight, so a change picked up by the trackers in this frame is
            // applied to the shadow camera in the same frame.
            UpdateShadowCamera();
            queueShadowCameraUpdate = false;
        }

        // The reset flag is cleared before ResetLight runs, so a request queued again inside
        // ResetLight is retried next frame.
        if (queueLightReset)
        {
            queueLightReset = false;
            ResetLight();
        }
    }

    private void RegisterLight()
    {
        // Requires the component to be enabled and active, so a visibility event or a reset that
        // arrives while disabled does not register the light.
        if (GraphicsModule<UberObjectManager>.Instance != null && enabled && gameObject.activeInHierarchy)
        {
            GraphicsModule<UberObjectManager>.Instance.RegisterLight(this);
        }
    }

    private void UnregisterLight()
    {
        if (GraphicsModule<UberObjectManager>.Instance != null)
        {
            GraphicsModule<UberObjectManager>.Instance.UnregisterLight(this);
        }
    }
    
    public void ResetLight()
    {
        // A directional shadow-mapped light must not settle before its shadow camera exists. The
        // reset re-queues itself every frame until UpdateShadowCamera sets
        // shadowCameraInitialized, but it still re-registers the light now.
        if (!shadowCameraInitialized && ShadowType == ShadowTypes.ShadowMap && UberLightType == UberLightTypes.Directional)
        {
            QueueLightReset();
        }

        // Unregistering first means that repeated resets leave a single registration, as long as
        // the manager's Unregister removes what Register added.
        UnregisterLight();
        RegisterLight();
    }

    public void UpdateLight()
    {
        // Order: the shadow update is only queued and runs in the next Update, the culling sphere
        // picks up the new position and Range, and then the light is re-registered.
        QueueShadowCameraUpdate();
        UpdateBoundingSphere();
        ResetLight();
    }

    private void UpdateShadowCamera()
    {
        // Runs before the early exit, so a directional light gets or resizes its shadow map even
        // when ShadowType is None.
        UpdateShadowMap();

        // Only directional lights with shadows keep a camera. Any other combination tears down the
        // existing one.
        if (ShadowType == ShadowTypes.None || UberLightType != UberLightTypes.Directional)
        {
            RemoveShadowCamera();
            return;
        }

        // An existing child UberShadowCamera is reused before a new one is created, for example
        // one that survives an edit-mode reload.
        if (UberShadowCam == null)
        {
            UberShadowCam = GetComponentInChildren<UberShadowCamera>();
        }

        if (ShadowCam == null)
        {
            ShadowCam = UberShadowCam?.GetComponent<Camera>();
        }

        if (UberShadowCam == null || ShadowCam == null)
        {
            CreateShadowCamera();
        }

        if (UberLightType == UberLightTypes.Directional)
        {
            ShadowCam.farClipPlane = ShadowVolumeRange;
            ShadowCam.orthographic = true;
            // orthographicSize is half the view height, so ShadowVolumeSize 20 gives 10 and covers
            // a 20×20 unit area.
            ShadowCam.orthographicSize = ShadowVolumeSize / 2f;
        }

        if (ShadowCasterShader == null)
        {
            GetShadowCasterShader();
        }

        if (UberShadowCam.ParentUberLight == null)
        {
            UberShadowCam.ParentUberLight = this;
        }

        // Initialize runs on every update, not only when the camera is first created, so parameter
        // changes reach the shadow camera.
        UberShadowCam.Initialize();
        shadowCameraInitialized = true;
    }

    private void CreateShadowCamera()
    {
        GameObject shadowCamGB = new GameObject("ShadowCamera");
        
        // As a child at local zero with identity rotation, the camera moves and turns with the
        // light without any extra code.
        shadowCamGB.transform.parent = transform;
        shadowCamGB.transform.localPosition = Vector3.zero;
        shadowCamGB.transform.localRotation = Quaternion.identity;

        ShadowCam = shadowCamGB.AddComponent<Camera>();
        ShadowCam.clearFlags = CameraClearFlags.SolidColor;
        // Cleared texels take the value ShadowVolumeRange, which is also the far clip plane. Empty
        // areas of the RFloat map then read as the farthest possible depth.
        // Depth -10 makes this camera render before cameras with a higher depth value.
        ShadowCam.depth = -10;
        ShadowCam.nearClipPlane = 0;

        UberShadowCam = shadowCamGB.AddComponent<UberShadowCamera>();
        UberShadowCam.ParentUberLight = this;
        ShadowCam.enabled = true;
    }

    private void RemoveShadowCamera()
    {
        shadowCameraInitialized = false;
        // In edit mode Destroy cannot be used, so DestroyImmediate removes the object at once. In
        // play mode Destroy defers removal to the end of the frame.
        if (Application.isPlaying)
        {
            if (ShadowCam != null)
            {
                // The shadow map is released while ShadowCam is still set, so ReleaseShadowMap can
                // clear the camera's targetTexture before the object goes away.
                ReleaseShadowMap();
                Destroy(ShadowCam.gameObject);
                ShadowCam = null;
            }
        }
        else
        {
            if (ShadowCam != null)
            {
                ReleaseShadowMap();
                DestroyImmediate(ShadowCam.gameObject);
                ShadowCam = null;
            }
        }
    }

    public void UpdateShadowMap()
    {
        if (UberLightType == UberLightTypes.Directional)
        {
            // The map is square and is rebuilt when it is missing or its width differs from the
            // manager's resolution, so changing the global resolution is picked up on the next
            // shadow update. This reads the manager instance without a null check.
            if (ShadowMap == null || ShadowMap.width != (int)GraphicsModule<UberObjectManager>.Instance.ShadowMapResolution)
            {
                ReleaseShadowMap();

                // Single-channel 32-bit float colour plus a 32-bit depth buffer. Clamp stops
                // samples outside the map from wrapping to the opposite edge.
                ShadowMap = new RenderTexture((int)GraphicsModule<UberObjectManager>.Instance.ShadowMapResolution, (int)GraphicsModule<UberObjectManager>.Instance.ShadowMapResolution, 32, RenderTextureFormat.RFloat)
                {
                    name = "ShadowMap",
                    wrapMode = TextureWrapMode.Clamp,
                    filterMode = GraphicsModule<UberObjectManager>.Instance.ShadowDepthMapFilter
                };
            }
        }
    }

    public void ReleaseShadowMap()
    {
        if (ShadowMap != null)
        {
            // Any remaining references to the texture are detached first, so neither the active
            // target nor the camera points at a released texture.
            if (RenderTexture.active == ShadowMap)
            {
                RenderTexture.active = null;
            }

            if (ShadowCam != null)
            {
                ShadowCam.targetTexture = null;
            }
            ShadowMap.Release();
            ShadowMap = null;
        }
    }

    private void GetShadowCasterShader()
    {
        // Only when the UberObjectManager instance exists is the shader read from the
        // UberResources instance; otherwise it stays null and is looked up again on the next
        // shadow update.
        if (GraphicsModule<UberObjectManager>.Instance != null)
        {
            ShadowCasterShader = GraphicsModule<UberResources>.Instance.ShadowCasterShader;
        }
    }

    /// <summary>
    /// ShadowMatrix has a private setter, so other code writes it only through this method.
    /// </summary>
    public void SetShadowMatrix(Matrix4x4 matrix)
    {
        ShadowMatrix = matrix;
    }

    private void SetupCullingGroup()
    {
        if (cullingGroup == null)
        {
            cullingGroup = new CullingGroup();
            // The main camera is captured only when the group is created, so a main camera swapped
            // in later is not used for culling.
            cullingGroup.targetCamera = Camera.main;
            cullingGroup.SetBoundingSpheres(boundingSpheres);
            cullingGroup.SetBoundingSphereCount(1);
        }

        // Subscribed on every call, but RemoveCullingGroup disposes the group and nulls it on
        // disable, so each enable works with a new group and a single handler.
        cullingGroup.onStateChanged += OnStateChanged;
        UpdateBoundingSphere();
    }

    private void RemoveCullingGroup()
    {
        if (cullingGroup != null)
        {
            cullingGroup.onStateChanged -= OnStateChanged;
            cullingGroup.Dispose();
            cullingGroup = null;
        }
    }

    private void UpdateBoundingSphere()
    {
        // The radius is Range; with position (0,0,0) and Range 10, the light counts as visible
        // while any part of the 10-unit sphere is in view.
        boundingSpheres[0] = new BoundingSphere(transform.position, Range);
        if (cullingGroup != null)
        {
            cullingGroup.SetBoundingSpheres(boundingSpheres);
            cullingGroup.SetBoundingSphereCount(1);
        }
    }

    private void OnStateChanged(CullingGroupEvent sphere)
    {
        // Directional lights skip visibility culling and stay registered whatever the sphere
        // state.
        if (UberLightType == UberLightTypes.Directional) return;
        
        // Becoming visible registers the light and becoming invisible unregisters it, so the
        // manager tracks only lights that might affect the view.
        if (sphere.hasBecomeVisible)
        {
            RegisterLight();
        }
        else if (sphere.hasBecomeInvisible)
        {
            UnregisterLight();
        }
    }
}
