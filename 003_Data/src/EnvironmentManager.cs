/*
 * Pushes fade and fog distances to global shader properties, applies environment data assets with
 * a fallback to a default, and enables fog when the start-game sequence begins. It also snaps a
 * floating position to ground or boss-wall colliders with a short raycast. The layer mask for that
 * raycast is set in Initialize from AssetManager data, so Initialize must run after AssetManager's
 * assets are ready.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnvironmentManager : MonoBehaviour
{
    [SerializeField] private RangeF fadeDistance = new RangeF(50f, 55f);

    [Space, SerializeField] private EnvironmentData defaultEnvironmentData;

    private const float TransformFloatingRayDistance = 10f;
    private static LayerMask _transformFloatingHitLayers;

    private EnvironmentData _currentEnvironmentData;

    public static EnvironmentManager I { get; private set; }

    private void OnDestroy()
    {
        if (I == this) I = null;
    }

    private void Awake()
    {
        if (I)
        {
            Destroy(gameObject);
            return;
        }

        I = this;
    }

    public void Initialize()
    {
        // With the default range, objects fade between 50 and 55 units.
        Shader.SetGlobalFloat(ShaderHash.FADE_MIN_DISTANCE, fadeDistance.min);
        Shader.SetGlobalFloat(ShaderHash.FADE_MAX_DISTANCE, fadeDistance.max);
        // FogCheck reads the current environment, so SetCurrentEnvironment must have run before
        // this event fires.
        EventManager.Events.StartGameSequenceStarted.AddListener(FogCheck);
        _transformFloatingHitLayers = AssetManager.I.Assets.Layers.ground | AssetManager.I.Assets.Layers.bossWall;
    }

    public void SetCurrentEnvironment(EnvironmentData environmentData)
    {
        // A null argument falls back to the default environment data.
        if (environmentData) _currentEnvironmentData = environmentData;
        else _currentEnvironmentData = defaultEnvironmentData;
        _currentEnvironmentData.Apply();
    }

    public static void ApplyFog(float startDistance, float endDistance)
    {
        Shader.SetGlobalFloat(ShaderHash.FOG_START_DISTANCE, startDistance);
        Shader.SetGlobalFloat(ShaderHash.FOG_END_DISTANCE, endDistance);
        // Shader globals and RenderSettings get the same values so that custom shaders and
        // built-in fog agree.
        RenderSettings.fogStartDistance = startDistance;
        RenderSettings.fogEndDistance = endDistance;
    }

    public static (Collider collider, Vector3 position) TransformFloatingPositionToGrounded(Transform floatingPositionOrigin,
        Vector3 floatingPosition, Vector3 directionTowardsGround)
    {
        var hitArray = new RaycastHit[10];
        // The origin is raised 5 units along the transform's up axis, scaled by the transform.
        // Example: with an unscaled upright transform and a floating point at y = 2, a ray cast
        // straight down starts at y = 7 and reaches y = -3 over its 10 units.
        var rayOrigin = floatingPosition + floatingPositionOrigin.TransformVector(0f, 5f, 0f);
        var hitNumber = Physics.RaycastNonAlloc(new Ray(rayOrigin, directionTowardsGround), hitArray, TransformFloatingRayDistance, _transformFloatingHitLayers);

        var hit = new RaycastHit();
        var minimumDistance = float.MaxValue;

        // The hits are not ordered by distance, so the nearest of up to 10 is picked explicitly.
        for (var i = 0; i < hitNumber; i++)
        {
            var hitData = hitArray[i];

            if (hitData.collider == null) continue;

            var distance = Vector3.Distance(rayOrigin, hitData.point);

            if (distance >= minimumDistance) continue;

            hit = hitData;
            minimumDistance = distance;
        }

        // With no hit, the default RaycastHit yields a null collider and Vector3.zero.
        return (hit.collider, hit.point);
    }

    private void FogCheck()
    {
        _currentEnvironmentData.EnableFog();
    }

    public void SetDefault()
    {
        defaultEnvironmentData.Apply();
    }
}
