// Stand-in for UnityEngine.Graphics, GL, RenderSettings, StaticBatchingUtility, Light and CullingGroup (engine rendering): nothing is drawn; settings are kept; a culling group really tests its spheres against its camera's view each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Nothing renders: the destination keeps no image; only its validity is checked.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            if (mat == null) throw new ArgumentNullException(nameof(mat));
        }

        public static void DrawTexture(Rect screenRect, Texture texture) { }
    }

    public static class GL
    {
        static int pushed;

        public static void PushMatrix() => pushed++;

        public static void PopMatrix()
        {
            if (pushed == 0) Debug.LogError("GL.PopMatrix called without a matching PushMatrix.");
            else pushed--;
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;

        internal static void Reset()
        {
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogStartDistance = 0f;
            fogEndDistance = 300f;
        }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Batching only speeds up drawing, so the objects are left as they are.</summary>
        public static void Combine(GameObject staticBatchRoot)
        {
            if (staticBatchRoot == null) throw new ArgumentNullException(nameof(staticBatchRoot));
        }

        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
            if (gos == null) throw new ArgumentNullException(nameof(gos));
        }
    }

    public sealed class Light : Behaviour
    {
    }

    public struct CullingGroupEvent
    {
        internal CullingGroupEvent(int index, bool isVisible, bool wasVisible)
        {
            this.index = index;
            this.isVisible = isVisible;
            this.wasVisible = wasVisible;
        }

        public int index { get; }
        public bool isVisible { get; }
        public bool wasVisible { get; }
        public bool hasBecomeVisible => isVisible && !wasVisible;
        public bool hasBecomeInvisible => !isVisible && wasVisible;
    }

    /// <summary>
    /// After each frame's LateUpdate (where the engine culls), tests the first sphereCount spheres against targetCamera's view
    /// and reports each change of visibility through onStateChanged. Spheres start invisible; no enabled target camera, no test.
    /// </summary>
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        BoundingSphere[] spheres;
        int sphereCount;
        bool[] visible = new bool[0];
        bool disposed;

        public CullingGroup() => Host.OnLateUpdate += Cull;

        public Camera targetCamera { get; set; }
        public StateChanged onStateChanged;

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            spheres = array;
            sphereCount = array == null ? 0 : Math.Min(sphereCount, array.Length);
        }

        public void SetBoundingSphereCount(int count)
        {
            if (count < 0 || count > (spheres?.Length ?? 0)) throw new ArgumentOutOfRangeException(nameof(count));
            sphereCount = count;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Host.OnLateUpdate -= Cull;
            onStateChanged = null;
            targetCamera = null;
        }

        void Cull()
        {
            if (targetCamera == null || !targetCamera.isActiveAndEnabled || spheres == null) return;
            if (visible.Length < sphereCount) Array.Resize(ref visible, sphereCount);
            var changes = new List<CullingGroupEvent>();
            for (var i = 0; i < sphereCount; i++)
            {
                var now = targetCamera.SeesSphere(spheres[i].position, spheres[i].radius);
                if (now != visible[i]) changes.Add(new CullingGroupEvent(i, now, visible[i]));
                visible[i] = now;
            }
            foreach (var change in changes) onStateChanged?.Invoke(change);
        }
    }

    /// <summary>The rendering stand-ins' global state, which a host that starts over (tests) can clear.</summary>
    internal static class RenderingState
    {
        internal static void Reset()
        {
            Shader.ResetGlobals();
            RenderSettings.Reset();
            RenderTexture.active = null;
        }
    }
}
