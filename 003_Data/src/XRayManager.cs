using UnityEngine;

/// <summary>
/// Sets the global x-ray shader values that let the camera see the player through geometry:
/// radius, floor, falloff, angle and intensity around the player position, which the level
/// writes every frame.
/// </summary>
public class XRayManager : MonoBehaviour
{
    [SerializeField] private bool xRayEnabled = true;
    [SerializeField] private float radius = 2f;
    [SerializeField] private float floor = 0.5f;
    [SerializeField] private float falloff = 1f;
    [SerializeField] private float angle = 45f;
    [SerializeField, Range(0f, 1f)] private float intensity = 1f;

    /// <summary>
    /// With x-ray off, the intensity is written as zero so the effect is hidden. The player position
    /// is written once here so the effect is right before the level's first update.
    /// </summary>
    public void Initialize(Player player)
    {
        Vector3 position = player.transform.position;
        Shader.SetGlobalVector(ShaderHash.XRAY_PLAYERPOS, new Vector4(position.x, position.y, position.z));

        Shader.SetGlobalFloat(ShaderHash.XRAY_RADIUS, radius);
        Shader.SetGlobalFloat(ShaderHash.XRAY_FLOOR, floor);
        Shader.SetGlobalFloat(ShaderHash.XRAY_FALLOFF, falloff);
        Shader.SetGlobalFloat(ShaderHash.XRAY_ANGLE, angle);
        Shader.SetGlobalFloat(ShaderHash.XRAY_INTENSITY, xRayEnabled ? intensity : 0f);
    }
}
