/*
 * Draws a drag gesture as a line and reports how far the pointer has moved from where it was
 * pressed. At drag start the LineRenderer gets count vertices, all at the start point, and each
 * drag event moves the next vertex to the pointer, so at most count - 1 moves are recorded. Screen
 * points are projected just beyond the camera's near plane and made local when the renderer is not
 * in world space. onMove and onEnd receive the offset from the press point, in rect-local units
 * for UI objects or screen pixels otherwise.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(LineRenderer))]
public class LineDrawer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Serializable so listeners for the offset events can be wired in the inspector.
    /// </summary>
    [System.Serializable]
    public class OffsetEvent : UnityEvent<Vector2> { }

    public OffsetEvent onMove;
    public OffsetEvent onEnd;

    /// <summary>
    /// Number of line vertices; with count below 2, drag events never move a vertex.
    /// </summary>
    public int count;
    /// <summary>
    /// Index of the last vertex written; reset to 0 at drag start.
    /// </summary>
    private int __index;
    private Vector2 __position;
    private LineRenderer __lineRenderer;

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        if (__lineRenderer == null)
        {
            __lineRenderer = GetComponent<LineRenderer>();
        }
        if (__lineRenderer == null)
        {
            return;
        }

        // All vertices start at the press point so the unused tail collapses onto it instead of
        // showing the previous stroke.
        __lineRenderer.SetVertexCount(count);
        __index = 0;

        if (eventData == null)
        {
            return;
        }

        Vector3 position = eventData.position;
        Camera enterEventCamera = eventData.enterEventCamera;
        // Falls back to the main camera when the event has none, as with overlay UI.
        enterEventCamera = enterEventCamera == null ? Camera.main : enterEventCamera;
        if (enterEventCamera != null)
        {
            // Places the point one unit beyond the near plane so ScreenToWorldPoint returns a
            // point in front of the camera.
            position.z = enterEventCamera.nearClipPlane + 1f;
            position = enterEventCamera.ScreenToWorldPoint(position);
        }

        if (!__lineRenderer.useWorldSpace)
        {
            Transform transform = this.transform;
            if (transform != null)
            {
                position = transform.InverseTransformPoint(position);
            }
        }

        for (int i = 0; i < count; i++)
        {
            __lineRenderer.SetPosition(i, position);
        }
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        // Stops once the last vertex is filled: with count = 5, drags write indices 1 to 4, and
        // after that onMove is no longer raised either.
        if (__lineRenderer == null || eventData == null || __index >= count - 1)
        {
            return;
        }

        // The raw screen position is kept for the onMove offset below.
        __position = eventData.position;
        Vector3 position = __position;
        Camera enterEventCamera = eventData.enterEventCamera;
        enterEventCamera = enterEventCamera == null ? Camera.main : enterEventCamera;
        if (enterEventCamera != null)
        {
            position.z = enterEventCamera.nearClipPlane + 1f;
            position = enterEventCamera.ScreenToWorldPoint(position);
        }

        if (!__lineRenderer.useWorldSpace)
        {
            Transform transform = this.transform;
            if (transform != null)
            {
                position = transform.InverseTransformPoint(position);
            }
        }

        // Pre-increment, because vertex 0 holds the start point.
        __lineRenderer.SetPosition(++__index, position);

        if (onMove != null)
        {
            Vector2 screenPoint = __position;
            Vector2 pressPoint = eventData.pressPosition;
            RectTransform rectTransform = transform as RectTransform;
            if (rectTransform != null)
            {
                // A null camera treats the rect as screen-space overlay. For an unscaled rect, a
                // press at (100,100) and pointer at (160,130) give an offset of (60,30).
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, null, out screenPoint);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pressPoint, null, out pressPoint);
            }
            onMove.Invoke(screenPoint - pressPoint);
        }
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        // Nothing is drawn here; the line stays as the last drag left it.
        if (eventData == null)
        {
            return;
        }

        if (onEnd != null)
        {
            Vector2 screenPoint = eventData.position;
            Vector2 pressPoint = eventData.pressPosition;
            RectTransform rectTransform = transform as RectTransform;
            if (rectTransform != null)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, null, out screenPoint);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, pressPoint, null, out pressPoint);
            }
            onEnd.Invoke(screenPoint - pressPoint);
        }
    }
}
