/*
 * Fades a sign sprite by its distance to the player on each fixed update and hides it beyond a
 * threshold. The min and max values come from optional inspector overrides, falling back to 2800
 * and 3900. They form a two-key curve that runs from full to zero alpha.
 */
using System;
using Rennotra.ProcessManagement;
using UnityEngine;

public class SignSpriteToggler : LevelElement, IFixedUpdate, IExecutableElement
{
    [Space]
    [SerializeField] private SpriteRenderer spriteRenderer;
    
    [Space]
    [SerializeField] private Optional<float> minDistanceOverride = new(2800.0f, true);
    [SerializeField] private Optional<float> maxDistanceOverride = new(3900.0f, true);

    private float minDistance = 2800.0f;
    private float maxDistance = 3900.0f;
    
    private AnimationCurve distanceCurve;

    private Transform _cachedTransform;

    public override void Initialize(Level level, Action onInitialized = null)
    {
        minDistance = minDistanceOverride.Enabled ? minDistanceOverride.Value : 2800.0f;
        maxDistance = maxDistanceOverride.Enabled ? maxDistanceOverride.Value : 3900.0f;

        distanceCurve = new AnimationCurve(
            new Keyframe(minDistance, 1),
            new Keyframe(maxDistance, 0)
        );
        
        _cachedTransform = transform;
        base.Initialize(level, onInitialized);
    }

    public void OnFixedUpdate(float fixedDeltaTime, bool force)
    {
        var sqrDistance = (_cachedTransform.position - Level.PlayerPosition).sqrMagnitude;
        // The squared distance is compared with maxDistance and fed to the curve as is. With the
        // defaults, a squared distance of 3350 sits halfway and gives alpha 0.5, below 2800 alpha
        // stays 1, and 3900 or more disables the renderer.
        if (sqrDistance < maxDistance)
        {
            spriteRenderer.enabled = true;
            spriteRenderer.color = spriteRenderer.color.SetA(distanceCurve.Evaluate(sqrDistance));
            return;
        }
        
        spriteRenderer.enabled = false;
    }
}
