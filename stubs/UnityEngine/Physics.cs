// Stand-in for Unity's engine (UnityEngine): physics data without a simulation; the host delivers contacts.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    // Forces and impulses add to velocity and gravity is added each fixed step; nothing moves by itself.
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1;
        public bool useGravity = true;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void MovePosition(Vector3 position) => this.position = position;
        public void MoveRotation(Quaternion rot) => rotation = rot;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += Change(force, mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += rotation * Change(torque, mode);

        private Vector3 Change(Vector3 v, ForceMode mode) => mode switch
        {
            ForceMode.Force => v * (Time.fixedDeltaTime / mass),
            ForceMode.Acceleration => v * Time.fixedDeltaTime,
            ForceMode.Impulse => v / mass,
            _ => v
        };
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;

        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = new Vector3(1, 1, 1);

        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public class FixedJoint : Component
    {
        public Rigidbody connectedBody;
    }

    public struct ContactPoint
    {
        public ContactPoint(Vector3 point, Vector3 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public Vector3 point { get; }
        public Vector3 normal { get; }
    }

    // Made by the host and sent with gameObject.SendMessage("OnCollisionEnter", collision).
    public class Collision
    {
        public Collision(Collider other, params ContactPoint[] contacts)
        {
            collider = other;
            this.contacts = contacts;
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public ContactPoint[] contacts { get; }
    }
}
