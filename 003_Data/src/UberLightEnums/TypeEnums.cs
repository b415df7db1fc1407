/*
 * Light configuration enums with explicit values for falloff, projection, quality, shadow
 * filtering and interpolation, shadow map size, state, texture array slot size and light type.
 * Most count up from zero in order, while the two size enums carry the pixel size itself.
 */
namespace UberLightEnums
{
    public enum FalloffTypes
    {
        PowerCurve = 0,
        InverseSquare = 1,
        Infinite = 2
    }

    public enum ProjectionTypes
    {
        Orthographic = 0,
        Perspective = 1,
    }

    public enum QualityTypes
    {
        Vertex = 0,
        Pixel = 1,
    }

    public enum ShadowDepthMapFilterTypes
    {
        Point = 0,
        Bilinear = 1
    }

    public enum ShadowFilterTypes
    {
        None = 0,
        PCF = 1,
    }

    public enum ShadowInterpolationTypes
    {
        Sharp = 0,
        Smooth = 1,
    }

    /// <summary>
    /// Each value equals its resolution, so casting to int gives 512 through 4096 directly, and no
    /// member is zero.
    /// </summary>
    public enum ShadowMapResolutionTypes
    {
        _512 = 512,
        _1024 = 1024,
        _2048 = 2048,
        _3072 = 3072,
        _4096 = 4096,
    }

    public enum ShadowTypes
    {
        None = 0,
        ShadowMap = 1,
    }

    public enum ShadowVolumeTypes
    {
        UserDefined = 0,
    }

    public enum StateTypes
    {
        Static = 0,
        Dynamic = 1
    }

    public enum TextureArraySlotSizeTypes
    {
        _1024x1024 = 1024,
        _2048x2048 = 2048,
    }

    public enum UberLightTypes
    {
        Directional = 0,
        Point = 1,
        Spot = 2,
        Projector = 3
    }
}
