using UnityEngine;

/// <summary>
/// Fog settings of a level's environment. Apply sets colour and distances at once; the fog itself
/// is switched on by EnableFog when the game starts, and only if this environment uses fog.
/// </summary>
[CreateAssetMenu(fileName = "Environment", menuName = "Data/Environment", order = 104)]
public class EnvironmentData : ScriptableObject
{
    [SerializeField] private bool fogEnabled = true;
    [SerializeField] private Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    [SerializeField] private float fogStartDistance = 30f;
    [SerializeField] private float fogEndDistance = 60f;

    /// <summary>
    /// While fog is already on, an environment without fog turns it off; otherwise the on/off state
    /// is left to EnableFog.
    /// </summary>
    public void Apply()
    {
        RenderSettings.fogColor = fogColor;
        EnvironmentManager.ApplyFog(fogStartDistance, fogEndDistance);

        if (RenderSettings.fog && !fogEnabled)
            RenderSettings.fog = false;
    }

    public void EnableFog()
    {
        RenderSettings.fog = fogEnabled;
    }
}
