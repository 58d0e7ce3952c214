/*
 * Throws copies of a ball rigidbody towards a target, with two helpers for ballistic launch angles
 * and speeds. Throw clones the ball, turns its physics on and starts it from a point offset in
 * this object's space. Its velocity reaches the target in moveTime under scene gravity, scaled and
 * bent sideways by the gesture offset passed in. Each copy gets a random spin and is destroyed
 * after liveTime seconds.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    public Transform target;
    public Rigidbody ball;
    public Vector3 offset;
    public Vector3 minTorque;
    public Vector3 maxTorque;
    public float moveTime;
    public float liveTime;

    /// <summary>
    /// Finds the launch angle for a fixed speed to reach a point distance ahead and height up, and
    /// returns the flight time. With gravity -10, distance 10, height 0 and velocity 10, the
    /// discriminant is 0, the angle is atan(1) = 45°, and the time is 10/(10·cos 45°) ≈ 1.41. A
    /// negative discriminant means the point is out of reach and gives angle 0, time 0.
    /// </summary>
    public static float GetParabolaTime(float distance, float height, float velocity, float gravity, out float angle)
    {
        // Without gravity the path is a straight line to the point at the given speed.
        if (gravity == 0f)
        {
            angle = Mathf.Atan(height / distance);
            return Mathf.Sqrt(distance * distance + height * height) / velocity;
        }

        angle = 0f;
        float velocitySquared = velocity * velocity;
        float gravityDistance = gravity * distance;
        float discriminant = velocitySquared * velocitySquared - gravity * (gravityDistance * distance - 2f * height * velocitySquared);
        if (discriminant < 0f)
        {
            return 0f;
        }

        float root = Mathf.Sqrt(discriminant);
        // Of the two solutions, the larger angle, the high lob, is chosen.
        angle = Mathf.Max(Mathf.Atan((-velocitySquared + root) / gravityDistance), Mathf.Atan((-velocitySquared - root) / gravityDistance));
        return distance / (velocity * Mathf.Cos(angle));
    }

    /// <summary>
    /// Gives the speed needed at a given angle. With gravity -10, distance 10, height 0 and 45°,
    /// the denominator is -5 and the squared speed is 100, giving 10; a non-positive square means
    /// no reach and returns 0.
    /// </summary>
    public static float GetParabolaVelocity(float distance, float height, float gravity, float angle)
    {
        float cos = Mathf.Cos(angle);
        float velocitySquared = gravity * distance * distance * 0.5f / (height * cos * cos - distance * Mathf.Sin(angle) * cos);
        return velocitySquared > 0f ? Mathf.Sqrt(velocitySquared) : 0f;
    }

    public Rigidbody Throw(Vector2 offset)
    {
        if (target == null || ball == null)
        {
            return null;
        }

        Transform transform = this.transform;
        if (transform == null)
        {
            return null;
        }

        Transform ballTransform = ball == null ? null : ball.transform;
        if (ballTransform == null)
        {
            return null;
        }

        // The source ball is detached while it is cloned, then put back under its old parent
        // keeping its world pose, so the scene copy stays where it was.
        Transform oldParent = ballTransform.parent;
        if (oldParent != null)
        {
            ballTransform.SetParent(null, true);
        }

        Rigidbody thrown = Instantiate(ball);

        if (oldParent != null)
        {
            ballTransform.SetParent(oldParent, true);
        }

        if (thrown == null)
        {
            return null;
        }

        // The template may be kinematic, inactive or have its collider off; the clone gets all
        // three turned on.
        thrown.isKinematic = false;

        Collider collider = thrown.GetComponent<Collider>();
        if (collider != null)
        {
            collider.enabled = true;
        }

        GameObject thrownObject = thrown.gameObject;
        if (thrownObject != null)
        {
            thrownObject.SetActive(true);
        }

        Vector3 currentPos = transform.TransformPoint(this.offset);
        thrown.position = currentPos;
        Vector3 targetOffset = target.position - currentPos;
        // Per-axis speed that covers targetOffset in moveTime, with g·t/2 added vertically to
        // cancel the drop. A target at (0,0,10) with moveTime 1 and g 9.81 gives (0, 4.905, 10).
        Vector3 velocity = new Vector3(targetOffset.x / moveTime, targetOffset.y / moveTime + Physics.gravity.magnitude * moveTime * 0.5f, targetOffset.z / moveTime);
        // offset.y scales the whole launch, so 1 lands on target while other values fall short or
        // overshoot.
        velocity *= offset.y;
        // Crossing the offset with down gives a horizontal sideways direction: for a target along
        // +z it is +x, and offset.x adds that many units per second sideways.
        velocity += Vector3.Cross(targetOffset, Vector3.down).normalized * offset.x;
        thrown.velocity = velocity;
        thrown.AddRelativeTorque(new Vector3(Random.Range(minTorque.x, maxTorque.x), Random.Range(minTorque.y, maxTorque.y), Random.Range(minTorque.z, maxTorque.z)));

        Destroy(thrownObject, liveTime);

        return thrown;
    }
}
