// Stand-in for Unity's Time: game time scaled by timeScale, advanced by EngineLoop.Frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;
        internal static double s_levelLoadTime;

        public static float time { get { return (float)s_time; } }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float smoothDeltaTime { get; private set; }

        public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoadTime); } }

        /// <summary>
        /// This stays 0 until Reset runs, so Advance yields a zero deltaTime before then; Unity
        /// starts at 1.
        /// </summary>
        public static float timeScale { get; set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            // No cap applies here, unlike Unity's maximumDeltaTime limit.
            deltaTime = dt * timeScale;
            s_time += deltaTime;
            // Unity smooths the frame time over recent frames.
            smoothDeltaTime = EngineLoop.s_frame == 1 ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
        }

        internal static void Reset()
        {
            s_time = s_levelLoadTime = 0;
            deltaTime = unscaledDeltaTime = smoothDeltaTime = 0f;
            timeScale = 1f;
        }
    }
}
