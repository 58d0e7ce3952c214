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

        public static float fixedTime { get; internal set; }

        public static float fixedDeltaTime = 0.02f;

        public static float maximumDeltaTime = 0.3333333f;

        public static float captureDeltaTime = 0f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)__clock.Elapsed.TotalSeconds; }
        }

        internal static void __Advance()
        {
            double now = __clock.Elapsed.TotalSeconds;
            // No timeScale scales dt here, unlike Unity.
            float dt = captureDeltaTime > 0f ? captureDeltaTime : Mathf.Min((float)(now - __last), maximumDeltaTime);
            __last = now;
            frameCount++;
            deltaTime = dt;
            time += deltaTime;
        }
    }
}
