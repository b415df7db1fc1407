/// <summary>
/// How a PointLight is lit: per vertex (cheap, many lights) or per pixel (few lights). Fixed when
/// the light registers with the PointLightRenderer.
/// </summary>
public enum Quality
{
    Vertex = 0,
    Pixel = 1,
}
