// Stand-in for the Unity engine, not the real thing: Time as Unity keeps it, advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Kept in double so long runs don't drift; s_FrameIndex counts Steps begun (coroutine waits).</summary>
        internal static double s_Time, s_UnscaledTime;
        internal static int s_FrameIndex;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)s_Time;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        internal static void BeginFrame(float frameSeconds)
        {
            s_FrameIndex++;
            unscaledDeltaTime = frameSeconds;
            deltaTime = System.Math.Min(frameSeconds, maximumDeltaTime) * timeScale;
            s_Time += deltaTime;
            s_UnscaledTime += frameSeconds;
        }

        internal static void ResetInternal()
        {
            s_Time = s_UnscaledTime = 0;
            s_FrameIndex = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            maximumDeltaTime = 1f / 3f;
        }
    }
}
