// Stand-in for the Unity engine: the clock that the frame loop advances.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static float lastFrameRealtime;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Reset()
        {
            time = unscaledTime = deltaTime = unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1;
            lastFrameRealtime = realtimeSinceStartup;
        }

        /// <summary>
        /// A frame lasts the real time since the last one, at most a third of a second.
        /// </summary>
        internal static void Advance()
        {
            float now = realtimeSinceStartup;
            unscaledDeltaTime = Math.Min(now - lastFrameRealtime, 1f / 3);
            lastFrameRealtime = now;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            frameCount++;
        }
    }
}
