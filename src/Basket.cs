/*
 * Builds a ring of box colliders around this object when it starts. Each of the segment children
 * sits on a circle of the given radius and faces along the tangent. Its box depth is the chord
 * between neighbouring segment edges, so the boxes meet edge to edge like a hoop wall.
 */
using UnityEngine;

public class Basket : MonoBehaviour
{
    public int segment;
    public float radius;
    public float width;
    public float height;
    public PhysicMaterial material;

    private void Start()
    {
        Transform transform = this.transform;
        // The full circle is split evenly: with segment = 8, angle = 2π/8 ≈ 0.785 rad.
        float angle = Mathf.PI / segment * 2f;
        // Chord length is 2·r·sin(angle/2); for radius 1 and 8 segments that is about 0.765.
        float length = Mathf.Sin(angle * 0.5f) * radius * 2f;
        for (int i = 0; i < segment; i++)
        {
            GameObject child = new GameObject(i.ToString());
            Transform childTransform = child.transform;
            if (childTransform != null)
            {
                // The centre sits at the middle of each arc, hence i + 0.5.
                Vector3 center = new Vector3(radius * Mathf.Cos(angle * (i + 0.5f)), 0f, radius * Mathf.Sin(angle * (i + 0.5f)));
                childTransform.position = center;
                // Crossing the radial direction with up gives the tangent, so each box's local z
                // runs along the ring.
                childTransform.rotation = Quaternion.LookRotation(Vector3.Cross(center, Vector3.up));
                // With worldPositionStays false, the position and rotation set above become local
                // to this object, so the ring follows the basket.
                childTransform.SetParent(transform, false);
            }

            BoxCollider collider = child.GetComponent<BoxCollider>();
            if (collider == null)
            {
                collider = child.AddComponent<BoxCollider>();
            }
            if (collider != null)
            {
                if (material != null)
                {
                    collider.material = material;
                }
                collider.size = new Vector3(width, height, length);
            }
        }
    }
}
