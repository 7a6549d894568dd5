// Stand-in for the Unity engine: the console log.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error, Assert, Warning, Log, Exception
    }

    public static class Debug
    {
        /// <summary>
        /// Every line logged, with its type; the console writer is the default.
        /// </summary>
        public static Action<LogType, string> Logged = (type, text) => Console.WriteLine(type == LogType.Log ? text : type + ": " + text);

        /// <summary>
        /// This stub always gives true; Unity gives true in the editor and in development builds
        /// and false in release builds.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message)
        {
            Logged(LogType.Log, message?.ToString() ?? "Null");
        }

        public static void LogFormat(string format, params object[] args)
        {
            Logged(LogType.Log, string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Logged(LogType.Warning, message?.ToString() ?? "Null");
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Logged(LogType.Warning, string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Logged(LogType.Error, message?.ToString() ?? "Null");
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Logged(LogType.Error, string.Format(format, args));
        }

        /// <summary>
        /// Draws nothing: there is no scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void LogException(Exception exception)
        {
            Logged(LogType.Exception, exception.ToString());
        }
    }
}
