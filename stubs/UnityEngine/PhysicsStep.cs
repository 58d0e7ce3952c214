// Stand-in for Unity's physics engine step: each fixed step a non-kinematic Rigidbody falls under gravity
// and its sphere colliders meet the other box and sphere colliders: a trigger raises OnTriggerEnter(Collider),
// a solid raises OnCollisionEnter(Collision) and the body bounces off it (by the materials' bounciness).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static partial void __StepPhysics()
        {
            Physics.__Step(Time.fixedDeltaTime);
        }
    }

    public static partial class Physics
    {
        /// <summary>Pairs (moving sphere, other collider) touching in the last step: Enter is raised once per touch.</summary>
        static HashSet<(Collider, Collider)> __touching = new HashSet<(Collider, Collider)>();

        internal static void __Step(float dt)
        {
            List<Rigidbody> bodies = new List<Rigidbody>();
            List<Collider> colliders = new List<Collider>();
            foreach (GameObject go in GameObject.__all.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.__components)
                {
                    // Only the sphere colliders of a moving body are tested. Its boxes never hit
                    // anything, which Unity does not skip.
                    if (c is Rigidbody body && !body.isKinematic)
                    {
                        bodies.Add(body);
                    }
                    else if (c is Collider collider && collider.enabled && (collider is BoxCollider || collider is SphereCollider))
                    {
                        colliders.Add(collider);
                    }
                }
            }
            HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
            foreach (Rigidbody body in bodies)
            {
                if (body != null && body.gameObject.activeInHierarchy)
                {
                    __Move(body, colliders, dt, touching);
                }
            }
            __touching = touching;
        }

        static void __Move(Rigidbody body, List<Collider> colliders, float dt, HashSet<(Collider, Collider)> touching)
        {
            List<SphereCollider> spheres = new List<SphereCollider>();
            float smallest = float.MaxValue;
            foreach (SphereCollider sphere in body.GetComponentsInChildren<SphereCollider>())
            {
                if (sphere.enabled && sphere.attachedRigidbody == body)
                {
                    spheres.Add(sphere);
                    smallest = Mathf.Min(smallest, __Radius(sphere));
                }
            }
            Vector3 g = body.useGravity ? gravity : Vector3.zero;
            // Sub-steps keep a fast body from passing through a thin collider between two steps.
            float travel = (body.velocity.magnitude + g.magnitude * dt) * dt;
            int count = spheres.Count == 0 ? 1 : Mathf.Clamp(Mathf.CeilToInt(travel / (smallest * 0.5f)), 1, 50);
            float h = dt / count;
            for (int i = 0; i < count && body != null; i++)
            {
                Transform t = body.transform;
                t.position += body.velocity * h + g * (0.5f * h * h);
                body.velocity += g * h;
                if (body.angularVelocity != Vector3.zero)
                {
                    t.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * h * Mathf.Rad2Deg, body.angularVelocity) * t.rotation;
                }
                foreach (SphereCollider sphere in spheres)
                {
                    foreach (Collider other in colliders)
                    {
                        // The other collider is never moved or given velocity, even when it
                        // belongs to another moving body, while Unity pushes both bodies.
                        if (sphere == null || other == null || other.attachedRigidbody == body || !other.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        __Meet(body, sphere, other, touching);
                    }
                }
            }
        }

        static void __Meet(Rigidbody body, SphereCollider sphere, Collider other, HashSet<(Collider, Collider)> touching)
        {
            Vector3 center = sphere.transform.TransformPoint(sphere.center);
            float radius = __Radius(sphere);
            Vector3 normal;
            float depth;
            if (!__Overlap(center, radius, other, out normal, out depth))
            {
                return;
            }
            // Only Enter is raised here. There is no OnTriggerExit, OnTriggerStay, OnCollisionExit
            // or OnCollisionStay as in Unity.
            bool isNew = touching.Add((sphere, other)) && !__touching.Contains((sphere, other));
            if (sphere.isTrigger || other.isTrigger)
            {
                if (isNew)
                {
                    sphere.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
                    other.gameObject.SendMessage("OnTriggerEnter", sphere, SendMessageOptions.DontRequireReceiver);
                }
                return;
            }
            // Contacts change only the position and the velocity along the normal. There is no
            // friction and no change to angular velocity, unlike Unity.
            body.transform.position += normal * depth;
            float along = Vector3.Dot(body.velocity, normal);
            if (along < 0f)
            {
                // Taking the larger bounciness differs from Unity, whose PhysicMaterial averages
                // the two by default.
                float bounce = Mathf.Max(__Bounciness(sphere), __Bounciness(other));
                body.velocity -= normal * ((1f + bounce) * along);
            }
            if (isNew)
            {
                sphere.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = other }, SendMessageOptions.DontRequireReceiver);
                if (other != null)
                {
                    other.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = sphere }, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        static float __Bounciness(Collider collider)
        {
            return collider == null || collider.material == null ? 0f : collider.material.bounciness;
        }

        static float __Radius(SphereCollider sphere)
        {
            Vector3 s = sphere.transform.lossyScale;
            return sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        /// <summary>Whether a sphere meets the collider; normal points from the collider to the sphere, depth is how far in.</summary>
        static bool __Overlap(Vector3 center, float radius, Collider other, out Vector3 normal, out float depth)
        {
            normal = Vector3.up;
            depth = 0f;
            Transform t = other.transform;
            if (other is SphereCollider sphere)
            {
                Vector3 c = t.TransformPoint(sphere.center);
                Vector3 d = center - c;
                float sum = radius + __Radius(sphere);
                if (d.sqrMagnitude >= sum * sum)
                {
                    return false;
                }
                normal = d.magnitude > 1e-5f ? d.normalized : Vector3.up;
                depth = sum - d.magnitude;
                return true;
            }
            BoxCollider box = (BoxCollider)other;
            Vector3 half = box.size * 0.5f;
            Vector3 local = t.InverseTransformPoint(center) - box.center;
            Vector3 clamped = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            if (clamped == local)
            {
                // The centre is inside: out through the nearest face.
                int axis = 0;
                float least = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float gap = half[i] - Mathf.Abs(local[i]);
                    if (gap < least)
                    {
                        least = gap;
                        axis = i;
                    }
                }
                clamped[axis] = local[axis] < 0f ? -half[axis] : half[axis];
                Vector3 face = t.TransformPoint(clamped + box.center);
                Vector3 inward = face - center;
                normal = inward.magnitude > 1e-5f ? inward.normalized : Vector3.up;
                depth = inward.magnitude + radius;
                return true;
            }
            Vector3 closest = t.TransformPoint(clamped + box.center);
            Vector3 away = center - closest;
            if (away.sqrMagnitude >= radius * radius)
            {
                return false;
            }
            normal = away.magnitude > 1e-5f ? away.normalized : Vector3.up;
            depth = radius - away.magnitude;
            return true;
        }
    }
}
