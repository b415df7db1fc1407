// Stand-in for UnityEngine.Physics and its query types (engine physics): no physics world is solved; queries meet the live colliders' world bounds,
// and each fixed step sends the trigger messages of the pairs whose bounds meet.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        internal Vector3 hitPoint;
        internal float hitDistance;

        public Collider collider => hitCollider;
        public Vector3 point => hitPoint;
    }

    /// <summary>What OnCollisionEnter/Stay/Exit receive; the stand-in has no physics world and sends none itself.</summary>
    public class Collision
    {
        internal Collider otherCollider;

        public Collider collider => otherCollider;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();

        /// <summary>What UseGlobal answers for triggers: whether queries meet trigger colliders.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        /// <summary>The nearest collider the ray enters within maxDistance; a ray that starts inside a collider does not hit it.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Every collider the swept sphere meets, nearest first; one it starts in is hit at distance 0.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);

        /// <summary>The colliders whose bounds the sphere touches.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Live(layerMask, queryTriggerInteraction).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);

        /// <summary>The enabled colliders of active objects on the mask's layers, triggers as the query says.</summary>
        static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction triggers)
        {
            var hitTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return Lifecycle.Find(typeof(Collider), false).Cast<Collider>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (hitTriggers || !c.isTrigger));
        }

        static RaycastHit[] Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            foreach (var collider in Live(layerMask, triggers))
                if (Sweep(collider, origin, radius, direction, maxDistance, out var hit))
                    hits.Add(hit);
            return hits.OrderBy(h => h.hitDistance).ToArray();
        }

        /// <summary>Copies as many of the found as the caller's buffer holds.</summary>
        static int Fill<T>(T[] found, T[] results)
        {
            var count = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, count);
            return count;
        }

        /// <summary>
        /// Sweeps a sphere (a ray when radius is 0) against the collider's bounds grown by the radius (slab method). A ray
        /// starting inside misses; a sphere starting inside hits at distance 0. The point is the bounds' point nearest the
        /// sphere's centre where it stops.
        /// </summary>
        internal static bool Sweep(Collider collider, Vector3 origin, float radius, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var bounds = collider.bounds;
            var grown = new Bounds(bounds.center, bounds.size + Vector3.one * (2f * radius));
            var d = direction.normalized;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            if (!Slab(origin.x, d.x, grown.min.x, grown.max.x, ref near, ref far)
                || !Slab(origin.y, d.y, grown.min.y, grown.max.y, ref near, ref far)
                || !Slab(origin.z, d.z, grown.min.z, grown.max.z, ref near, ref far)
                || near > far || far < 0f || near > maxDistance || (radius <= 0f && near < 0f))
                return false;
            hit.hitCollider = collider;
            hit.hitDistance = Mathf.Max(0f, near);
            hit.hitPoint = bounds.ClosestPoint(origin + d * hit.hitDistance);
            return true;
        }

        /// <summary>Narrows [near, far] to where the ray lies between min and max on one axis.</summary>
        static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (Mathf.Abs(direction) < 1e-8f) return origin >= min && origin <= max;
            float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
            near = Mathf.Max(near, Mathf.Min(t1, t2));
            far = Mathf.Min(far, Mathf.Max(t1, t2));
            return true;
        }

        /// <summary>No contact is solved without a physics world: answers false with a zero direction and distance.</summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB,
            Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            return false;
        }

        /// <summary>Keeps the pairs whose collisions and trigger messages are ignored.</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) throw new ArgumentNullException(collider1 == null ? nameof(collider1) : nameof(collider2));
            var pair = Pair(collider1, collider2);
            ignoredPairs.RemoveWhere(p => p.Item1 == null || p.Item2 == null);
            if (ignore) ignoredPairs.Add(pair);
            else ignoredPairs.Remove(pair);
        }

        static (Collider, Collider) Pair(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        /// <summary>The trigger pairs whose bounds met at the last fixed step.</summary>
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// After the fixed step's motion: each pair of enabled colliders of active objects whose world bounds meet (as the
        /// overlap queries meet them), one a trigger and one with a Rigidbody on its object or above, not both on the same
        /// Rigidbody, and not an ignored pair, gets OnTriggerEnter on its first such step and OnTriggerStay on the next ones;
        /// a pair of two still enabled colliders that parts gets OnTriggerExit, and a pair whose collider is disabled,
        /// deactivated or destroyed is forgotten without one, as the engine sends none then.
        /// </summary>
        internal static void SendTriggers()
        {
            var live = Lifecycle.Find(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled)
                .Select(c => (collider: c, bounds: c.bounds, body: c.GetComponentInParent<Rigidbody>())).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (var i = 0; i < live.Length; i++)
                for (var j = i + 1; j < live.Length; j++)
                {
                    var (a, b) = (live[i], live[j]);
                    if ((a.collider.isTrigger || b.collider.isTrigger) && (a.body != null || b.body != null) && a.body != b.body
                        && Meet(a.bounds, b.bounds) && !ignoredPairs.Contains(Pair(a.collider, b.collider)))
                        now.Add(Pair(a.collider, b.collider));
                }
            var before = touching;
            touching = now;
            var enabled = new HashSet<Collider>(live.Select(c => c.collider));
            foreach (var pair in before.Where(p => !now.Contains(p) && enabled.Contains(p.Item1) && enabled.Contains(p.Item2)).ToArray())
                Send(pair, "OnTriggerExit");
            foreach (var pair in now.ToArray()) Send(pair, before.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
        }

        static bool Meet(Bounds a, Bounds b)
            => a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;

        static void Send((Collider, Collider) pair, string message)
        {
            Send(pair.Item1, pair.Item2, message);
            Send(pair.Item2, pair.Item1, message);
        }

        /// <summary>The message to the behaviours of a live, active collider's object and of its rigidbody's object, disabled ones too.</summary>
        static void Send(Collider self, Collider other, string message)
        {
            if (self == null || !self.gameObject.activeInHierarchy) return;
            var body = self.GetComponentInParent<Rigidbody>();
            foreach (var behaviour in self.GetComponents<MonoBehaviour>())
                Messages.Send(behaviour, message, other);
            if (body != null && body.gameObject != self.gameObject)
                foreach (var behaviour in body.GetComponents<MonoBehaviour>())
                    Messages.Send(behaviour, message, other);
        }
    }

    /// <summary>A mask of the 32 layers; converts to and from int as the engine's does.</summary>
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        // Unity's built-in layers 0-5; the game names no layer itself (no NameToLayer/GetMask calls), so the rest are unnamed.
        static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        public static string LayerToName(int layer) => layer >= 0 && layer < layerNames.Length ? layerNames[layer] : "";

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(layerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            var mask = 0;
            foreach (var layerName in layerNames)
            {
                var layer = NameToLayer(layerName);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
