// Stand-in for the Unity engine: Debug, printing to standard output.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();
        static string Text(object message) => message is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message?.ToString() ?? "Null";
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
            StandIn.Host.RaiseExceptionLogged(exception);
        }
        /// <summary>
        /// This stub logs a failed assertion as an ordinary "Error:" line; Unity logs it with the
        /// Assert log type.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
    }

    public interface ILogger { }

    public class Logger : ILogger { }
}
