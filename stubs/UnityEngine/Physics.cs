// Stand-in for Unity's engine (UnityEngine): rigidbodies, colliders and joints, with a plain physics step, no physics
// engine: bodies move by their velocity and out of static colliders, and the contacts of axis-aligned bounds send
// Unity's collision and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    // Forces and impulses add to velocity and gravity is added each fixed step; the physics step moves the body.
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

    // The physics step moves and turns this body with the connected body from where that body was when it was set,
    // so that their relative pose holds; a body that a script places elsewhere keeps its new place.
    public class FixedJoint : Component
    {
        private Rigidbody _connectedBody;
        internal Vector3 _bodyPosition;
        internal Quaternion _bodyRotation;

        public Rigidbody connectedBody
        {
            get => _connectedBody;
            set
            {
                _connectedBody = value;
                (_bodyPosition, _bodyRotation) = value != null ? (value.position, value.rotation) : default;
            }
        }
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

    // Sent with gameObject.SendMessage("OnCollisionEnter", collision) by the physics step.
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

    // The plain physics step that EngineHost.Frame runs in each fixed step, after FixedUpdate and gravity.
    internal static class Physics
    {
        private const float Skin = 0.01f;
        private static List<(Collider, Collider)> _contacts = new();

        internal static void Reset() => _contacts.Clear();

        internal static void Simulate(float step)
        {
            var active = EngineHost._objects.Where(g => g.activeInHierarchy).ToList();
            var colliders = active.SelectMany(g => g._components.OfType<Collider>()).ToList();
            var bodies = active.SelectMany(g => g._components.OfType<Rigidbody>()).ToList();
            foreach (var body in bodies.Where(b => Joint(b) == null))
            {
                body.position += body.velocity * step;
            }
            foreach (var body in bodies.Where(b => Joint(b) != null))
            {
                Follow(body, Joint(body));
            }
            var statics = colliders.Where(c => !c.isTrigger && Body(c) == null).ToList();
            foreach (var c in colliders.Where(c => !c.isTrigger && Body(c) != null && Joint(Body(c)) == null))
            {
                statics.ForEach(s => PushOut(Body(c), c, s.bounds));
            }

            var contacts = new List<(Collider, Collider)>();
            for (var i = 0; i < colliders.Count; i++)
            {
                for (var j = i + 1; j < colliders.Count; j++)
                {
                    if (Counts(colliders[i], colliders[j]) && Overlap(colliders[i].bounds, colliders[j].bounds).All(o => o >= -Skin))
                    {
                        contacts.Add((colliders[i], colliders[j]));
                    }
                }
            }
            var ended = _contacts.Except(contacts).Where(p => Present(p.Item1) && Present(p.Item2)).ToList();
            var begun = contacts.Except(_contacts).ToList();
            _contacts = contacts;
            ended.ForEach(p => Send(p.Item1, p.Item2, "Exit"));
            begun.ForEach(p => Send(p.Item1, p.Item2, "Enter"));
        }

        // A joint that is being destroyed holds no more.
        private static FixedJoint Joint(Rigidbody body) =>
            body.GetComponent<FixedJoint>() is FixedJoint j && j.connectedBody != null && !EngineHost._destroys.Contains(j) ? j : null;

        private static Rigidbody Body(Collider c) => c.GetComponentInParent<Rigidbody>();

        private static bool Present(Collider c) => Object.Alive(c) && c.gameObject.activeInHierarchy;

        // The body moves and turns with the connected body since the last step, and takes its velocity.
        private static void Follow(Rigidbody body, FixedJoint joint)
        {
            var other = joint.connectedBody;
            var turn = other.rotation * Quaternion.Inverse(joint._bodyRotation);
            body.position = other.position + turn * (body.position - joint._bodyPosition);
            body.rotation = turn * body.rotation;
            body.velocity = other.velocity;
            (joint._bodyPosition, joint._bodyRotation) = (other.position, other.rotation);
        }

        // Out along the axis of least overlap; velocity into the collider stops, and all of it on a floor.
        private static void PushOut(Rigidbody body, Collider collider, Bounds other)
        {
            var bounds = collider.bounds;
            var overlap = Overlap(bounds, other);
            if (overlap.Any(o => o <= 0))
            {
                return;
            }
            var (axis, sign) = Side(bounds, other);
            body.position += Along(axis, sign * overlap[axis]);
            var velocity = Axes(body.velocity);
            if (velocity[axis] * sign < 0)
            {
                body.velocity = axis == 1 && sign > 0 ? Vector3.zero : body.velocity - Along(axis, velocity[axis]);
            }
        }

        // Two colliders of one body, or a jointed body with its connected body, never touch; nor do two static ones.
        private static bool Counts(Collider a, Collider b)
        {
            var (bodyA, bodyB) = (Body(a), Body(b));
            return (bodyA != null || bodyB != null) && bodyA != bodyB && !JointedTo(bodyA, bodyB) && !JointedTo(bodyB, bodyA);
        }

        private static bool JointedTo(Rigidbody body, Rigidbody other) => body != null && Joint(body) is FixedJoint j && j.connectedBody == other;

        private static void Send(Collider a, Collider b, string phase)
        {
            var trigger = a.isTrigger || b.isTrigger;
            Deliver(a, b, trigger, phase);
            Deliver(b, a, trigger, phase);
        }

        // To the collider's object, and to its body's object where that is another one.
        private static void Deliver(Collider self, Collider other, bool trigger, string phase)
        {
            object message = trigger ? other : phase == "Exit" ? new Collision(other) : new Collision(other, Contact(self.bounds, other.bounds));
            var body = Body(self);
            foreach (var target in new[] { self.gameObject, body?.gameObject }.Distinct().Where(g => g != null))
            {
                target.SendMessage((trigger ? "OnTrigger" : "OnCollision") + phase, message);
            }
        }

        // At the centre of the overlap, with the normal from the other side toward this one along the axis of least overlap.
        private static ContactPoint Contact(Bounds self, Bounds other)
        {
            var (min, max) = (Axes(self.min), Axes(self.max));
            var (otherMin, otherMax) = (Axes(other.min), Axes(other.max));
            var point = Enumerable.Range(0, 3).Select(i => (Math.Max(min[i], otherMin[i]) + Math.Min(max[i], otherMax[i])) / 2).ToArray();
            var (axis, sign) = Side(self, other);
            return new ContactPoint(new Vector3(point[0], point[1], point[2]), Along(axis, sign));
        }

        // The axis of least overlap, and on which side of the other box this one is along it.
        private static (int axis, int sign) Side(Bounds self, Bounds other)
        {
            var overlap = Overlap(self, other);
            var axis = Array.IndexOf(overlap, overlap.Min());
            return (axis, Axes(self.center)[axis] < Axes(other.center)[axis] ? -1 : 1);
        }

        // How far the bounds overlap along each axis; negative where they are apart.
        private static float[] Overlap(Bounds a, Bounds b)
        {
            var (minA, maxA, minB, maxB) = (Axes(a.min), Axes(a.max), Axes(b.min), Axes(b.max));
            return Enumerable.Range(0, 3).Select(i => Math.Min(maxA[i], maxB[i]) - Math.Max(minA[i], minB[i])).ToArray();
        }

        private static float[] Axes(Vector3 v) => new[] { v.x, v.y, v.z };

        private static Vector3 Along(int axis, float value) => new Vector3(axis == 0 ? value : 0, axis == 1 ? value : 0, axis == 2 ? value : 0);
    }
}
