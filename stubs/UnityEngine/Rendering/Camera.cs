// Stand-in for UnityEngine.Camera (engine rendering): holds its settings and does the real projection math from its transform; nothing renders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

        Rect viewport = new Rect(0f, 0f, 1f, 1f);
        readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public Shader replacementShader { get; private set; }
        public string replacementTag { get; private set; }

        /// <summary>The normalized viewport rect, clamped to 0..1 as the engine does.</summary>
        public Rect rect
        {
            get => viewport;
            set
            {
                float xMin = Mathf.Clamp01(value.x), yMin = Mathf.Clamp01(value.y);
                viewport = new Rect(xMin, yMin, Mathf.Clamp01(value.x + value.width) - xMin, Mathf.Clamp01(value.y + value.height) - yMin);
            }
        }

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public int pixelWidth => Mathf.RoundToInt(viewport.width * TargetWidth);
        public int pixelHeight => Mathf.RoundToInt(viewport.height * TargetHeight);

        /// <summary>Width over height of the viewport in pixels.</summary>
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>
        /// Read-only in this stub, unlike Unity, where a custom projection matrix can be assigned.
        /// Here it is always rebuilt from the field of view or orthographic size, the aspect and
        /// the clip planes.
        /// </summary>
        public Matrix4x4 projectionMatrix => orthographic ? Ortho(orthographicSize * aspect, orthographicSize, nearClipPlane, farClipPlane)
            : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

        /// <summary>World to camera space: the transform without scale, with z flipped (the camera looks down -z).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            // Unity also lets a script assign this matrix. This stub has no setter, so the matrix
            // always follows the transform.
            get
            {
                var flip = Matrix4x4.identity;
                flip.m22 = -1f;
                return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
        }

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        static Matrix4x4 Ortho(float halfWidth, float halfHeight, float near, float far)
        {
            var m = Matrix4x4.identity;
            m.m00 = 1f / halfWidth;
            m.m11 = 1f / halfHeight;
            m.m22 = -2f / (far - near);
            m.m23 = -(far + near) / (far - near);
            return m;
        }

        static IEnumerable<Camera> Enabled => Lifecycle.Find(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled);

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => Enabled.FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Enabled.ToArray();
        public static int allCamerasCount => Enabled.Count();

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        public void ResetReplacementShader()
        {
            replacementShader = null;
            replacementTag = null;
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            if (!commandBuffers.TryGetValue(evt, out var list)) commandBuffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (commandBuffers.TryGetValue(evt, out var list)) list.RemoveAll(b => b == buffer);
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => commandBuffers.TryGetValue(evt, out var list) ? list.ToArray() : new CommandBuffer[0];

        /// <summary>Viewport x and y (0..1 across the camera's rect), z the distance in front of the camera in world units.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var view = worldToCameraMatrix.MultiplyPoint3x4(position);
            var p = projectionMatrix;
            float x = p.m00 * view.x + p.m01 * view.y + p.m02 * view.z + p.m03;
            float y = p.m10 * view.x + p.m11 * view.y + p.m12 * view.z + p.m13;
            float w = p.m30 * view.x + p.m31 * view.y + p.m32 * view.z + p.m33;
            if (w == 0f) w = 1e-6f;
            return new Vector3((x / w + 1f) * 0.5f, (y / w + 1f) * 0.5f, -view.z);
        }

        /// <summary>The four corners (bottom-left, top-left, top-right, bottom-right) of the viewport part at distance z, in camera-local space.</summary>
        public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
        {
            if (outCorners == null || outCorners.Length < 4) throw new ArgumentException("outCorners needs at least 4 elements.");
            // The eye argument is ignored, so every eye gets the mono frustum. Unity uses that
            // eye's stereo projection when stereo rendering is on.
            float halfHeight = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            float left = Mathf.LerpUnclamped(-halfWidth, halfWidth, viewport.x), right = Mathf.LerpUnclamped(-halfWidth, halfWidth, viewport.x + viewport.width);
            float bottom = Mathf.LerpUnclamped(-halfHeight, halfHeight, viewport.y), top = Mathf.LerpUnclamped(-halfHeight, halfHeight, viewport.y + viewport.height);
            outCorners[0] = new Vector3(left, bottom, z);
            outCorners[1] = new Vector3(left, top, z);
            outCorners[2] = new Vector3(right, top, z);
            outCorners[3] = new Vector3(right, bottom, z);
        }

        /// <summary>Whether a world-space sphere touches the camera's view volume (used by CullingGroup).</summary>
        internal bool SeesSphere(Vector3 center, float radius)
        {
            // The six planes of the view volume are the last row of the view-projection matrix plus or minus each other row.
            var m = projectionMatrix * worldToCameraMatrix;
            var rows = new[]
            {
                new[] { m.m00, m.m01, m.m02, m.m03 },
                new[] { m.m10, m.m11, m.m12, m.m13 },
                new[] { m.m20, m.m21, m.m22, m.m23 }
            };
            var last = new[] { m.m30, m.m31, m.m32, m.m33 };
            foreach (var row in rows)
                foreach (var sign in new[] { 1f, -1f })
                {
                    float a = last[0] + sign * row[0], b = last[1] + sign * row[1], c = last[2] + sign * row[2], d = last[3] + sign * row[3];
                    var length = Mathf.Sqrt(a * a + b * b + c * c);
                    if (length > 0f && (a * center.x + b * center.y + c * center.z + d) / length < -radius) return false;
                }
            return true;
        }
    }
}
