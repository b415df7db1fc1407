/*
 * Shader option enums with explicit integers for blending, coordinate space, gradients,
 * projection, UV channel and texture slots. UberTextureID keeps zero for None, so slots A to E map
 * to 1 to 5.
 */
using UberUtilities;

namespace UberShaderEnums
{
    public enum BlendMode
    {
        Nomral = 0,
        Add = 1,
        Multiply = 2,
    }
    public enum CoordinateSpace
    {
        World = 0
    }

    public enum GradientAxis
    {
        X = 0,
        Y = 1,
        Z = 2,
    }

    public enum GradientDimenions
    {
        _2D = 0,
        _3D = 1
    }

    public enum GradientType
    {
        Linear = 0,
        Spherical = 1
    }

    public enum Projection
    {
        UV = 0,
        Box = 1
    }

    public enum UVMap
    {
        UV_0 = 0,
        UV_1 = 1,
    }

    public enum UberTextureID
    {
        None = 0,
        UberTextureA = 1,
        UberTextureB = 2,
        UberTextureC = 3,
        UberTextureD = 4,
        UberTextureE = 5,
    }

    /// <summary>
    /// Each member carries a ShaderKeyword attribute holding a keyword string alongside its integer
    /// value.
    /// </summary>
    public enum UberTextureType
    {
        [ShaderKeyword("2D_TEXTURE")]
        Texture2D = 0,
        [ShaderKeyword("GRADIENT")]
        Gradient = 1,
        [ShaderKeyword("FRESNEL")]
        Fresnel = 2,
        [ShaderKeyword("MATCAP")]
        Matcap = 3,
    }
}
