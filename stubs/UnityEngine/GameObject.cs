// Stand-in for Unity's GameObject: components, activation, messages, lookup by name and tag.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> __all = new List<GameObject>();
        internal readonly List<Component> __components = new List<Component>();
        internal bool __dontDestroyOnLoad;
        internal bool __activeSelf = true;

        /// <summary>
        /// Any string can be assigned to this field, whether or not the tag is defined, unlike
        /// Unity, whose GameObject.tag setter throws for a tag that is not defined.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) < 0)
        {
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        GameObject(string name, bool plainTransform)
        {
            this.name = name;
            Transform t = plainTransform ? new Transform() : new RectTransform();
            t.__gameObject = this;
            __components.Add(t);
            __all.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)__components[0]; }
        }

        public bool activeSelf
        {
            get { return __activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.__activeSelf)
                    {
                        return false;
                    }
                }
                return !__destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (value == __activeSelf || __destroyed)
            {
                return;
            }
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            if (!value && parentActive)
            {
                __Deactivate();
            }
            __activeSelf = value;
            if (value && parentActive)
            {
                __Activate();
            }
        }

        internal void __Activate()
        {
            foreach (Component c in __components.ToArray())
            {
                c.__OnActivate();
            }
            foreach (Transform child in transform.__children.ToArray())
            {
                if (child.gameObject.__activeSelf)
                {
                    child.gameObject.__Activate();
                }
            }
        }

        internal void __Deactivate()
        {
            foreach (Transform child in transform.__children.ToArray())
            {
                if (child.gameObject.__activeSelf)
                {
                    child.gameObject.__Deactivate();
                }
            }
            foreach (Component c in __components.ToArray())
            {
                c.__OnDeactivate();
                (c as MonoBehaviour)?.StopAllCoroutines();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (r.m_Type0 != null && GetComponent(r.m_Type0) == null)
                {
                    AddComponent(r.m_Type0);
                }
            }
            if (type == typeof(RectTransform))
            {
                return transform.__ToRectTransform();
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.__gameObject = this;
            Cloner.FillDefaults(c, 0);
            __components.Add(c);
            if (activeInHierarchy)
            {
                c.__OnActivate();
            }
            return c;
        }

        internal Component __AddComponentInactive(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                return type == typeof(RectTransform) ? transform.__ToRectTransform() : transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.__gameObject = this;
            __components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in __components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in __components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in __components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            __Collect(list, includeInactive);
            return list.ToArray();
        }

        void __Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in __components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            foreach (Transform child in transform.__children)
            {
                child.gameObject.__Collect(list, includeInactive);
            }
        }

        /// <summary>
        /// This stub also searches inactive parents, because the loop never checks
        /// activeInHierarchy, unlike Unity, whose GetComponentInParent&lt;T&gt;() returns only
        /// components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in __components.ToArray())
            {
                if (c is MonoBehaviour)
                {
                    received |= Messages.Send(c, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in __all.ToArray())
            {
                if (go.name == parts[0] && go.activeInHierarchy && (!name.StartsWith("/") || go.transform.parent == null))
                {
                    Transform t = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return __all.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        internal override void __DestroyNow()
        {
            if (__destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                __Deactivate();
            }
            foreach (Transform child in transform.__children.ToArray())
            {
                child.gameObject.__DestroyNow();
            }
            foreach (Component c in __components.ToArray())
            {
                c.__Kill();
            }
            if (transform.parent != null)
            {
                transform.parent.__children.Remove(transform);
            }
            __all.Remove(this);
            __destroyed = true;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    static class Messages
    {
        static readonly Dictionary<string, MethodInfo> __cache = new Dictionary<string, MethodInfo>();

        /// <summary>The method of that name taking `parameters` arguments (0 or 1), else the other one, as Unity picks an overload.</summary>
        internal static MethodInfo Find(Type type, string name, int parameters = 0)
        {
            string key = type.FullName + ":" + name + ":" + parameters;
            lock (__cache)
            {
                if (__cache.TryGetValue(key, out MethodInfo cached))
                {
                    return cached;
                }
                MethodInfo found = null, other = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        int count = m.GetParameters().Length;
                        if (m.Name == name && count == parameters)
                        {
                            found = m;
                            break;
                        }
                        if (m.Name == name && count <= 1 && other == null)
                        {
                            other = m;
                        }
                    }
                }
                __cache[key] = found ?? other;
                return found ?? other;
            }
        }

        internal static bool Send(object target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, value == null ? 0 : 1);
            if (m == null)
            {
                return false;
            }
            Call(target, m, value);
            return true;
        }

        internal static object Call(object target, MethodInfo m, object value)
        {
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
            catch (ArgumentException)
            {
                Debug.LogError(target.GetType().Name + "." + m.Name + " has different parameters than the message sent");
                return null;
            }
        }
    }
}
