// Stand-in for UnityEngine.BoundingSphere (engine math): a sphere handed to a CullingGroup.
namespace UnityEngine
{
    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad)
        {
            position = pos;
            radius = rad;
        }
    }
}
