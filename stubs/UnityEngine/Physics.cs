// Stand-in for Unity's physics as the scripts use it: bodies, colliders, contacts (data; the stepping is
// in PhysicsStep.cs).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force
    }

    public static partial class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
    }

    public class PhysicMaterial : Object
    {
        public float bounciness;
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

        /// <summary>
        /// The torque is divided by mass here, not by the body's inertia tensor as in Unity.
        /// </summary>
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

    public struct ClothSphereColliderPair
    {
        public SphereCollider first;
    }

    public class Cloth : Component
    {
        public ClothSphereColliderPair[] sphereColliders = new ClothSphereColliderPair[0];
    }

    public class Collision
    {
        public Collider collider;
    }
}
