using UnityEngine;

/// <summary>
/// A light drawn by the PointLightRenderer. While enabled it is registered with the renderer and
/// sorted into the list of its Type and Quality, which are fixed from then on. When the renderer
/// does not use static lights, a light that moved pushes its new position once per frame.
/// </summary>
///<see cref="PointLightRenderer"/>
public class PointLight : MonoBehaviour
{
    public enum LightType
    {
        PointLight = 0,
        Volume = 1,
        Spot = 2,
        Projector = 3,
    }

    [SerializeField] private LightType type = LightType.PointLight;
    [SerializeField] private Quality quality = Quality.Vertex;

    [Space]
    [SerializeField] private Color color = Color.white;
    [SerializeField, Min(0f)] private float intensity = 1f;
    [SerializeField, Range(0.1f, 5f)] private float falloff = 1f;
    [SerializeField, Min(0f)] private float range = 10f;

    [Header("Spot / Projector")]
    [SerializeField, Range(1f, 180f)] private float angle = 45f;
    [SerializeField, Range(0f, 1f)] private float softness = 0.25f;
    [SerializeField] private Texture2D texture;

    private PointLightRenderer lightRenderer;
    private Vector3 lastPosition;
    private Quaternion lastRotation;

    public LightType Type => type;
    public Quality Quality => quality;
    public Color Color => color;
    /// <summary>
    /// Sent to the shaders in the w component of the light's colour.
    /// </summary>
    public float Intesity => intensity;
    public float Falloff => falloff;
    public float Range => range;
    public float Angle => angle;
    public float Softness => softness;
    /// <summary>
    /// The projected texture; the renderer keeps one texture for all projectors.
    /// </summary>
    public Texture2D Texture => texture;

    private void OnEnable()
    {
        Initialize();
    }

    private void OnDisable()
    {
        if (lightRenderer == null)
        {
            return;
        }

        // The light leaves every list, and the full update re-packs the slots it shifted.
        lightRenderer.UnregisterLight(this);
        lightRenderer.RemoveLight(this);
        lightRenderer.UpdateLights();
        lightRenderer = null;
    }

    /// <summary>
    /// Registers the light and sorts it by its current Type and Quality, then re-uploads all lights.
    /// </summary>
    private void Initialize()
    {
        lightRenderer = PointLightRenderer.Instance;
        if (lightRenderer == null)
        {
            return;
        }

        lastPosition = transform.position;
        lastRotation = transform.rotation;

        lightRenderer.RegisterLight(this);
        lightRenderer.AddLight(this);
        lightRenderer.UpdateLights();
    }

    private void LateUpdate()
    {
        if (lightRenderer == null || lightRenderer.staticLights)
        {
            return;
        }

        if (transform.position == lastPosition && transform.rotation == lastRotation)
        {
            return;
        }

        lastPosition = transform.position;
        lastRotation = transform.rotation;
        // Spot normals are refreshed with the properties, so a turning spot light sends both.
        lightRenderer.UpdateSingleLight(this, true, type == LightType.Spot);
    }

    /// <summary>
    /// An inspector edit of a registered light re-sends its colour and properties.
    /// </summary>
    private void OnValidate()
    {
        if (lightRenderer != null && isActiveAndEnabled)
        {
            lightRenderer.UpdateSingleLight(this, false, true);
        }
    }
}
