// Stand-in for UnityEngine.Collider and its shapes (engine physics): they hold their shape; bounds and ClosestPoint are worked out from it and the transform.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The world-space box around the shape.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The point of the shape nearest to position; position itself when it lies inside.</summary>
        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        /// <summary>Whether the ray enters this collider's bounds within maxDistance (the same test as Physics.Raycast, this collider alone).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return enabled && gameObject.activeInHierarchy && Physics.Sweep(this, ray.origin, 0f, ray.direction, maxDistance, out hitInfo);
        }

        internal static float MaxAbs(float a, float b) => Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));

        /// <summary>The world box around a local box of the transform.</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            var extents = size * 0.5f;
            var result = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (var i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -extents.x : extents.x, (i & 2) == 0 ? -extents.y : extents.y, (i & 4) == 0 ? -extents.z : extents.z);
                result.Encapsulate(t.TransformPoint(center + corner));
            }
            return result;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return Mathf.Abs(radius) * Mathf.Max(MaxAbs(s.x, s.y), Mathf.Abs(s.z));
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius));

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var c = transform.TransformPoint(center);
            var offset = position - c;
            var r = WorldRadius;
            return offset.magnitude <= r ? position : c + offset.normalized * r;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => WorldBox(transform, center, size);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            var box = new Bounds(center, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
            return box.Contains(local) ? position : transform.TransformPoint(box.ClosestPoint(local));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis the capsule lies along: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;

        /// <summary>The world ends of the capsule's inner segment and its world radius.</summary>
        void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            Vector3 axis;
            float axisScale;
            switch (direction)
            {
                case 0: axis = Vector3.right; axisScale = Mathf.Abs(s.x); r = Mathf.Abs(radius) * MaxAbs(s.y, s.z); break;
                case 2: axis = Vector3.forward; axisScale = Mathf.Abs(s.z); r = Mathf.Abs(radius) * MaxAbs(s.x, s.y); break;
                default: axis = Vector3.up; axisScale = Mathf.Abs(s.y); r = Mathf.Abs(radius) * MaxAbs(s.x, s.z); break;
            }
            var half = Mathf.Max(0f, Mathf.Abs(height) * axisScale * 0.5f - r);
            var c = transform.TransformPoint(center);
            var worldAxis = (transform.rotation * axis).normalized;
            a = c - worldAxis * half;
            b = c + worldAxis * half;
        }

        public override Bounds bounds
        {
            get
            {
                Segment(out var a, out var b, out var r);
                var result = new Bounds();
                result.SetMinMax(Vector3.Min(a, b) - Vector3.one * r, Vector3.Max(a, b) + Vector3.one * r);
                return result;
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Segment(out var a, out var b, out var r);
            var ab = b - a;
            var t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(position - a, ab) / ab.sqrMagnitude) : 0f;
            var nearest = a + ab * t;
            var offset = position - nearest;
            return offset.magnitude <= r ? position : nearest + offset.normalized * r;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// MeshCollider does not override ClosestPoint, so it returns the nearest point of this
        /// world bounding box. Unity's MeshCollider.ClosestPoint works only on a convex mesh and
        /// gives the nearest point of that mesh itself.
        /// </summary>
        public override Bounds bounds
            => sharedMesh == null ? base.bounds : WorldBox(transform, sharedMesh.bounds.center, sharedMesh.bounds.size);
    }
}
