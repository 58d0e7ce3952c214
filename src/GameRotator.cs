/*
 * Turns its transform by drag offsets and eases it back to its starting angles. Rotate sets a
 * target relative to the start, Update damps toward it per axis each frame while keeping z, and
 * Reset(Vector2) schedules the parameterless Reset after resetTime unless a later Rotate cancels
 * it.
 */
using UnityEngine;

public class GameRotator : MonoBehaviour
{
    public Vector2 scale;
    public Vector2 smoothTime;
    public Vector2 maxSpeed;
    public float resetTime = 4.0f;

    private Vector2 __reset;
    private Vector2 __current;
    private Vector2 __offset;
    private Vector2 __velocity;

    public void Rotate(Vector2 offset)
    {
        CancelInvoke("Reset");

        // Axes cross over: horizontal drag changes yaw and is scaled by scale.y, while vertical
        // drag changes pitch and is scaled by scale.x.
        offset.x *= this.scale.y;
        offset.y *= this.scale.x;

        __offset.x = __reset.x - offset.y;
        __offset.y = __reset.y - offset.x;
    }

    public void Reset(Vector2 offset)
    {
        Invoke("Reset", this.resetTime);
    }

    public void Reset()
    {
        __offset = __reset;

        // Wrapping and shifting by 360 makes the return take the short way: a start of 10 and a
        // current of 350 give delta -340, so current becomes -10 and turns only 20 degrees.
        __current.x %= 360;
        __current.y %= 360;

        float delta = __offset.x - __current.x;

        if (Mathf.Abs(delta) > 180)
            __current.x += Mathf.Sign(delta) * 360;

        delta = __offset.y - __current.y;

        if (Mathf.Abs(delta) > 180)
            __current.y += Mathf.Sign(delta) * 360;
    }

    void Start()
    {
        Transform transform = this.transform;

        if (transform == null)
            return;

        __reset = transform.eulerAngles;
        __current = __reset;
        __offset = __current;
    }
    void Update()
    {
        Transform transform = this.transform;

        if (transform == null)
            return;

        __current.x = Mathf.SmoothDamp(__current.x, __offset.x, ref __velocity.x, smoothTime.x, maxSpeed.x);
        __current.y = Mathf.SmoothDamp(__current.y, __offset.y, ref __velocity.y, smoothTime.y, maxSpeed.y);

        transform.eulerAngles = new Vector3(__current.x, __current.y, transform.eulerAngles.z);
    }
}
