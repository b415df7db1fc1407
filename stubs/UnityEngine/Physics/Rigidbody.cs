// Stand-in for UnityEngine.Rigidbody and joints (engine physics): they hold their values; each fixed step moves a non-kinematic body by its velocity (no collisions solved), then sends the trigger messages.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        // The stand-in's bodies all weigh the engine's default mass.
        const float mass = 1f;

        static Rigidbody() => Host.OnFixedUpdate += Step;

        /// <summary>The fixed step's motion, after the scripts' FixedUpdate: each live non-kinematic body moves by its velocity; then the trigger messages.</summary>
        static void Step()
        {
            foreach (Rigidbody body in Lifecycle.Find(typeof(Rigidbody), false))
                if (!body.isKinematic && body.velocity != Vector3.zero)
                    body.position += body.velocity * Time.fixedDeltaTime;
            Physics.SendTriggers();
        }

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>The body's pose is its transform's.</summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>Changes velocity as the force mode says (forces over one fixed step); kinematic bodies ignore forces.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
    }

    public class Joint : Component
    {
        public Vector3 axis { get; set; } = Vector3.right;
        public Vector3 connectedAnchor { get; set; }
    }

    public class HingeJoint : Joint
    {
    }
}
