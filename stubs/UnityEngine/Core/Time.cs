// Stand-in for UnityEngine.Time: a fixed frame step that EngineLoop advances.
namespace UnityEngine
{
    public static class Time
    {
        private static float _delta = EngineLoop.FrameStep;

        public static float time { get; private set; }

        /// <summary>
        /// Not scaled, unlike Unity's deltaTime under timeScale.
        /// </summary>
        public static float deltaTime => _delta;

        public static float unscaledDeltaTime => _delta;

        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            _delta = step;
            time += step;
            frameCount++;
        }
    }
}
