// Stand-in for Unity's Transform and RectTransform: hierarchy, child order, '/' paths, local and world space.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> __children = new List<Transform>();
        Transform __parent;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return __parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return __parent == null ? this : __parent.root; }
        }

        public int childCount
        {
            get { return __children.Count; }
        }

        public Transform GetChild(int index)
        {
            return __children[index];
        }

        /// <summary>
        /// This walks a copy, so children moved during the loop are still visited, while Unity's
        /// enumerator reads children by index as it goes.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return __children.ToArray().GetEnumerator();
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == __parent)
            {
                return;
            }
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (__parent != null)
            {
                __parent.__children.Remove(this);
            }
            __parent = parent;
            if (parent != null)
            {
                parent.__children.Add(this);
            }
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(ps.x == 0f ? 0f : scale.x / ps.x, ps.y == 0f ? 0f : scale.y / ps.y, ps.z == 0f ? 0f : scale.z / ps.z);
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive && !isActive)
            {
                gameObject.__Deactivate();
            }
            else if (!wasActive && isActive)
            {
                gameObject.__Activate();
            }
        }

        public void SetSiblingIndex(int index)
        {
            if (__parent != null)
            {
                __parent.__children.Remove(this);
                __parent.__children.Insert(Mathf.Clamp(index, 0, __parent.__children.Count), this);
            }
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.__children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 ps = __parent == null ? Vector3.one : __parent.lossyScale;
                return Vector3.Scale(ps, localScale);
            }
        }

        public Quaternion rotation
        {
            get { return __parent == null ? localRotation : __parent.rotation * localRotation; }
            set { localRotation = __parent == null ? value : Quaternion.Inverse(__parent.rotation) * value; }
        }

        public Vector3 position
        {
            get { return __parent == null ? localPosition : __parent.TransformPoint(localPosition); }
            set { localPosition = __parent == null ? value : __parent.InverseTransformPoint(value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = localRotation * Vector3.Scale(localScale, position) + localPosition;
            return __parent == null ? p : __parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = __parent == null ? position : __parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(localScale.x == 0f ? 0f : p.x / localScale.x, localScale.y == 0f ? 0f : p.y / localScale.y, localScale.z == 0f ? 0f : p.z / localScale.z);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(xAngle, yAngle, zAngle);
            rotation = relativeTo == Space.Self ? rotation * q : q * rotation;
        }

        internal RectTransform __ToRectTransform()
        {
            if (this is RectTransform rt)
            {
                return rt;
            }
            RectTransform r = new RectTransform();
            r.__gameObject = __gameObject;
            r.__parent = __parent;
            r.localPosition = localPosition;
            r.localRotation = localRotation;
            r.localScale = localScale;
            r.__children.AddRange(__children);
            foreach (Transform child in __children)
            {
                child.__parent = r;
            }
            if (__parent != null)
            {
                __parent.__children[__parent.__children.IndexOf(this)] = r;
            }
            __gameObject.__components[0] = r;
            return r;
        }
    }

    public enum Space
    {
        Self
    }

    public static class RectTransformUtility
    {
        /// <summary>A screen point in the rectangle's local plane (a screen-space canvas: no camera).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is ignored and true is always returned. Unity uses the camera to cast a ray for
            // camera and world-space canvases.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }

    public partial class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        /// <summary>
        /// This is taken as localPosition's x and y, while Unity measures it from the anchors'
        /// reference point. The two match only when the anchors sit at the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>The rectangle in local space; anchors that stretch take the parent's size.</summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = __ParentSize();
                Vector2 size = new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * parentSize.x, sizeDelta.y + (anchorMax.y - anchorMin.y) * parentSize.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 __ParentSize()
        {
            RectTransform p = parent as RectTransform;
            return p == null ? new Vector2(Screen.width, Screen.height) : p.rect.size;
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
        }
    }
}
