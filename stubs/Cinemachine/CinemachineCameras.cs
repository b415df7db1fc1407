// Stand-in for Cinemachine 2.x virtual cameras (CinemachineVirtualCamera, CinemachineFreeLook) and their settings: components that hold their values
// and give the brain their pose (a virtual camera its transform's, the free look its place on its orbit around its target).
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;

        internal static LensSettings Default => new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
    }

    /// <summary>An input-driven value: each brain update moves Value by input x m_MaxSpeed per second, wrapping or clamping to its range.</summary>
    [Serializable]
    public struct AxisState
    {
        public float Value;
        public float m_MaxSpeed;
        public bool m_InvertInput;
        public float m_InputAxisValue;
        [SerializeField] private float m_MinValue, m_MaxValue;
        [SerializeField] private bool m_Wrap;

        internal AxisState(float minValue, float maxValue, bool wrap, float value, float maxSpeed)
        {
            Value = value;
            m_MaxSpeed = maxSpeed;
            m_InvertInput = false;
            m_InputAxisValue = 0f;
            m_MinValue = minValue;
            m_MaxValue = maxValue;
            m_Wrap = wrap;
        }

        internal void Update(float deltaTime)
        {
            var input = m_InvertInput ? -m_InputAxisValue : m_InputAxisValue;
            var value = Value + input * m_MaxSpeed * deltaTime;
            var range = m_MaxValue - m_MinValue;
            if (m_Wrap && range > 0f)
            {
                value = m_MinValue + Mathf.Repeat(value - m_MinValue, range);
            }
            else
            {
                value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
            }
            Value = value;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        static int lastActivation;
        internal int activation;

        [SerializeField] private Transform m_Follow;
        [SerializeField] private Transform m_LookAt;
        [SerializeField] private int m_Priority = 10;

        public Transform Follow { get => m_Follow; set => m_Follow = value; }
        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        /// <summary>The enabled camera with the highest priority is live; among equals, the one enabled last.</summary>
        public int Priority { get => m_Priority; set => m_Priority = value; }
        internal string Name => name;

        protected virtual void OnEnable() => activation = ++lastActivation;

        /// <summary>What the brain does with this camera each update.</summary>
        internal virtual void UpdateCameraState(float deltaTime) { }

        /// <summary>The pose this camera gives the brain's camera: its own transform's, unless it places itself.</summary>
        internal virtual (Vector3 position, Quaternion rotation) State => (transform.position, transform.rotation);
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;

        /// <summary>The pipeline component of type T on this camera or beneath it; null if there is none.</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }

    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        [Serializable]
        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;

            public Orbit(float h, float r)
            {
                m_Height = h;
                m_Radius = r;
            }
        }

        public LensSettings m_Lens = LensSettings.Default;
        public AxisState m_XAxis = new AxisState(-180f, 180f, true, 0f, 300f);
        public AxisState m_YAxis = new AxisState(0f, 1f, false, 0.5f, 2f);
        /// <summary>Top, middle and bottom rig.</summary>
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };

        internal override void UpdateCameraState(float deltaTime)
        {
            m_XAxis.Update(deltaTime);
            m_YAxis.Update(deltaTime);
        }

        /// <summary>
        /// On its orbit around Follow (else LookAt), in that target's frame: m_XAxis degrees about the target's up (0 is
        /// behind it), height and radius from the bottom rig (m_YAxis 0) through the middle (0.5) to the top (1), looking
        /// at LookAt (else Follow). Without a target it stays at its transform.
        /// </summary>
        internal override (Vector3 position, Quaternion rotation) State
        {
            get
            {
                var follow = Follow != null ? Follow : LookAt;
                if (follow == null) return base.State;
                var y = Mathf.Clamp01(m_YAxis.Value);
                var (from, to, t) = y < 0.5f ? (m_Orbits[2], m_Orbits[1], y * 2f) : (m_Orbits[1], m_Orbits[0], y * 2f - 1f);
                var offset = new Vector3(0f, Mathf.Lerp(from.m_Height, to.m_Height, t), -Mathf.Lerp(from.m_Radius, to.m_Radius, t));
                var position = follow.position + follow.rotation * (Quaternion.Euler(0f, m_XAxis.Value, 0f) * offset);
                var target = LookAt != null ? LookAt.position : follow.position;
                return (position, Quaternion.LookRotation(target - position, follow.rotation * Vector3.up));
            }
        }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour { }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
    }
}
