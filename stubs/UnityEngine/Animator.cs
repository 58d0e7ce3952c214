// Stand-in for Unity's Animator with its controller as plain serialized data: states, the trigger that
// enters each one, its length, the state that follows it, its animation events (a method sent with
// SendMessage at a normalized time) and the child objects it shows. The stepping is in AnimatorStep.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string __fullName;
        internal float __normalizedTime;

        public bool IsName(string name)
        {
            return name == __fullName || (__fullName != null && __fullName.EndsWith("." + name));
        }

        public float normalizedTime
        {
            get { return __normalizedTime; }
        }
    }

    public partial class Animator : Behaviour
    {
        /// <summary>One state of the controller's base layer; the first state is the default one.</summary>
        [Serializable]
        public class State
        {
            public string name;
            /// <summary>Triggers that enter this state from any state.</summary>
            public string[] triggers = new string[0];
            /// <summary>Seconds for one play at speed 1.</summary>
            public float length = 1f;
            /// <summary>The state entered when this one has played once; empty: it stays.</summary>
            public string next;
            public Event[] events = new Event[0];
            /// <summary>Child paths active while this state plays (and inactive in states that don't list them).</summary>
            public string[] show = new string[0];
        }

        /// <summary>An animation event: at normalized time, the method is sent to the object's scripts.</summary>
        [Serializable]
        public class Event
        {
            public float time;
            public string functionName;
        }

        public float speed = 1f;
        public State[] states = new State[0];

        [NonSerialized]
        readonly List<string> __triggers = new List<string>();
        [NonSerialized]
        State __state;
        [NonSerialized]
        float __time;

        public void SetTrigger(string name)
        {
            if (!string.IsNullOrEmpty(name) && !__triggers.Contains(name))
            {
                __triggers.Add(name);
            }
        }

        public void ResetTrigger(string name)
        {
            __triggers.Remove(name);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            State state = __Current();
            return new AnimatorStateInfo { __fullName = state == null ? null : "Base Layer." + state.name, __normalizedTime = __time };
        }

        State __Current()
        {
            if (__state == null && states != null && states.Length > 0)
            {
                __Enter(states[0]);
            }
            return __state;
        }

        State __Find(Predicate<State> match)
        {
            return states == null ? null : Array.Find(states, s => s != null && match(s));
        }

        void __Enter(State state)
        {
            __state = state;
            __time = 0f;
            foreach (State s in states)
            {
                foreach (string path in s.show ?? new string[0])
                {
                    Transform child = transform.Find(path);
                    if (child != null)
                    {
                        child.gameObject.SetActive(Array.IndexOf(state.show ?? new string[0], path) >= 0);
                    }
                }
            }
        }

        /// <summary>One frame: the first pending trigger with a state enters it (and is used up), then time runs and events fire.</summary>
        internal void __Step(float deltaTime)
        {
            State state = __Current();
            if (state == null)
            {
                return;
            }
            foreach (string trigger in __triggers.ToArray())
            {
                State target = __Find(s => Array.IndexOf(s.triggers ?? new string[0], trigger) >= 0);
                if (target != null)
                {
                    __triggers.Remove(trigger);
                    __Enter(state = target);
                    break;
                }
            }
            float before = __time;
            __time += deltaTime * speed / Mathf.Max(state.length, 0.0001f);
            foreach (Event e in state.events ?? new Event[0])
            {
                if (e.time >= before && e.time < __time && __state == state && !__destroyed)
                {
                    gameObject.SendMessage(e.functionName);
                }
            }
            State next = __time >= 1f && __state == state && !string.IsNullOrEmpty(state.next) ? __Find(s => s.name == state.next) : null;
            if (next != null)
            {
                __Enter(next);
            }
        }
    }
}
