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

    public static float GetParabolaTime(float distance, float height, float velocity, float gravity, out float angle)
    {
        if (gravity == 0f)
        {
            angle = Mathf.Atan(height / distance);
            return Mathf.Sqrt(distance * distance + height * height) / velocity;
        }

        angle = 0f;
        float temp = velocity * velocity;
        float temp2 = gravity * distance;
        float temp3 = temp * temp - gravity * (temp2 * distance - 2f * height * temp);
        if (temp3 < 0f)
        {
            return 0f;
        }

        float temp4 = Mathf.Sqrt(temp3);
        angle = Mathf.Max(Mathf.Atan((-temp + temp4) / temp2), Mathf.Atan((-temp - temp4) / temp2));
        return distance / (velocity * Mathf.Cos(angle));
    }

    public static float GetParabolaVelocity(float distance, float height, float gravity, float angle)
    {
        float cos = Mathf.Cos(angle);
        float temp = gravity * distance * distance * 0.5f / (height * cos * cos - distance * Mathf.Sin(angle) * cos);
        return temp > 0f ? Mathf.Sqrt(temp) : 0f;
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

        Transform oldParent = ballTransform.parent;
        if (oldParent != null)
        {
            ballTransform.SetParent(null, true);
        }

        Rigidbody temp = Instantiate(ball);

        if (oldParent != null)
        {
            ballTransform.SetParent(oldParent, true);
        }

        if (temp == null)
        {
            return null;
        }

        temp.isKinematic = false;

        Collider tempCollider = temp.GetComponent<Collider>();
        if (tempCollider != null)
        {
            tempCollider.enabled = true;
        }

        GameObject tempGameObject = temp.gameObject;
        if (tempGameObject != null)
        {
            tempGameObject.SetActive(true);
        }

        Vector3 currentPos = transform.TransformPoint(this.offset);
        temp.position = currentPos;
        Vector3 targetOffset = target.position - currentPos;
        Vector3 velocity = new Vector3(targetOffset.x / moveTime, targetOffset.y / moveTime + Physics.gravity.magnitude * moveTime * 0.5f, targetOffset.z / moveTime);
        velocity *= offset.y;
        velocity += Vector3.Cross(targetOffset, Vector3.down).normalized * offset.x;
        temp.velocity = velocity;
        temp.AddRelativeTorque(new Vector3(Random.Range(minTorque.x, maxTorque.x), Random.Range(minTorque.y, maxTorque.y), Random.Range(minTorque.z, maxTorque.z)));

        Destroy(tempGameObject, liveTime);

        return temp;
    }
}
