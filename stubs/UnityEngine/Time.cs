// Stand-in for Unity's Time: real time by default, or a fixed step per frame with captureDeltaTime.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch __clock = Stopwatch.StartNew();
        static double __last;

        public static float time { get; private set; }

        public static float deltaTime { get; internal set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedTime { get; internal set; }

        public static float fixedDeltaTime = 0.02f;

        public static float maximumDeltaTime = 0.3333333f;

        public static float timeScale = 1f;

        public static float captureDeltaTime = 0f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)__clock.Elapsed.TotalSeconds; }
        }

        public static float unscaledTime
        {
            get { return (float)__last; }
        }

        internal static void __Advance()
        {
            double now = __clock.Elapsed.TotalSeconds;
            float dt = captureDeltaTime > 0f ? captureDeltaTime : Mathf.Min((float)(now - __last), maximumDeltaTime);
            __last = now;
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }
}
