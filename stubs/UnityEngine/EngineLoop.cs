// The host's frame loop of the engine stand-in (Unity's player loop). Hosts call Step() once a frame;
// game scripts never do.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        internal static readonly List<Object> __destroyQueue = new List<Object>();
        internal static readonly List<KeyValuePair<float, Object>> __delayedDestroy = new List<KeyValuePair<float, Object>>();

        /// <summary>True once Application.Quit was called: the host ends.</summary>
        public static bool quitRequested { get; internal set; }

        static partial void __PumpNetwork();

        static partial void __StepPhysics();

        static partial void __StepSystems();

        /// <summary>Runs one frame: input, network, fixed updates, updates, coroutines, timers, OnGUI, destruction.</summary>
        public static void Step()
        {
            Time.__Advance();
            __PumpNetwork();
            float frameDelta = Time.deltaTime;
            int steps = 0;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time && steps++ < 10)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                __Each("FixedUpdate", true);
                __StepPhysics();
            }
            // Unity limits catch-up by a maximum timestep in seconds; this stub caps it at ten
            // fixed steps and then drops the time still owed, so fixedTime jumps to time.
            if (steps >= 10)
            {
                Time.fixedTime = Time.time;
            }
            Time.deltaTime = frameDelta;
            // Start runs only after this frame's fixed steps, so a new script gets no FixedUpdate
            // until the next frame, whereas Unity calls Start before the fixed steps.
            foreach (MonoBehaviour mb in MonoBehaviour.__live.ToArray())
            {
                if (!mb.__started && mb.isActiveAndEnabled && !mb.__destroyed)
                {
                    mb.__started = true;
                    mb.__Message("Start");
                }
            }
            __Each("Update", true);
            __StepSystems();
            AndroidJavaObject.__Flush();
            SceneManagement.SceneManager.__Step();
            foreach (Coroutine c in Coroutine.__running.ToArray())
            {
                c.__Run();
            }
            Coroutine.__running.RemoveAll(c => c.__done);
            foreach (MonoBehaviour.Timer t in MonoBehaviour.__timers.ToArray())
            {
                if (t.at <= Time.time && MonoBehaviour.__timers.Contains(t))
                {
                    MonoBehaviour.__timers.Remove(t);
                    if (t.owner != null && t.owner.gameObject.activeInHierarchy)
                    {
                        t.owner.__Message(t.method);
                    }
                }
            }
            __Each("LateUpdate", true);
            GUI.__BeginFrame();
            // OnGUI runs once a frame here, while Unity calls it several times a frame, once for
            // each GUI event such as layout and repaint.
            __Each("OnGUI", false);
            foreach (KeyValuePair<float, Object> d in __delayedDestroy.ToArray())
            {
                if (d.Key <= Time.time)
                {
                    __delayedDestroy.Remove(d);
                    Object.Destroy(d.Value);
                }
            }
            while (__destroyQueue.Count > 0)
            {
                Object[] queue = __destroyQueue.ToArray();
                __destroyQueue.Clear();
                foreach (Object o in queue)
                {
                    Object.DestroyImmediate(o);
                }
            }
            Input.__EndFrame();
        }

        static void __Each(string message, bool started)
        {
            foreach (MonoBehaviour mb in MonoBehaviour.__live.ToArray())
            {
                if ((mb.__started || !started) && !mb.__destroyed && mb.isActiveAndEnabled)
                {
                    mb.__Message(message);
                }
            }
        }

        static partial void __ResetNetwork();

        /// <summary>For hosts and tests: ends everything running, as a new start of the player would.</summary>
        public static void Reset()
        {
            __ResetNetwork();
            foreach (GameObject go in GameObject.__all.ToArray())
            {
                if (go != null && go.transform.parent == null)
                {
                    Object.DestroyImmediate(go);
                }
            }
            GameObject.__all.Clear();
            MonoBehaviour.__live.Clear();
            Coroutine.__running.Clear();
            MonoBehaviour.__timers.Clear();
            __destroyQueue.Clear();
            __delayedDestroy.Clear();
            SceneManagement.SceneManager.__Reset();
            Input.__EndFrame();
            quitRequested = false;
        }

        /// <summary>Runs frames until the condition holds or the frame count runs out; true when it held.</summary>
        public static bool StepUntil(System.Func<bool> condition, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step();
            }
            return condition();
        }
    }
}
