// Stand-in for UnityEngine.Ray (engine math): an origin and a unit direction, handed to the physics queries.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }

        public override string ToString() => "Origin: " + origin + ", Dir: " + direction;
    }
}
