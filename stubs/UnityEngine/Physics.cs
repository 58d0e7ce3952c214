// Stand-in for Unity's physics as the scripts use it: bodies, colliders, contacts (data; the stepping is
// in PhysicsStep.cs).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Impulse,
        VelocityChange,
        Acceleration
    }

    public static partial class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
    }

    public class PhysicMaterial : Object
    {
        public float bounciness;
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
    }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocity += mode == ForceMode.Impulse ? force / mass : mode == ForceMode.VelocityChange ? force : force / mass * Time.fixedDeltaTime;
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            angularVelocity += transform.rotation * torque / mass * (mode == ForceMode.Force ? Time.fixedDeltaTime : 1f);
        }
    }

    public partial class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial material;

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
    }

    public struct ClothSphereColliderPair
    {
        public SphereCollider first;
        public SphereCollider second;

        public ClothSphereColliderPair(SphereCollider a)
        {
            first = a;
            second = null;
        }
    }

    public class Cloth : Component
    {
        public ClothSphereColliderPair[] sphereColliders = new ClothSphereColliderPair[0];
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts = new ContactPoint[0];

        public GameObject gameObject
        {
            get { return collider == null ? null : collider.gameObject; }
        }

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }

        public Rigidbody rigidbody
        {
            get { return collider == null ? null : collider.attachedRigidbody; }
        }
    }
}
