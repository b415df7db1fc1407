// Stand-in for Cinemachine 2.x CinemachineBrain and blends: picks the live virtual camera by priority, times the blend between cameras and puts its
// camera at the live camera's pose (blended); nothing is rendered.
using System;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct CinemachineBlendDefinition
    {
        /// <summary>Seconds; 0 is a cut.</summary>
        public float m_Time;

        public CinemachineBlendDefinition(float time) { m_Time = time; }
    }

    /// <summary>A blend in progress from one camera to another.</summary>
    public class CinemachineBlend
    {
        internal readonly CinemachineVirtualCameraBase CamA, CamB;
        internal float TimeInBlend;
        internal bool IsComplete => TimeInBlend >= Duration;

        public float Duration { get; set; }

        internal CinemachineBlend(CinemachineVirtualCameraBase a, CinemachineVirtualCameraBase b, float duration)
        {
            CamA = a;
            CamB = b;
            Duration = duration;
        }
    }

    public class CinemachineBlenderSettings : ScriptableObject
    {
        public const string kBlendFromAnyCameraLabel = "**ANY CAMERA**";

        [Serializable]
        public struct CustomBlend
        {
            public string m_From;
            public string m_To;
            public CinemachineBlendDefinition m_Blend;
        }

        public CustomBlend[] m_CustomBlends;

        /// <summary>The blend set for this pair of camera names, else one from or to any camera, else defaultBlend.</summary>
        public CinemachineBlendDefinition GetBlendForVirtualCameras(string fromCameraName, string toCameraName, CinemachineBlendDefinition defaultBlend)
        {
            var blends = m_CustomBlends ?? Array.Empty<CustomBlend>();
            foreach (var (from, to) in new[] { (fromCameraName, toCameraName), (fromCameraName, kBlendFromAnyCameraLabel), (kBlendFromAnyCameraLabel, toCameraName) })
                foreach (var blend in blends)
                    if (blend.m_From == from && blend.m_To == to) return blend.m_Blend;
            return defaultBlend;
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public Transform m_WorldUpOverride;
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(2f);
        public CinemachineBlenderSettings m_CustomBlends;

        CinemachineVirtualCameraBase live;
        bool drivenByHand;

        /// <summary>The blend in progress, null when one camera is fully live.</summary>
        public CinemachineBlend ActiveBlend { get; private set; }

        /// <summary>
        /// The enabled virtual camera of highest priority (the last enabled among equals) on a layer that this
        /// object's Camera renders; null when there is none.
        /// </summary>
        public CinemachineVirtualCameraBase ActiveVirtualCamera
        {
            get
            {
                var camera = GetComponent<Camera>();
                return FindObjectsOfType<CinemachineVirtualCameraBase>()
                    .Where(v => v.isActiveAndEnabled && (camera == null || (camera.cullingMask & (1 << v.gameObject.layer)) != 0))
                    .OrderByDescending(v => v.Priority).ThenByDescending(v => v.activation)
                    .FirstOrDefault();
            }
        }

        /// <summary>Once the game updates the brain itself (ManualUpdate), the brain leaves it to the game, as a brain set to manual update does.</summary>
        private void LateUpdate()
        {
            if (!drivenByHand) UpdateBrain();
        }

        public void ManualUpdate()
        {
            drivenByHand = true;
            UpdateBrain();
        }

        /// <summary>
        /// One brain update: advances the blend, switches to the camera now live (starting a blend if one is set), updates it
        /// and puts this object (its camera) at its pose, blended from the outgoing camera's by the time spent in the blend.
        /// </summary>
        void UpdateBrain()
        {
            var deltaTime = Time.deltaTime;
            if (ActiveBlend != null)
            {
                ActiveBlend.TimeInBlend += deltaTime;
                if (ActiveBlend.IsComplete) ActiveBlend = null;
            }

            var next = ActiveVirtualCamera;
            if (next != live)
            {
                if (live != null && next != null)
                {
                    var definition = m_CustomBlends != null
                        ? m_CustomBlends.GetBlendForVirtualCameras(live.Name, next.Name, m_DefaultBlend)
                        : m_DefaultBlend;
                    ActiveBlend = definition.m_Time > 0f ? new CinemachineBlend(live, next, definition.m_Time) : null;
                }
                else
                {
                    ActiveBlend = null;
                }
                live = next;
            }

            if (live == null) return;
            live.UpdateCameraState(deltaTime);
            var (position, rotation) = live.State;
            if (ActiveBlend != null && ActiveBlend.CamA != null)
            {
                var (fromPosition, fromRotation) = ActiveBlend.CamA.State;
                var t = ActiveBlend.Duration > 0f ? Mathf.Clamp01(ActiveBlend.TimeInBlend / ActiveBlend.Duration) : 1f;
                position = Vector3.Lerp(fromPosition, position, t);
                rotation = Quaternion.Slerp(fromRotation, rotation, t);
            }
            transform.SetPositionAndRotation(position, rotation);
        }
    }
}
