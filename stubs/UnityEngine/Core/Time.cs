// Stand-in for UnityEngine.Time: a fixed frame step that EngineLoop advances.
namespace UnityEngine
{
    public static class Time
    {
        private static float _unscaledDelta = EngineLoop.FrameStep;

        public static float timeScale { get; set; } = 1f;

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float deltaTime => _unscaledDelta * timeScale;

        public static float unscaledDeltaTime => _unscaledDelta;

        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            _unscaledDelta = step;
            time += step * timeScale;
            unscaledTime += step;
            frameCount++;
        }
    }
}
