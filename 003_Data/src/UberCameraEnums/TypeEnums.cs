/*
 * Camera post-processing options as enums with explicit integers. The three bloom filter enums use
 * separate ranges (prefilter 0 to 2, downsample 3 to 5, upsample 6 to 8), so no value is shared
 * among them even though each has its own Off.
 */
namespace UberCameraEnums
{
    public enum BloomDownsampleFilterType
    {
        Off = 3,
        BoxAverage = 4,
        KarisAverage = 5,
    }

    public enum BloomPreFilterType
    {
        Off = 0,
        BoxAverage = 1,
        KarisAverage = 2,
    }

    public enum BloomUpsampleFilterType
    {
        Off = 6,
        BoxAverage = 7,
        Tent = 8,
    }

    public enum PostProcessSourceType
    {
        Profile = 0,
        Volumes = 1
    }

    public enum PostProcessStateType
    {
        UseQualitySettings = 0,
        ForceOn = 1,
        ForceOff = 2
    }

    public enum PostProcessVolumeType
    {
        Global = 0,
        Box = 1
    }

    public enum RenderOrderType
    {
        AfterOpaques = 0,
        AfterTransparents = 1
    }

    /// <summary>
    /// Each value is the denominator of the named fraction; for example, Quarter is 4 and Full is
    /// 1.
    /// </summary>
    public enum ResolutionScale
    {
        Full = 1,
        Half = 2,
        Quarter = 4,
        Eighth = 8,
    }

    public enum SSAOAlgorithmType
    {
        SSAOPointVolume = 1
    }

    public enum SSAOFilterType
    {
        Off = 0,
        BilateralBlurSeparable = 2,
        MedianSeparable = 3,
        Median = 4
    }
}
