/// <summary>
/// Two stencil buffer backends; StencilBuffer is zero and the default.
/// </summary>
public enum ShadowVolumeBackend
{
    StencilBuffer,
	StencilBufferNoTwoSided,
}
