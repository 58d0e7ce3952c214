// Stand-in for Unity's UnityEngine.Object: identity, destroyed-is-null, Instantiate, Destroy, DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        internal bool __destroyed;
        internal bool __pendingDestroy;
        string __name = "";
        static int __nextId = 1;
        readonly int __id = __nextId++;

        public virtual string name
        {
            get { return __name; }
            set { __name = value ?? ""; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && __destroyed;
        }

        public override int GetHashCode()
        {
            return __id;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.__destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj) || obj.__pendingDestroy)
            {
                return;
            }
            if (t > 0f)
            {
                EngineLoop.__delayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
                return;
            }
            obj.__pendingDestroy = true;
            EngineLoop.__destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            obj.__DestroyNow();
        }

        internal virtual void __DestroyNow()
        {
            __destroyed = true;
        }

        /// <summary>
        /// This stub marks the root of any child it is given, while Unity only warns for an object
        /// that is not a root and keeps nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.__dontDestroyOnLoad = true;
            }
        }

        /// <summary>
        /// Only components are gathered here, so a GameObject type gives an empty array, while
        /// Unity also finds GameObjects and other loaded objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (GameObject go in GameObject.__all.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.__components)
                    {
                        if (c is T t && (!(c is Behaviour b) || b.enabled))
                        {
                            list.Add(t);
                        }
                    }
                }
            }
            return list.ToArray();
        }
    }
}
