using System;
using UnityEngine;

/// <summary>
/// The camera shake component. Its ShakeData describes one shake and is kept in
/// CameraShakeImpactData assets.
/// </summary>
public class CameraShaker : MonoBehaviour
{
    /// <summary>
    /// One shake as stored in the asset: how far the camera moves, how fast it trembles and how
    /// long it lasts.
    /// </summary>
    [Serializable]
    public class ShakeData
    {
        [SerializeField, Min(0f)] private float amplitude = 0.5f;
        [SerializeField, Min(0f)] private float frequency = 20f;
        [SerializeField, Min(0f)] private float duration = 0.3f;
    }
}
