// Stand-in for Unity's Debug (UnityEngine): each log call prints one line to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(Text(message)); }

        public static void Log(object message, Object context) { Log(message); }

        public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + Text(message)); }

        public static void LogWarning(object message, Object context) { LogWarning(message); }

        public static void LogError(object message) { Console.Out.WriteLine("Error: " + Text(message)); }

        public static void LogError(object message, Object context) { LogError(message); }

        // an exception: one line on standard output, the stack trace on standard error
        public static void LogException(Exception exception)
        {
            Console.Out.WriteLine("Error: " + exception.GetType().Name + ": " + exception.Message);
            Console.Error.WriteLine(exception.ToString());
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        // pauses the editor in Unity; nothing here
        public static void Break() { }

        private static string Text(object message)
        {
            if (message == null)
                return "Null";
            return message.ToString();
        }
    }
}
