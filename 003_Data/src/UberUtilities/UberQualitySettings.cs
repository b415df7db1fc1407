using UberCameraEnums;
using UnityEngine;

namespace UberUtilities
{
    /// <summary>
    /// Quality settings of the post process pipeline, read by every UberCamera: whether post process
    /// runs when a camera defers to the quality settings, and the SSAO and bloom sampling settings.
    /// </summary>
    [CreateAssetMenu(fileName = "UberQualitySettings", menuName = "Uber Shader Framework/Uber Quality Settings")]
    public class UberQualitySettings : GraphicsModule<UberQualitySettings>
    {
        #region Post Process
        /// <summary>
        /// Used by cameras whose PostProcessState defers to the quality settings.
        /// </summary>
        [field: SerializeField]
        public bool PostProcessEanbled { get; private set; } = true;
        #endregion

        #region SSAO
        /// <summary>
        /// Radius of the sample hemisphere in view space units.
        /// </summary>
        [field: SerializeField, Range(0.01f, 5f)]
        public float SSAOKernelRadius { get; private set; } = 0.5f;

        /// <summary>
        /// Samples taken per pixel. The kernel array holds 64 entries, so more are never used.
        /// </summary>
        [field: SerializeField, Range(1, 64)]
        public int SSAOKernelSamples { get; private set; } = 16;

        [field: SerializeField, Range(0f, 10f)]
        public float SSAOFactor { get; private set; } = 1f;

        [field: SerializeField, Range(0f, 1f)]
        public float SSAOBias { get; private set; } = 0.025f;

        /// <summary>
        /// The divisor of the camera resolution for the SSAO targets.
        /// </summary>
        [field: SerializeField]
        public ResolutionScale SSAOResolutionScale { get; private set; } = ResolutionScale.Half;

        /// <summary>
        /// Its value is the SSAO shader pass used for filtering.
        /// </summary>
        [field: SerializeField]
        public SSAOFilterType SSAOFilter { get; private set; } = SSAOFilterType.BilateralBlurSeparable;

        [field: SerializeField, Range(1, 9)]
        public int SSAOFilterKernelSize { get; private set; } = 3;

        [field: SerializeField, Range(0f, 4f)]
        public float SSAOFilterRadius { get; private set; } = 1f;

        [field: SerializeField, Range(0f, 1f)]
        public float SSAOFilterDepthThreshold { get; private set; } = 0.1f;

        [field: SerializeField, Range(0f, 1f)]
        public float SSAOFilterNormalThreshold { get; private set; } = 0.9f;
        #endregion

        #region Bloom
        /// <summary>
        /// The divisor of the camera resolution for the first bloom mip.
        /// </summary>
        [field: SerializeField]
        public ResolutionScale BloomResolutionScale { get; private set; } = ResolutionScale.Half;

        /// <summary>
        /// The downsample chain stops once either side of a mip is no longer above this size.
        /// </summary>
        [field: SerializeField, Range(2, 256)]
        public int BloomMinMipSize { get; private set; } = 32;

        /// <summary>
        /// The three filter values are bloom shader pass indices.
        /// </summary>
        [field: SerializeField]
        public BloomPreFilterType BloomPreFilter { get; private set; } = BloomPreFilterType.KarisAverage;

        [field: SerializeField]
        public BloomDownsampleFilterType BloomDownsampleFilter { get; private set; } = BloomDownsampleFilterType.BoxAverage;

        [field: SerializeField]
        public BloomUpsampleFilterType BloomUpsampleFilter { get; private set; } = BloomUpsampleFilterType.Tent;
        #endregion

        /// <summary>
        /// An inspector edit rebuilds the buffers and uploads the properties of every camera, since
        /// both the enabled state and the sampling sizes are baked into the recorded commands.
        /// </summary>
        private void OnValidate()
        {
            UberCameraEventHandler.RaiseCommandBuffersChanged();
            UberCameraEventHandler.RaisePropertiesChanged();
        }
    }
}
