// Stand-in for Unity's coroutines, yield instructions and Invoke timers on MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float __seconds;

        public WaitForSeconds(float seconds)
        {
            __seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public partial class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }

        public virtual float progress { get; internal set; }

        /// <summary>
        /// This is a plain event, so a handler added after completion is never called; Unity calls
        /// such a handler at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void __Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> __running = new List<Coroutine>();
        internal readonly MonoBehaviour __owner;
        readonly Stack<IEnumerator> __stack = new Stack<IEnumerator>();
        object __wait;
        float __until;
        int __frame = -1;
        internal bool __done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            __owner = owner;
            __stack.Push(routine);
        }

        bool __Ready()
        {
            if (__frame < 0)
            {
                return true;
            }
            switch (__wait)
            {
                case WaitForSeconds _:
                    return Time.time >= __until;
                case Coroutine c:
                    return c.__done;
                case AsyncOperation op:
                    return op.isDone;
                case CustomYieldInstruction y:
                    return !y.keepWaiting;
                default:
                    return Time.frameCount > __frame;
            }
        }

        internal void __Run()
        {
            while (!__done && __Ready())
            {
                if (__owner == null)
                {
                    __done = true;
                    return;
                }
                IEnumerator top = __stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    __done = true;
                    return;
                }
                if (!moved)
                {
                    __stack.Pop();
                    if (__stack.Count == 0)
                    {
                        __done = true;
                    }
                    __frame = -1;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    __stack.Push(nested);
                    __frame = -1;
                    continue;
                }
                __wait = y;
                __frame = Time.frameCount;
                if (y is WaitForSeconds w)
                {
                    __until = Time.time + w.__seconds;
                }
                return;
            }
        }
    }

    public partial class MonoBehaviour
    {
        internal sealed class Timer
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float at;
        }

        internal static readonly List<Timer> __timers = new List<Timer>();

        /// <summary>
        /// Unity refuses to start a coroutine on an inactive GameObject and logs an error; this
        /// stub starts it anyway and runs its first step at once.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            Coroutine.__running.Add(c);
            c.__Run();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Coroutine.__running)
            {
                if (c.__owner == (object)this)
                {
                    c.__done = true;
                }
            }
        }

        public void Invoke(string methodName, float time)
        {
            __timers.Add(new Timer { owner = this, method = methodName, at = Time.time + time });
        }

        public void CancelInvoke()
        {
            __timers.RemoveAll(t => t.owner == (object)this);
        }

        public void CancelInvoke(string methodName)
        {
            __timers.RemoveAll(t => t.owner == (object)this && t.method == methodName);
        }
    }
}
