// Stand-in for UnityEngine.Debug: prints each message as "[Log]", "[Warning]", "[Error]" or
// "[Exception]".
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static readonly object _lock = new object();

        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        /// <summary>
        /// Draws nothing in this stub and ignores every argument, while Unity draws the line in the
        /// Scene view for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
        {
        }

        private static void Write(LogType type, object message)
        {
            string text = message is Exception e ? $"{e.GetType().Name}: {e.Message}\n{e.StackTrace}" : message?.ToString() ?? "Null";
            string label = type == LogType.Log ? "Log" : type.ToString();
            lock (_lock)
            {
                Console.Out.WriteLine($"[{label}] {text}");
                Console.Out.Flush();
            }
        }
    }
}
