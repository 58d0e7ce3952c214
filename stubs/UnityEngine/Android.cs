// Stand-in for Unity's Android Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable). There is
// no Java VM: `com.unity3d.player.UnityPlayer` is the engine's own (its currentActivity runs runOnUiThread
// runnables on the frame loop, and its UnitySendMessage reaches a game object's method on the next frame); any
// other Java class is the plug-in stand-in type whose full .NET name is the Java class name, found in the loaded
// assemblies or those the game's assemblies reference. Fields and methods are reached by name through reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public sealed class AndroidJavaException : Exception
    {
        internal AndroidJavaException(string message) : base(message)
        {
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        static readonly List<Action> __pending = new List<Action>();

        internal readonly Type __type;
        internal readonly object __instance;
        GCHandle __handle;

        internal AndroidJavaObject(Type type, object instance)
        {
            __type = type;
            __instance = instance;
        }

        public void Call(string methodName, params object[] args)
        {
            __Invoke(__instance, methodName, args);
        }

        /// <summary>The object's reference as native code gets it (a handle to this wrapper).</summary>
        public IntPtr GetRawObject()
        {
            if (!__handle.IsAllocated)
            {
                __handle = GCHandle.Alloc(this);
            }
            return GCHandle.ToIntPtr(__handle);
        }

        public void Dispose()
        {
            if (__handle.IsAllocated)
            {
                __handle.Free();
            }
        }

        internal object __Invoke(object target, string methodName, object[] args)
        {
            args = args ?? new object[0];
            BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            foreach (MethodInfo m in __type.GetMethods(flags))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name != methodName || ps.Length != args.Length)
                {
                    continue;
                }
                bool fits = true;
                for (int i = 0; i < ps.Length && fits; i++)
                {
                    fits = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                }
                if (fits)
                {
                    try
                    {
                        return m.Invoke(target, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + __type.FullName + "." + methodName);
        }

        /// <summary>Runs on the frame loop: what was posted before this frame's flush (runnables, messages).</summary>
        internal static void __Post(Action action)
        {
            lock (__pending)
            {
                __pending.Add(action);
            }
        }

        /// <summary>Called once a frame by the engine loop; what the posted actions post waits for the next frame.</summary>
        internal static void __Flush()
        {
            Action[] due;
            lock (__pending)
            {
                due = __pending.ToArray();
                __pending.Clear();
            }
            foreach (Action action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        static readonly Dictionary<string, Type> __classes = new Dictionary<string, Type>();

        public AndroidJavaClass(string className) : base(__Find(className), null)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            FieldInfo field = __type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchFieldError: " + __type.FullName + "." + fieldName);
            }
            object value = field.GetValue(null);
            if (value != null && typeof(T) == typeof(AndroidJavaObject) && !(value is AndroidJavaObject))
            {
                value = new AndroidJavaObject(value.GetType(), value);
            }
            return (T)value;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            __Invoke(null, methodName, args);
        }

        static Type __Find(string className)
        {
            if (className == "com.unity3d.player.UnityPlayer")
            {
                return typeof(UnityPlayer);
            }
            lock (__classes)
            {
                if (!__classes.TryGetValue(className, out Type type))
                {
                    type = __Search(className, false) ?? __Search(className, true);
                    if (type == null)
                    {
                        throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
                    }
                    __classes[className] = type;
                }
                return type;
            }
        }

        // Looks through the loaded assemblies; with load, first loads what the assemblies built on the engine reference.
        static Type __Search(string className, bool load)
        {
            Assembly engine = typeof(AndroidJavaClass).Assembly;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!load)
                {
                    Type type = assembly.GetType(className);
                    if (type != null)
                    {
                        return type;
                    }
                    continue;
                }
                AssemblyName[] references = assembly.GetReferencedAssemblies();
                if (Array.Exists(references, r => r.Name == engine.GetName().Name))
                {
                    foreach (AssemblyName reference in references)
                    {
                        try
                        {
                            Assembly.Load(reference);
                        }
                        catch (System.IO.IOException)
                        {
                        }
                    }
                }
            }
            return load ? __Search(className, false) : null;
        }

        // The player's Java class: the running activity and the way back into the engine.
        sealed class UnityPlayer
        {
            public static readonly Activity currentActivity = new Activity();

            public static void UnitySendMessage(string gameObject, string methodName, string message)
            {
                __Post(() =>
                {
                    GameObject target = GameObject.Find(gameObject);
                    if (target == null)
                    {
                        Debug.LogError("UnitySendMessage: object " + gameObject + " not found");
                        return;
                    }
                    target.SendMessage(methodName, message);
                });
            }
        }

        sealed class Activity
        {
            public void runOnUiThread(AndroidJavaRunnable runnable)
            {
                __Post(() => runnable());
            }
        }
    }
}
