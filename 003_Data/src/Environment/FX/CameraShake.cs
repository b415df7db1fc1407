/*
 * Holds camera shake impact settings; Shake has an empty body.
 */
using UnityEngine;

namespace Environment.FX
{
    public class CameraShake : MonoBehaviour
    {
        [Space]
        [SerializeField] private CameraShakeImpactData shakeData;

        public void Shake()
        {
        }
    }
}
