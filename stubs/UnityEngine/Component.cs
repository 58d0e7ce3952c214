// Stand-in for Unity's Component, Behaviour and MonoBehaviour: the life cycle of scripts (Awake, OnEnable,
// Start, Update, OnDisable, OnDestroy), found by name through reflection as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject __gameObject;

        public GameObject gameObject
        {
            get { return __gameObject; }
        }

        public Transform transform
        {
            get { return __gameObject.transform; }
        }

        public override string name
        {
            get { return __gameObject != null ? __gameObject.name : base.name; }
            set { __gameObject.name = value; }
        }

        public string tag
        {
            get { return __gameObject.tag; }
            set { __gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return __gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return __gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return __gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return __gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return __gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return __gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return __gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return __gameObject.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName, object value)
        {
            __gameObject.SendMessage(methodName, value);
        }

        internal virtual void __OnActivate()
        {
        }

        internal virtual void __OnDeactivate()
        {
        }

        internal virtual void __Kill()
        {
            __destroyed = true;
        }

        internal override void __DestroyNow()
        {
            // Unity refuses to destroy a Transform and logs an error; this stub destroys the whole
            // GameObject instead.
            if (this is Transform)
            {
                __gameObject.__DestroyNow();
                return;
            }
            if (__destroyed)
            {
                return;
            }
            if (__gameObject.activeInHierarchy)
            {
                __OnDeactivate();
            }
            __Kill();
            __gameObject.__components.Remove(this);
        }
    }

    public partial class Behaviour : Component
    {
        bool __enabled = true;

        public bool enabled
        {
            get { return __enabled; }
            set
            {
                if (__enabled == value)
                {
                    return;
                }
                bool active = __gameObject != null && __gameObject.activeInHierarchy && !__destroyed;
                if (!value && active)
                {
                    __OnDeactivate();
                }
                __enabled = value;
                if (value && active)
                {
                    __OnActivate();
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return __enabled && __gameObject.activeInHierarchy; }
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> __live = new List<MonoBehaviour>();
        internal bool __awoken;
        internal bool __started;
        internal bool __onEnabled;

        internal void __Message(string method)
        {
            System.Reflection.MethodInfo m = Messages.Find(GetType(), method);
            if (m != null && m.GetParameters().Length == 0)
            {
                Messages.Call(this, m, null);
            }
        }

        internal override void __OnActivate()
        {
            if (!__awoken)
            {
                __awoken = true;
                __live.Add(this);
                __Message("Awake");
                if (__destroyed || !__gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (enabled && !__onEnabled)
            {
                __onEnabled = true;
                __Message("OnEnable");
            }
        }

        internal override void __OnDeactivate()
        {
            if (__onEnabled)
            {
                __onEnabled = false;
                __Message("OnDisable");
            }
        }

        internal override void __Kill()
        {
            if (__destroyed)
            {
                return;
            }
            StopAllCoroutines();
            CancelInvoke();
            if (__awoken)
            {
                __Message("OnDestroy");
            }
            __live.Remove(this);
            __destroyed = true;
        }
    }
}
