using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace RealPresenceContent.Utilities
{
    /// <summary>
    /// Writes one line per message through System.Diagnostics.Trace, with the time and the level.
    /// </summary>
    public static class LogManager
    {
        public static void Debug(string format, params object[] args)
        {
            Write("DEBUG", format, args);
        }

        public static void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        public static void Exception(Exception exception)
        {
            Write("ERROR", "{0}", new object[] { exception });
        }

        /// <summary>
        /// Logs the name of the calling method on entry.
        /// </summary>
        public static void DebugMethodEnter([CallerMemberName] string method = "")
        {
            Write("DEBUG", "{0} enter", new object[] { method });
        }

        public static void DebugMethodExit([CallerMemberName] string method = "")
        {
            Write("DEBUG", "{0} exit", new object[] { method });
        }

        /// <summary>
        /// Without arguments the text is written as it is, so braces in it need no escaping.
        /// </summary>
        private static void Write(string level, string format, object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : String.Format(format, args);
            Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message));
        }
    }
}
