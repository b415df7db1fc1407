/*
 * Drives a Unity camera's post-processing by recording three command buffers and attaching them to
 * camera events: ambient occlusion, bloom, and a final full-screen composite. Work is driven by
 * three dirty flags, raised by the property setters, by OnValidate and by the static
 * UberCameraEventHandler events. Update consumes those flags in a fixed order: re-fetch the
 * profile, re-attach the buffers, then refresh material values and re-record the buffers. OnEnable
 * builds keywords and materials before the first buffer setup, and OnDisable detaches every buffer
 * and unsubscribes. Per-effect values come from a profile, taken either from a serialized field or
 * from the last volume in the object manager's list, while shared tuning such as sample counts and
 * resolution scales comes from the quality settings singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UberUtilities;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Controls rendering pipeline and all post-processing effects.
/// </summary>
[ExecuteInEditMode, RequireComponent(typeof(Camera))]
public class UberCamera : MonoBehaviour
{
    /// <summary>
    /// Cached in Initialize; the Add and Remove helpers return early while it is still null.
    /// </summary>
    private Camera cam = null;

    private Shader ssaoShader = null;
    private Material ssaoMaterial = null;
    private CommandBuffer ssaoBuffer = null;
    /// <summary>
    /// Holds the event the SSAO buffer was last attached to. Removal must name that same event, so
    /// this value has to stay unchanged until the buffer has been removed.
    /// </summary>
    private CameraEvent ssaoBufferEvent;

    private Shader bloomShader = null;
    private Material bloomMaterial = null;
    private CommandBuffer bloomBuffer = null;
    /// <summary>
    /// Same role as ssaoBufferEvent, for the bloom buffer; it follows the render order at the time
    /// of the last setup, which can differ from the current order until the next setup runs.
    /// </summary>
    private CameraEvent bloomBufferEvent;

    private Shader postProcessShader = null;
    private Material postProcessMaterial = null;
    private CommandBuffer postProcessBuffer = null;
    /// <summary>
    /// Same role for the composite buffer; the PostProcessRenderOrder setter relies on it still
    /// naming the old event when it detaches the buffer.
    /// </summary>
    private CameraEvent postProcessBufferEvent;

    /// <summary>
    /// Regenerated on every buffer setup that enables SSAO, then bound to the SSAO material as
    /// _RandomNoiseTex.
    /// </summary>
    private Texture2D noiseTexture = null;
    /// <summary>
    /// Replaced wholesale by UpdateSSAOMaterial; its length of 64 matches the array
    /// GenerateSSAOKernel returns.
    /// </summary>
    private Vector4[] ssaoKernel = new Vector4[64];

    /// <summary>
    /// Dirty flags read and cleared by Update, so any number of changes within one frame collapse
    /// into a single rebuild.
    /// </summary>
    private bool profilesChanged = false;
    private bool propertiesChanged = false;
    private bool commandBuffersChanged = false;

    /// <summary>
    /// Both start at zero, so the first Update with a camera of nonzero size reports a resolution
    /// change and refreshes properties.
    /// </summary>
    private int lastWidth = 0;
    private int lastHeight = 0;

    #region PublicVariables

    /// <summary>
    /// Force Off: Force disable Post Process effects regardless of quality settings.
    /// Off: Depends on quality settings.
    /// Force On: Force Enable Post Process effects regardless of quality settings. 
    /// </summary>
    [SerializeField] private UberCameraEnums.PostProcessStateType _postProcessState = UberCameraEnums.PostProcessStateType.UseQualitySettings;
    public UberCameraEnums.PostProcessStateType PostProcessState
    {
        get
        {
            return _postProcessState;
        }
        private set
        {
            _postProcessState = value;
            // Both flags are raised because the state decides PostProcessEnabled, which in turn
            // decides whether any buffer is attached at all.
            this.commandBuffersChanged = true;
            this.propertiesChanged = true;
        }
    }

    /// <summary>
    /// Helper bool to see if post process is enabled.
    /// </summary>
    public bool PostProcessEnabled
    {
        get
        {
            // ForceOn is always true, UseQualitySettings defers to the quality-settings flag, and
            // every other state yields false.
            return (_postProcessState == UberCameraEnums.PostProcessStateType.UseQualitySettings && GraphicsModule<UberQualitySettings>.Instance.PostProcessEanbled) || _postProcessState == UberCameraEnums.PostProcessStateType.ForceOn;
        }
    }

    /// <summary>
    /// Determines where to fetch Post Process Properties.
    /// Volumes: Post Process properties will be set by colliding with any collider with a Post Process Volume component and a Post Process Profile assigned to it.
    /// Profile: Post Process Properties will fetched from a Post Process Profile component assigned to this camera. 
    /// </summary>
    [SerializeField] private UberCameraEnums.PostProcessSourceType _postProcessSource = UberCameraEnums.PostProcessSourceType.Volumes;
    public UberCameraEnums.PostProcessSourceType PostProcessSource
    {
        get
        {
            return _postProcessSource;
        }
        private set
        {
            _postProcessSource = value;
            // The profile flag is also needed, since only UpdatePostProcessProfile reads the
            // source.
            this.profilesChanged = true;
            this.commandBuffersChanged = true;
            this.propertiesChanged = true;
        }
    }

    /// <summary>
    /// Post Process pixel shader effect will be applied after selected event.
    /// AfterOpaques: Applies post process after camera finishes rendering opaques.
    /// AfterTransparents: Applies post process after camera finishes rendering transparents.
    /// AfterEverything: Applies post process after camera finishes rendering everything.
    /// </summary>
    [SerializeField] private UberCameraEnums.RenderOrderType _postProcessRenderOrder = UberCameraEnums.RenderOrderType.AfterTransparents;
    public UberCameraEnums.RenderOrderType PostProcessRenderOrder
    {
        get
        {
            return _postProcessRenderOrder;
        }
        private set
        {
            // Detaches the composite buffer while postProcessBufferEvent still names the old
            // event. The raised flags then make the next Update re-attach both bloom and composite
            // at the event for the new order.
            RemoveCommandBuffer(cam, postProcessBuffer, postProcessBufferEvent);
            _postProcessRenderOrder = value;
            this.commandBuffersChanged = true;
            this.propertiesChanged = true;
        }
    }

    /// <summary>
    /// Serialized Post Process Profile if Post Process Source is set to Profile.
    /// </summary>
    [SerializeField] private UberPostProcessProfile _postProcessProfileInternal = null;
    public UberPostProcessProfile PostProcessProfileInternal
    {
        get
        {
            return _postProcessProfileInternal;
        }
        private set
        {
            // Raises no flag, so a new serialized profile is only read once profilesChanged is
            // raised elsewhere, for example by OnValidate or by the profiles event.
            _postProcessProfileInternal = value;
        }
    }

    /// <summary>
    /// Current Post Process Profile.
    /// </summary>
    [SerializeField] private UberPostProcessProfile _postProcessProfile = null;
    public UberPostProcessProfile PostProcessProfile
    {
        get
        {
            return _postProcessProfile;
        }
        private set
        {
            // Assigned only by UpdatePostProcessProfile; while it is null, all buffers stay
            // detached and all material updates are skipped.
            _postProcessProfile = value;
        }
    }

    /// <summary>
    /// Only for debugging. Assign a Debug Texture that will be blit last into the frame.
    /// </summary>
    [SerializeField] private Texture2D _debugTexture = null;
    public Texture2D DebugTexture
    {
        get
        {
            return _debugTexture;
        }
        private set
        {
            _debugTexture = value;
            // Read only when the composite material is refreshed, so the properties flag is
            // enough.
            this.propertiesChanged = true;
        }
    }

    /// <summary>
    /// Only for debugging.
    /// </summary>
    [SerializeField, Range(-1f, 1f)] private float _debugSlider = 0;
    public float DebugSlider
    {
        get
        {
            return _debugSlider;
        }
        private set
        {
            _debugSlider = value;
            this.propertiesChanged = true;
        }
    }

    #endregion

    #region PrivateVariables

    /// <summary>
    /// Handles created in CreateShaderKeywords and toggled by the composite buffer according to the
    /// profile's enable flags.
    /// </summary>
    private GlobalKeyword ssaoKeyword;
    private GlobalKeyword bloomKeyword;
    private GlobalKeyword distortionKeyword;
    private GlobalKeyword chromaticAberrationKeyword;
    private GlobalKeyword vignetteKeyword;
    private GlobalKeyword colorLutKeyword;
    private GlobalKeyword colorCorrectionKeyword;

    #endregion

    /// <summary>
    /// Order matters here. cam must be cached before setup attaches anything, and the materials
    /// must exist first, because SetupCommandBuffers skips any effect whose material is null.
    /// </summary>
    private void Initialize()
    {
        cam = GetComponent<Camera>();
        // Requests the camera depth texture that the SSAO passes read; Update requests it again
        // whenever SSAO is enabled.
        cam.depthTextureMode = DepthTextureMode.Depth;

        CreateShaderKeywords();

        CreateSSAOMaterial();
        CreateBloomMaterial();
        CreatePostProcessMaterial();

        SetupCommandBuffers();
    }

    /// <summary>
    /// Initialization runs before subscribing. The setup inside it uses whatever profile is already
    /// serialized in _postProcessProfile; if that is null, the profile is fetched on the next
    /// Update.
    /// </summary>
    private void OnEnable()
    {
        Initialize();

        UberCameraEventHandler.OnProfilesChanged += this.HandleOnProfilesChanged;
        UberCameraEventHandler.OnPropertiesChanged += this.HandleOnPropertiesChanged;
        UberCameraEventHandler.OnCommandBuffersChanged += this.HandleOnCommandBuffersChanged;
    }

    private void OnDisable()
    {
        // All buffers are detached here.
        RemoveCommandBuffer(cam, ssaoBuffer, ssaoBufferEvent);
        RemoveCommandBuffer(cam, bloomBuffer, bloomBufferEvent);
        RemoveCommandBuffer(cam, postProcessBuffer, postProcessBufferEvent);

        // The handler events are static, so without unsubscribing they would keep a reference to
        // this component and keep raising its flags after it is disabled.
        UberCameraEventHandler.OnProfilesChanged -= this.HandleOnProfilesChanged;
        UberCameraEventHandler.OnPropertiesChanged -= this.HandleOnPropertiesChanged;
        UberCameraEventHandler.OnCommandBuffersChanged -= this.HandleOnCommandBuffersChanged;
    }

    /// <summary>
    /// The handlers only raise flags; the actual work waits for Update, so repeated events within a
    /// frame cost one rebuild.
    /// </summary>
    private void HandleOnProfilesChanged()
    {
        this.profilesChanged = true;
    }

    private void HandleOnPropertiesChanged()
    {
        this.propertiesChanged = true;
    }

    private void HandleOnCommandBuffersChanged()
    {
        this.commandBuffersChanged = true;
    }

    /// <summary>
    /// State of the linear congruential generator in PseudoRandom. GenerateSSAOKernel resets it, so
    /// each kernel depends only on the seed passed in.
    /// </summary>
    private long currentSeed = 0;

    /// <summary>
    /// Inspector edits write the serialized fields directly and bypass the property setters, so
    /// every flag is raised to cover whichever field changed.
    /// </summary>
    public void OnValidate()
    {
        this.commandBuffersChanged = true;
        this.propertiesChanged = true;
        this.profilesChanged = true;
    }

    /// <summary>
    /// Camera matrices change whenever the camera moves, so unlike the other SSAO values they are
    /// pushed every frame rather than on the properties flag. LateUpdate runs after all Update
    /// calls, so the matrices reflect the camera's pose for this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (this.PostProcessProfile != null && this.PostProcessEnabled && (bool)this.PostProcessProfile.SSAOEnabled)
        {
            this.UpdateCameraToWorldMatrix();
        }
    }

    /// <summary>
    /// Flags are handled in dependency order. A new profile raises the buffer and property flags
    /// itself, and because those checks come later in this method they are consumed in the same
    /// frame.
    /// </summary>
    private void Update()
    {
        // A missing profile is re-fetched every frame, so a volume or profile that appears later
        // is picked up without any event.
        if (this.PostProcessProfile == null)
        {
            this.UpdatePostProcessProfile();
        }

        // SSAO and bloom target sizes are computed from the camera's pixel size when their buffers
        // are recorded, so a resize must re-record them; going from 1920x1080 to 1280x720, for
        // example, re-allocates every temporary target at the new size.
        if (this.DetectResolutionChange())
        {
            this.propertiesChanged = true;
        }

        if (profilesChanged)
        {
            // Each flag is cleared before its work runs, so a flag raised during that work stays
            // set instead of being wiped.
            this.profilesChanged = false;
            this.UpdatePostProcessProfile();
        }
        if (this.commandBuffersChanged)
        {
            this.commandBuffersChanged = false;
            SetupCommandBuffers();
        }
        // This path refreshes material values and re-records the buffers in place without
        // re-attaching them. A buffer that SetupCommandBuffers never created is skipped by the
        // null checks inside the Update*Buffer methods.
        if (this.propertiesChanged)
        {
            this.propertiesChanged = false;
            if (this.PostProcessProfile != null)
            {
                if ((bool)this.PostProcessProfile.SSAOEnabled && ssaoMaterial != null)
                {
                    cam.depthTextureMode = DepthTextureMode.Depth;
                }
                if (this.PostProcessEnabled)
                {
                    if ((bool)this.PostProcessProfile.SSAOEnabled && ssaoMaterial != null)
                    {
                        this.UpdateSSAOMaterial();
                        this.UpdateSSAOBuffer();
                    }
                    if ((bool)this.PostProcessProfile.BloomEnabled && bloomMaterial != null)
                    {
                        this.UpdateBloomMaterial();
                        this.UpdateBloomBuffer();
                    }
                    if (postProcessMaterial != null)
                    {
                        this.UpdatePostProcessMaterial();
                        this.UpdatePostProcessBuffer();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Updates current Post Process Profile either from Profile or Post Process Volumes.
    /// </summary>
    public void UpdatePostProcessProfile()
    {
        // In Profile mode the serialized profile is used as is. Otherwise the last registered
        // volume wins, and a null or empty volume list yields null, which leaves everything
        // detached at the next setup.
        if (this.PostProcessSource == UberCameraEnums.PostProcessSourceType.Profile)
        {
            this.PostProcessProfile = this.PostProcessProfileInternal;
        }
        else
        {
            this.PostProcessProfile = GetLastVolumeProfile(GraphicsModule<UberObjectManager>.Instance.PostProcessVolumes);
        }

        // Both flags are raised because a different profile can enable different effects and
        // carries different values.
        this.commandBuffersChanged = true;
        this.propertiesChanged = true;
    }

    /// <summary>
    /// Updates SSAO material properties.
    /// </summary>
    private void UpdateSSAOMaterial()
    {
        if (ssaoMaterial == null)
        {
            return;
        }

        // The fixed seed makes the kernel identical on every refresh, so re-recording never
        // changes the sampling pattern. A sample count above 64 makes GenerateSSAOKernel throw
        // IndexOutOfRangeException, and a negative count gives an all-zero kernel.
        ssaoKernel = GenerateSSAOKernel(GraphicsModule<UberQualitySettings>.Instance.SSAOKernelRadius, GraphicsModule<UberQualitySettings>.Instance.SSAOKernelSamples, 665);

        ssaoMaterial.SetVectorArray("_SSAOKernel", ssaoKernel);
        // All 64 entries are uploaded; the sample count is passed alongside them.
        ssaoMaterial.SetInt("_SSAOKernelSamples", GraphicsModule<UberQualitySettings>.Instance.SSAOKernelSamples);
        ssaoMaterial.SetFloat("_SSAOKernelRadius", GraphicsModule<UberQualitySettings>.Instance.SSAOKernelRadius);
        ssaoMaterial.SetFloat("_SSAOFactor", GraphicsModule<UberQualitySettings>.Instance.SSAOFactor);
        ssaoMaterial.SetFloat("_SSAOBias", GraphicsModule<UberQualitySettings>.Instance.SSAOBias);

        ssaoMaterial.SetInt("_SSAOFilterKernelSize", GraphicsModule<UberQualitySettings>.Instance.SSAOFilterKernelSize);
        ssaoMaterial.SetFloat("_SSAOFilterRadius", GraphicsModule<UberQualitySettings>.Instance.SSAOFilterRadius);
        ssaoMaterial.SetFloat("_SSAOFilterDepthThreshold", GraphicsModule<UberQualitySettings>.Instance.SSAOFilterDepthThreshold);
        ssaoMaterial.SetFloat("_SSAOFilterNormalThreshold", GraphicsModule<UberQualitySettings>.Instance.SSAOFilterNormalThreshold);

        // The same three profile values are also written to the composite material by
        // UpdatePostProcessMaterial.
        ssaoMaterial.SetFloat("_SSAOIntensity", this.PostProcessProfile.SSAOIntensity);
        ssaoMaterial.SetVector("_SSAORemap", this.PostProcessProfile.SSAORemap);
        ssaoMaterial.SetColor("_SSAOColor", this.PostProcessProfile.SSAOColor);
    }

    /// <summary>
    /// Updates SSAO command buffer.
    /// </summary>
    private void UpdateSSAOBuffer()
    {
        if (ssaoBuffer == null)
        {
            return;
        }

        // Clear discards the previously recorded commands, so the same buffer object can stay
        // attached while its contents are replaced.
        ssaoBuffer.Clear();

        // The resolution-scale enum is used as an integer divisor. With a value of 2, for example,
        // 1920x1080 gives a 960x540 map, and the integer division drops any remainder.
        int SSAOMapWidth = cam.pixelWidth / (int)GraphicsModule<UberQualitySettings>.Instance.SSAOResolutionScale;
        int SSAOMapHeight = cam.pixelHeight / (int)GraphicsModule<UberQualitySettings>.Instance.SSAOResolutionScale;

        int depthNormalsRTID = Shader.PropertyToID("_DepthNormalsRT");
        ssaoBuffer.GetTemporaryRT(depthNormalsRTID, SSAOMapWidth, SSAOMapHeight, 0, FilterMode.Bilinear, RenderTextureFormat.ARGBHalf);
        // Pass 0 reads the camera depth and writes into this half-float target, which pass 1 reads
        // next.
        ssaoBuffer.Blit(BuiltinRenderTextureType.Depth, depthNormalsRTID, ssaoMaterial, 0);

        int ssaoRTID = Shader.PropertyToID("_SSAORT");
        ssaoBuffer.GetTemporaryRT(ssaoRTID, SSAOMapWidth, SSAOMapHeight, 0, FilterMode.Bilinear);
        // Pass 1 writes the unfiltered occlusion into _SSAORT at the same reduced size.
        ssaoBuffer.Blit(depthNormalsRTID, ssaoRTID, ssaoMaterial, 1);

        // These two track which blur targets were allocated, so that the release step below frees
        // exactly those; with no filter selected, lastRT stays the unfiltered map.
        int prevRTID = ssaoRTID;
        int lastRT = ssaoRTID;

        // A separable filter runs the same pass twice, first along x and then along y, with the
        // direction set as a global vector recorded just before each Blit. The filter enum's
        // integer value is used directly as the shader pass index.
        if (GraphicsModule<UberQualitySettings>.Instance.SSAOFilter == UberCameraEnums.SSAOFilterType.BilateralBlurSeparable || GraphicsModule<UberQualitySettings>.Instance.SSAOFilter == UberCameraEnums.SSAOFilterType.MedianSeparable)
        {
            int ssaoBlurHorizontalRTID = Shader.PropertyToID("_SSAOBlurHorizontalRT");
            int ssaoBlurVerticalRTID = Shader.PropertyToID("_SSAOBlurVerticalRT");

            ssaoBuffer.GetTemporaryRT(ssaoBlurHorizontalRTID, SSAOMapWidth, SSAOMapHeight, 0, FilterMode.Bilinear);
            ssaoBuffer.GetTemporaryRT(ssaoBlurVerticalRTID, SSAOMapWidth, SSAOMapHeight, 0, FilterMode.Bilinear);

            ssaoBuffer.SetGlobalVector("_SSAOFilterDirection", new Vector2(1.0f, 0.0f));
            ssaoBuffer.Blit(ssaoRTID, ssaoBlurHorizontalRTID, ssaoMaterial, (int)GraphicsModule<UberQualitySettings>.Instance.SSAOFilter);
            ssaoBuffer.SetGlobalVector("_SSAOFilterDirection", new Vector2(0.0f, 1.0f));
            ssaoBuffer.Blit(ssaoBlurHorizontalRTID, ssaoBlurVerticalRTID, ssaoMaterial, (int)GraphicsModule<UberQualitySettings>.Instance.SSAOFilter);

            prevRTID = ssaoBlurHorizontalRTID;
            lastRT = ssaoBlurVerticalRTID;
        }
        else if (GraphicsModule<UberQualitySettings>.Instance.SSAOFilter == UberCameraEnums.SSAOFilterType.Median)
        {
            // The non-separable median runs once, writing into the vertical target only.
            int ssaoBlurVerticalRTID = Shader.PropertyToID("_SSAOBlurVerticalRT");

            ssaoBuffer.GetTemporaryRT(ssaoBlurVerticalRTID, SSAOMapWidth, SSAOMapHeight, 0, FilterMode.Bilinear);

            ssaoBuffer.Blit(ssaoRTID, ssaoBlurVerticalRTID, ssaoMaterial, (int)GraphicsModule<UberQualitySettings>.Instance.SSAOFilter);

            lastRT = ssaoBlurVerticalRTID;
        }

        // Pass 5 writes onto the camera target, reading lastRT, whichever of the three filter
        // branches produced it.
        ssaoBuffer.Blit(lastRT, BuiltinRenderTextureType.CameraTarget, ssaoMaterial, 5);

        // Release mirrors allocation: the two base targets are always released, and the blur
        // targets only under the same filter condition that allocated them.
        ssaoBuffer.ReleaseTemporaryRT(ssaoRTID);
        ssaoBuffer.ReleaseTemporaryRT(depthNormalsRTID);

        if (GraphicsModule<UberQualitySettings>.Instance.SSAOFilter == UberCameraEnums.SSAOFilterType.BilateralBlurSeparable || GraphicsModule<UberQualitySettings>.Instance.SSAOFilter == UberCameraEnums.SSAOFilterType.MedianSeparable)
        {
            ssaoBuffer.ReleaseTemporaryRT(prevRTID);
            ssaoBuffer.ReleaseTemporaryRT(lastRT);
        }
        else if (GraphicsModule<UberQualitySettings>.Instance.SSAOFilter == UberCameraEnums.SSAOFilterType.Median)
        {
            ssaoBuffer.ReleaseTemporaryRT(lastRT);
        }
    }

    /// <summary>
    /// Updates Bloom material properties.
    /// </summary>
    private void UpdateBloomMaterial()
    {
        if (bloomMaterial == null)
        {
            return;
        }

        // Values written here are read by the passes that UpdateBloomBuffer records; the composite
        // material receives its own copies.
        bloomMaterial.SetFloat("_BloomThreshold", this.PostProcessProfile.BloomThreshold);
        bloomMaterial.SetFloat("_BloomThresholdSoftness", this.PostProcessProfile.BloomThresholdSoftness);
        bloomMaterial.SetFloat("_BloomBrightnessClamp", this.PostProcessProfile.BloomBrightnessClamp);
        bloomMaterial.SetFloat("_BloomFalloff", this.PostProcessProfile.BloomFalloff);
        bloomMaterial.SetFloat("_BloomIntensity", this.PostProcessProfile.BloomIntensity);
    }

    /// <summary>
    /// Persistent target that holds the finished bloom after all temporary mips are released. It is
    /// bound globally as _BloomRT for the composite pass that runs after the bloom buffer.
    /// </summary>
    private RenderTexture bloomRT = null;

    /// <summary>
    /// Updates Bloom command buffer.
    /// </summary>
    private void UpdateBloomBuffer()
    {
        if (bloomBuffer == null)
        {
            return;
        }

        bloomBuffer.Clear();

        // Index i in the downsample list is mip level i, and the same index in the upsample list
        // is its upsampled counterpart. Weight i scales the contribution blitted into upsample
        // target i.
        List<int> bloomDSMipRTIDList = new List<int>();
        List<int> bloomUSMipRTIDList = new List<int>();
        List<float> bloomWeightList = new List<float>();

        int bloomMapWidth = cam.pixelWidth / (int)GraphicsModule<UberQualitySettings>.Instance.BloomResolutionScale;
        int bloomMapHeight = cam.pixelHeight / (int)GraphicsModule<UberQualitySettings>.Instance.BloomResolutionScale;

        int bloomDSMipRTID = Shader.PropertyToID("_BloomDSMipRT0");
        bloomBuffer.GetTemporaryRT(bloomDSMipRTID, bloomMapWidth, bloomMapHeight, 0, FilterMode.Bilinear, RenderTextureFormat.DefaultHDR);
        // Level 0 is filled from the camera target by the prefilter pass, whose pass index is the
        // prefilter enum's integer value.
        bloomBuffer.Blit(BuiltinRenderTextureType.CameraTarget, bloomDSMipRTID, bloomMaterial, (int)GraphicsModule<UberQualitySettings>.Instance.BloomPreFilter);
        bloomDSMipRTIDList.Add(bloomDSMipRTID);

        int bloomUSMipRTID = Shader.PropertyToID("_BloomUSMipRT0");
        bloomBuffer.GetTemporaryRT(bloomUSMipRTID, bloomMapWidth, bloomMapHeight, 0, FilterMode.Bilinear, RenderTextureFormat.DefaultHDR);
        bloomUSMipRTIDList.Add(bloomUSMipRTID);

        // A created RenderTexture is resized by releasing it, changing its size and creating it
        // again; a new texture is built only on first use.
        if (bloomRT == null || bloomRT.width != bloomMapWidth || bloomRT.height != bloomMapHeight)
        {
            if (bloomRT != null)
            {
                bloomRT.Release();
                bloomRT.width = bloomMapWidth;
                bloomRT.height = bloomMapHeight;
                bloomRT.Create();
            }
            else
            {
                this.bloomRT = new RenderTexture(bloomMapWidth, bloomMapHeight, 0, RenderTextureFormat.DefaultHDR);
                this.bloomRT.filterMode = FilterMode.Bilinear;
            }
        }

        int w = bloomMapWidth;
        int h = bloomMapHeight;
        int level = 1;

        float currBloomWeight = 1;
        bloomWeightList.Add(currBloomWeight);

        // Mips halve until either side is at or below BloomMinMipSize. A 960x540 map with a
        // minimum of 16, for example, yields 480x270, 240x135, 120x67, 60x33 and 30x16, then stops
        // because 16 is not above 16, giving six levels in each list.
        while (w > GraphicsModule<UberQualitySettings>.Instance.BloomMinMipSize && h > GraphicsModule<UberQualitySettings>.Instance.BloomMinMipSize)
        {
            w /= 2;
            h /= 2;

            bloomDSMipRTID = Shader.PropertyToID("_BloomDSMipRT" + level);
            bloomBuffer.GetTemporaryRT(bloomDSMipRTID, w, h, 0, FilterMode.Bilinear, RenderTextureFormat.DefaultHDR);
            // Each level is downsampled from the previous level, not from level 0.
            bloomBuffer.Blit(bloomDSMipRTIDList[level - 1], bloomDSMipRTID, bloomMaterial, (int)GraphicsModule<UberQualitySettings>.Instance.BloomDownsampleFilter);
            bloomDSMipRTIDList.Add(bloomDSMipRTID);

            bloomUSMipRTID = Shader.PropertyToID("_BloomUSMipRT" + level);
            bloomBuffer.GetTemporaryRT(bloomUSMipRTID, w, h, 0, FilterMode.Bilinear, RenderTextureFormat.DefaultHDR);
            bloomUSMipRTIDList.Add(bloomUSMipRTID);

            // The weight for level L is Lerp(1, L+1, falloff). With falloff 0 every weight is 1,
            // and with falloff 1 level L weighs L+1, so a higher falloff favors the coarser mips.
            currBloomWeight = Mathf.Lerp(1f, (level + 1), this.PostProcessProfile.BloomFalloff);
            bloomWeightList.Add(currBloomWeight);
            level++;
        }

        // The last weight is dropped because upsampling writes only levels 0 to count minus 2. Six
        // levels with falloff 0.5, for example, leave weights 1, 1.5, 2, 2.5 and 3, which sum to
        // 10 and normalize to 0.1, 0.15, 0.2, 0.25 and 0.3. If the mip loop never ran, the list
        // ends up empty and no division happens.
        bloomWeightList.RemoveAt(bloomWeightList.Count - 1);
        float totalBloomDFWeight = bloomWeightList.Sum();

        for (int i = 0; i < bloomWeightList.Count; i++)
        {
            bloomWeightList[i] /= totalBloomDFWeight;
        }

        int lastMipIndex = bloomUSMipRTIDList.Count - 2;

        // Upsampling runs from coarse to fine. Step i reads downsampled level i+1, takes the
        // previous step's output at i+1 as _UpsampledMipLast (black on the first step), and writes
        // upsample target i with weight i.
        for (int i = lastMipIndex; i >= 0; --i)
        {
            if (i == lastMipIndex)
            {
                bloomBuffer.SetGlobalTexture("_UpsampledMipLast", Texture2D.blackTexture);
            }
            else
            {
                bloomBuffer.SetGlobalTexture("_UpsampledMipLast", bloomUSMipRTIDList[i + 1]);
            }

            bloomBuffer.SetGlobalFloat("_BloomWeight", bloomWeightList[i]);
            bloomBuffer.Blit(bloomDSMipRTIDList[i + 1], bloomUSMipRTIDList[i], bloomMaterial, (int)GraphicsModule<UberQualitySettings>.Instance.BloomUpsampleFilter);
        }

        // After the loop, upsample target 0 holds the accumulated result; it is copied into the
        // persistent bloomRT before the temporaries are released.
        bloomBuffer.Blit(bloomUSMipRTIDList[0], bloomRT);
        bloomBuffer.SetGlobalTexture("_BloomRT", bloomRT);

        for (int i = 0; i < bloomDSMipRTIDList.Count; i++)
        {
            bloomBuffer.ReleaseTemporaryRT(bloomDSMipRTIDList[i]);
        }

        for (int i = 0; i < bloomUSMipRTIDList.Count; i++)
        {
            bloomBuffer.ReleaseTemporaryRT(bloomUSMipRTIDList[i]);
        }
    }

    /// <summary>
    /// Updates Post Process material properties.
    /// </summary>
    private void UpdatePostProcessMaterial()
    {
        if (postProcessMaterial == null)
        {
            return;
        }

        // The composite material receives its own copies of the SSAO and bloom profile values,
        // separate from the effect materials.
        postProcessMaterial.SetFloat("_SSAOIntensity", this.PostProcessProfile.SSAOIntensity);
        postProcessMaterial.SetVector("_SSAORemap", this.PostProcessProfile.SSAORemap);
        postProcessMaterial.SetColor("_SSAOColor", this.PostProcessProfile.SSAOColor);

        postProcessMaterial.SetFloat("_BloomThreshold", this.PostProcessProfile.BloomThreshold);
        postProcessMaterial.SetFloat("_BloomFalloff", this.PostProcessProfile.BloomFalloff);
        postProcessMaterial.SetFloat("_BloomIntensity", this.PostProcessProfile.BloomIntensity);
        postProcessMaterial.SetFloat("_BloomBlend", this.PostProcessProfile.BloomBlend);

        postProcessMaterial.SetFloat("_DistortionIntensity", this.PostProcessProfile.DistortionIntensity);

        postProcessMaterial.SetFloat("_ChromaticAberrationIntensity", this.PostProcessProfile.ChromaticAberrationIntensity);

        postProcessMaterial.SetFloat("_VignetteOpacity", this.PostProcessProfile.VignetteOpacity);
        postProcessMaterial.SetFloat("_VignetteFalloff", this.PostProcessProfile.VignetteFalloff);
        postProcessMaterial.SetFloat("_VignetteSoftness", this.PostProcessProfile.VignetteSoftness);
        postProcessMaterial.SetColor("_VignetteColor", this.PostProcessProfile.VignetteColor);

        postProcessMaterial.SetTexture("_ColorLUT", this.PostProcessProfile.ColorLut);
        postProcessMaterial.SetFloat("_ColorLUTIntensity", this.PostProcessProfile.ColorLutIntensity);
        // Receives 0 when the profile has no LUT assigned.
        postProcessMaterial.SetInt("_ColorLUTResolution", SetLutResolution());

        postProcessMaterial.SetFloat("_ColorCorrectionBrightness", this.PostProcessProfile.ColorCorrectionBrightness);
        postProcessMaterial.SetFloat("_ColorCorrectionContrast", this.PostProcessProfile.ColorCorrectionContrast);
        postProcessMaterial.SetFloat("_ColorCorrectionSaturation", this.PostProcessProfile.ColorCorrectionSaturation);
        postProcessMaterial.SetFloat("_ColorCorrectionHueShift", this.PostProcessProfile.ColorCorrectionHueShift);

        // The debug texture and slider come from this component, not from the profile.
        postProcessMaterial.SetTexture("_DebugTex", DebugTexture);
        postProcessMaterial.SetFloat("_DebugSlider", DebugSlider);
    }

    /// <summary>
    /// Updates Post Process command buffer.
    /// </summary>
    private void UpdatePostProcessBuffer()
    {
        if (postProcessBuffer == null)
        {
            return;
        }

        postProcessBuffer.Clear();

        // Each keyword follows its profile flag. The LUT keyword also requires a LUT texture, so
        // enabling the LUT without one leaves that keyword off.
        postProcessBuffer.ToggleKeyword(ssaoKeyword, this.PostProcessProfile.SSAOEnabled);
        postProcessBuffer.ToggleKeyword(bloomKeyword, this.PostProcessProfile.BloomEnabled);
        postProcessBuffer.ToggleKeyword(distortionKeyword, this.PostProcessProfile.DistortionEnabled);
        postProcessBuffer.ToggleKeyword(chromaticAberrationKeyword, this.PostProcessProfile.ChromaticAberrationEnabled);
        postProcessBuffer.ToggleKeyword(vignetteKeyword, this.PostProcessProfile.VignetteEnabled);
        postProcessBuffer.ToggleKeyword(colorLutKeyword, this.PostProcessProfile.ColorLutEnalbed && this.PostProcessProfile.ColorLut != null);
        postProcessBuffer.ToggleKeyword(colorCorrectionKeyword, this.PostProcessProfile.ColorCorrectionEnabled);

        int screenCopyRTID = Shader.PropertyToID("_ScreenCopyRT");

        // A width and height of -1 request a target at the camera's pixel size. The copy lets the
        // composite read a snapshot rather than the target it is writing to.
        postProcessBuffer.GetTemporaryRT(screenCopyRTID, -1, -1, 0, FilterMode.Bilinear, RenderTextureFormat.DefaultHDR);
        postProcessBuffer.CopyTexture(BuiltinRenderTextureType.CameraTarget, screenCopyRTID);
        postProcessBuffer.SetRenderTarget(BuiltinRenderTextureType.CameraTarget);
        postProcessBuffer.Blit(screenCopyRTID, BuiltinRenderTextureType.CameraTarget, postProcessMaterial);
        postProcessBuffer.ReleaseTemporaryRT(screenCopyRTID);
    }

    /// <summary>
    /// Updates matrices used in SSAO.
    /// </summary>
    private void UpdateCameraToWorldMatrix()
    {
        if (ssaoMaterial == null)
        {
            return;
        }

        ssaoMaterial.SetMatrix("_WorldToCameraMatrix", cam.worldToCameraMatrix);
        ssaoMaterial.SetMatrix("_CameraToWorldMatrix", cam.cameraToWorldMatrix);
        // The product applies the world-to-camera transform first and the projection second.
        ssaoMaterial.SetMatrix("_CameraVPMatrix", cam.projectionMatrix * cam.worldToCameraMatrix);
    }

    /// <summary>
    /// Sets up all required command buffers and adds them to the camera.
    /// </summary>
    private void SetupCommandBuffers()
    {
        // Every existing buffer is detached from the event it was last added to before anything is
        // re-added, so repeated setups never attach a buffer twice.
        if (ssaoBuffer != null)
        {
            RemoveCommandBuffer(cam, ssaoBuffer, ssaoBufferEvent);
        }

        if (bloomBuffer != null)
        {
            RemoveCommandBuffer(cam, bloomBuffer, bloomBufferEvent);
        }

        if (postProcessBuffer != null)
        {
            RemoveCommandBuffer(cam, postProcessBuffer, postProcessBufferEvent);
        }

        // With no profile, all buffers stay detached, while their objects are kept for later
        // reuse.
        if (this.PostProcessProfile == null)
        {
            return;
        }
        
        if (this.PostProcessEnabled)
        {
            // Each buffer object is created once and then reused; later setups change only its
            // recorded commands and where it is attached.
            if ((bool)this.PostProcessProfile.SSAOEnabled && ssaoMaterial != null)
            {
                this.UpdateSSAOMaterial();
                noiseTexture = GenerateRandomNoise();
                ssaoMaterial.SetTexture("_RandomNoiseTex", noiseTexture);
                if (ssaoBuffer == null)
                {
                    ssaoBuffer = new CommandBuffer();
                    ssaoBuffer.name = "Screen Space Ambient Occlusion";
                }
                this.UpdateSSAOBuffer();
                // SSAO always runs after the skybox, independent of the render order setting.
                ssaoBufferEvent = CameraEvent.AfterSkybox;
                AddCommandBuffer(cam, ssaoBuffer, ssaoBufferEvent);
            }

            if ((bool)this.PostProcessProfile.BloomEnabled && bloomMaterial != null)
            {
                this.UpdateBloomMaterial();
                if (bloomBuffer == null)
                {
                    bloomBuffer = new CommandBuffer();
                    bloomBuffer.name = "Bloom";
                }
                this.UpdateBloomBuffer();
                // Bloom and the composite share the render-order event. Bloom is added first, so
                // at that event it executes before the composite that reads _BloomRT. With
                // AfterOpaques, both also land at AfterSkybox, after the SSAO buffer added above.
                bloomBufferEvent = GetCameraEvent(this._postProcessRenderOrder);
                AddCommandBuffer(cam, bloomBuffer, bloomBufferEvent);
            }

            if (postProcessMaterial != null)
            {
                this.UpdatePostProcessMaterial();
                if (postProcessBuffer == null)
                {
                    postProcessBuffer = new CommandBuffer();
                    postProcessBuffer.name = "PostProcess";
                }
                this.UpdatePostProcessBuffer();
                postProcessBufferEvent = GetCameraEvent(this._postProcessRenderOrder);
                AddCommandBuffer(cam, postProcessBuffer, postProcessBufferEvent);
            }
        }
    }

    /// <summary>
    /// Creates shader keywords to identify disabled Post Process effects.
    /// </summary>
    private void CreateShaderKeywords()
    {
        // GlobalKeyword.Create registers each name globally; the stored handles are what the
        // composite buffer toggles.
        ssaoKeyword = GlobalKeyword.Create("SSAO");
        bloomKeyword = GlobalKeyword.Create("BLOOM");
        chromaticAberrationKeyword = GlobalKeyword.Create("CHROMATIC_ABERRATION");
        vignetteKeyword = GlobalKeyword.Create("VIGNETTE");
        colorLutKeyword = GlobalKeyword.Create("COLOR_LUT");
        colorCorrectionKeyword = GlobalKeyword.Create("COLOR_CORRECTION");
        distortionKeyword = GlobalKeyword.Create("DISTORTION");
    }

    /// <summary>
    /// Creates the SSAO material.
    /// </summary>
    private void CreateSSAOMaterial()
    {
        // An existing material is kept, so re-enabling the component reuses it. A missing shader
        // logs an error and leaves the material null, which makes both SetupCommandBuffers and
        // Update skip SSAO.
        if (ssaoMaterial != null)
        {
            return;
        }

        ssaoShader = GraphicsModule<UberResources>.Instance.SSAOShader;
        if (ssaoShader != null)
        {
            ssaoMaterial = new Material(ssaoShader);
        }
        else
        {
            Debug.LogError("SSAO shader has not been found. Assign it in UberResources");
        }
    }

    /// <summary>
    /// Creates the Bloom material.
    /// </summary>
    private void CreateBloomMaterial()
    {
        // Same pattern as the SSAO material; a null result disables bloom recording.
        if (bloomMaterial != null)
        {
            return;
        }

        bloomShader = GraphicsModule<UberResources>.Instance.BloomShader;
        if (bloomShader != null)
        {
            bloomMaterial = new Material(bloomShader);
            bloomMaterial.name = "Bloom Material";
        }
        else
        {
            Debug.LogError("Bloom shader has not been found. Assign it in UberResources");
        }
    }

    /// <summary>
    /// Creates the Post Process material.
    /// </summary>
    private void CreatePostProcessMaterial()
    {
        // Same pattern; a null result disables the composite buffer, and with it the only reader
        // of _BloomRT.
        if (postProcessMaterial != null)
        {
            return;
        }

        postProcessShader = GraphicsModule<UberResources>.Instance.PostProcessShader;
        if (postProcessShader != null)
        {
            postProcessMaterial = new Material(postProcessShader);
            postProcessMaterial.name = "Post Process Material";
        }
        else
        {
            Debug.LogError("Post Process shader has not been found. Assign it in UberResources");
        }
    }

    /// <summary>
    /// Returns which CameraEvent stage post process shader 
    /// should execute its pixel shader based on selected Post Process Render Order.
    /// </summary>
    private CameraEvent GetCameraEvent(UberCameraEnums.RenderOrderType renderOrder)
    {
        // AfterEverything, and any integer cast into the enum that matches no listed case, fall to
        // the default.
        switch (renderOrder)
        {
            case UberCameraEnums.RenderOrderType.AfterOpaques:
                return CameraEvent.AfterSkybox;
            case UberCameraEnums.RenderOrderType.AfterTransparents:
                return CameraEvent.AfterForwardAlpha;
            default:
                return CameraEvent.AfterImageEffects;
        }
    }

    /// <summary>
    /// Set required LUT Resolution value for Post Process shader based on Post Process Profile property.
    /// </summary>
    /// <returns></returns>
    private int SetLutResolution()
    {
        // Only the width is checked and returned. An unsupported width logs an error but is still
        // returned, and no LUT gives 0.
        if (this.PostProcessProfile.ColorLut != null)
        {
            if (this.PostProcessProfile.ColorLut.Value.width != 64 && this.PostProcessProfile.ColorLut.Value.width != 512)
            {
                Debug.LogError("Unsupported LUT Resolutiuon. Supported Resolutions: 64x64, 512x512.");
            }

            return this.PostProcessProfile.ColorLut.Value.width;
        }

        return 0;
    }

    /// <summary>
    /// Generates a random noise texture, used in the shader to sample random vectors in screen
    /// space.
    /// </summary>
    private Texture2D GenerateRandomNoise(int width = 32, int height = 32)
    {
        // Each texel gets one UnityEngine.Random value in all three channels, so the texture is
        // grayscale. The shared generator is not reseeded here, so the result differs on every
        // call.
        Texture2D noise = new Texture2D(width, height);
        for (int y = 0; y < noise.height; ++y)
        {
            for (int x = 0; x < noise.width; ++x)
            {
                float rand = UnityEngine.Random.value;
                Color rndColor = new Color(rand, rand, rand);
                noise.SetPixel(x, y, rndColor);
            }
        }

        // Apply uploads the SetPixel writes to the GPU texture that the shader samples.
        noise.Apply();

        return noise;
    }

    /// <summary>
    /// Generates a pseudo-random number.
    /// </summary>
    private float PseudoRandom()
    {
        // The remainder keeps the magnitude below 2^31, and C# gives it the sign of the dividend,
        // so a non-negative seed stays non-negative. The long holds the product without overflow.
        // For example, seed 665 becomes 1664525*665+1013904223 = 2120813348, which the remainder
        // leaves unchanged.
        currentSeed = (1664525 * currentSeed + 1013904223) % int.MinValue;

        // Dividing by the negative int.MinValue maps a non-negative seed into (-1, 0]; for
        // example, 2120813348 gives about -0.9876.
        return currentSeed / (float)int.MinValue;
    }

    /// <summary>
    /// Generates a random point in a hemisphere.
    /// </summary>
    private Vector3 GenerateRandomPosition(float maxRadius)
    {
        // Because the inputs lie in (-1, 0], theta lies in (-π/2, 0] and cos(theta) is positive.
        // So z is never negative and every point lies in the +z hemisphere, while phi still covers
        // a full turn.
        float theta = PseudoRandom() * Mathf.PI * 0.5f;
        float phi = PseudoRandom() * Mathf.PI * 2.0f;
        float radius = maxRadius * PseudoRandom();
        // The point's distance from the origin equals the squared radius, and squaring cancels the
        // negative sign. For example, maxRadius 0.5 with a draw of -0.6 gives radius -0.3 and
        // distance 0.09, which clusters samples near the center.
        float squaredRadius = radius * radius;

        float x = squaredRadius * Mathf.Sin(theta) * Mathf.Cos(phi);
        float y = squaredRadius * Mathf.Sin(theta) * Mathf.Sin(phi);
        float z = squaredRadius * Mathf.Cos(theta);

        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Generates the SSAO kernel, a list of points in hemisphere.
    /// </summary>
    public Vector4[] GenerateSSAOKernel(float maxRadius, int maxSamples, long seed)
    {
        // This local array shadows the field. Each call returns a new 64-entry array, whose
        // entries at or beyond maxSamples stay zero and whose w components are zero from the
        // Vector3 conversion.
        Vector4[] ssaoKernel = new Vector4[64];

        // Resetting the shared seed makes the output depend only on the seed argument. The loop
        // then writes indices 0 through maxSamples minus 1.
        currentSeed = seed;

        for (int i = 0; i < Mathf.Max(0, maxSamples); ++i)
        {
            ssaoKernel[i] = GenerateRandomPosition(maxRadius);
        }

        return ssaoKernel;
    }

    /// <summary>
    /// Detect if display resolution has changed.
    /// </summary>
    /// <returns></returns>
    private bool DetectResolutionChange()
    {
        // Stores the new size, so each change is reported exactly once.
        if (lastWidth != cam.pixelWidth || lastHeight != cam.pixelHeight)
        {
            lastWidth = cam.pixelWidth;
            lastHeight = cam.pixelHeight;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets last volume profile in the list.
    /// </summary>
    public UberPostProcessProfile GetLastVolumeProfile(List<UberPostProcessVolume> volumes)
    {
        // The last entry wins. The result can still be null if that volume has no profile
        // assigned.
        if (volumes != null && volumes.Count > 0)
        {
            return volumes[volumes.Count - 1].PostProcessProfile;
        }

        return null;
    }

    /// <summary>
    /// Adds command buffer based on the cameras event stage to the camera.
    /// </summary>
    private void AddCommandBuffer(Camera cam, CommandBuffer buffer, CameraEvent camEvent)
    {
        // Skips the call when Initialize has not cached the camera yet, or when the buffer has not
        // been created.
        if (cam == null || buffer == null)
        {
            return;
        }

        cam.AddCommandBuffer(camEvent, buffer);
    }

    /// <summary>
    /// Removes a command buffer that exists in the camera.
    /// </summary>
    /// <param name="cam"></param>
    /// <param name="buffer"></param>
    /// <param name="camEvent"></param>
    private void RemoveCommandBuffer(Camera cam, CommandBuffer buffer, CameraEvent camEvent)
    {
        if (cam == null || buffer == null)
        {
            return;
        }

        cam.RemoveCommandBuffer(camEvent, buffer);
    }

    /// <summary>
    /// Set PostProcessRenderOrder value that will be processed at the CameraEventbased on this value.
    /// </summary>
    /// <param name="value">Int value of the UberCameraEnums.RenderOrderType enum.</param>
    public void SetRenderOrder(int value)
    {
        // The int is cast without a range check, and values outside the enum reach
        // GetCameraEvent's default, attaching at AfterImageEffects. The assignment goes through
        // the property setter, which detaches the composite buffer and raises the flags.
        this.PostProcessRenderOrder = (UberCameraEnums.RenderOrderType)value;
    }

    /// <summary>
    /// Sets a public property's value on this component.
    /// Used for interfacing inspector UnityEvents without needing inspector binding to single properties.
    /// Example using UnityEvent in the inspector to call this method: (value: floatVar or someConstant, propertyName: DebugSlider).
    ///  </summary>
    public void SetProperty<T>(T value, string propertyName)
    {
        // GetProperty with a name alone finds public properties. The type must match exactly, so
        // passing an int for the float DebugSlider logs the error instead of converting.
        PropertyInfo property = this.GetType().GetProperty(propertyName);

        if (property != null && property.PropertyType == typeof(T))
        {
            // SetValue invokes the property's private setter, so its dirty flags are raised just
            // as with direct assignment. A get-only property such as PostProcessEnabled passes the
            // type check, but SetValue then throws ArgumentException.
            property.SetValue(this, value);
        }
        else
        {
            Debug.LogError(string.Format("Property '{0}' either does not exist or is not of type {1}.", propertyName, typeof(T)));
        }
    }
}
