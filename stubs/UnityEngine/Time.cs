// Stand-in for Unity's Time (UnityEngine): a simulated clock, each frame 0.02 s x timeScale of game time.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameLength = 0.02;

        internal static double timeD;
        internal static double fixedTimeD;
        internal static double realTimeD;
        internal static bool inFixedStep;
        private static float s_DeltaTime;
        private static float s_TimeScale = 1f;

        // game time at the start of this frame (in FixedUpdate: the time of the fixed step)
        public static float time { get { return (float)(inFixedStep ? fixedTimeD : timeD); } }

        // 0.02 x timeScale (in FixedUpdate: fixedDeltaTime)
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : s_DeltaTime; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = Math.Max(0f, value); }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedTime { get { return (float)fixedTimeD; } }

        // unscaled: each frame counts as 0.02 s
        public static float realtimeSinceStartup { get { return (float)realTimeD; } }

        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            s_DeltaTime = (float)FrameLength * s_TimeScale;
            timeD += FrameLength * s_TimeScale;
            realTimeD += FrameLength;
            frameCount++;
        }

        internal static void Reset()
        {
            timeD = 0;
            fixedTimeD = 0;
            realTimeD = 0;
            inFixedStep = false;
            s_DeltaTime = 0f;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
