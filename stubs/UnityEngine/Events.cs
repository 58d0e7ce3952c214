// Stand-in for Unity's UnityEvent: persistent listeners (a target object and a method name, set as a designer
// would and kept by Instantiate) and runtime listeners (AddListener, dropped by Instantiate).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Wires a listener as the editor would: kept by Instantiate, retargeted into the copy.</summary>
        public void AddPersistentListener(Object target, string methodName, string argument = null)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        protected void __InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                MethodInfo m = null;
                for (Type t = call.target.GetType(); t != null && m == null; t = t.BaseType)
                {
                    foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        int count = candidate.GetParameters().Length;
                        // A method is matched only by name and parameter count, and the first
                        // match found is taken; Unity also matches the parameter types.
                        if (candidate.Name == call.methodName && (count == (call.argument != null ? 1 : args.Length) || count == 0))
                        {
                            m = candidate;
                            break;
                        }
                    }
                }
                if (m == null)
                {
                    Debug.LogError("UnityEvent: " + call.target.GetType().Name + " has no method " + call.methodName);
                    continue;
                }
                object[] values = m.GetParameters().Length == 0 ? null : call.argument != null ? new[] { Convert.ChangeType(call.argument, m.GetParameters()[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) } : args;
                try
                {
                    m.Invoke(call.target, values);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized]
        readonly List<UnityAction> __calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            __calls.Add(call);
        }

        public void Invoke()
        {
            __InvokePersistent(new object[0]);
            foreach (UnityAction call in __calls.ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized]
        readonly List<UnityAction<T0>> __calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            __calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            __InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in __calls.ToArray())
            {
                call(arg0);
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized]
        readonly List<UnityAction<T0, T1>> __calls = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call)
        {
            __calls.Add(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            __InvokePersistent(new object[] { arg0, arg1 });
            foreach (UnityAction<T0, T1> call in __calls.ToArray())
            {
                call(arg0, arg1);
            }
        }
    }
}
