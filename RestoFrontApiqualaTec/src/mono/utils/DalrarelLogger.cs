/*
 * Wraps the PluginContext log so that each message can carry a six-character trace id.
 * StartLoggingSession stores a random id in an AsyncLocal, DecorateMessage prefixes it to every
 * Info, Warn and Error message, and FinishLoggingSession clears it; with no session, messages are
 * logged unchanged. GetLoggingSession and ContinueLoggingSession let a caller read the id in one
 * flow and set it in another.
 */
using ObjectDumping;
using System;
using System.Threading;

namespace Resto.Front.Api.qualaTec.mono.utils
{
    public class DalrarelLogger
    {
        private const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// AsyncLocal keeps a separate value per asynchronous control flow: a value set in a method
        /// flows into the tasks and awaits it starts, but a value set inside a child flow is not
        /// seen by its caller.
        /// </summary>
        public static AsyncLocal<string> MDC_TRACE = new AsyncLocal<string>();

        /// <summary>
        /// The set has 10 digits plus 26 lower-case and 26 upper-case letters, 62 characters in
        /// all; six picks give 62^6, about 5.7 × 10^10 possible ids, so two sessions can share an
        /// id but rarely do.
        /// </summary>
        private static string TRACE_CHARS =
            "0123456789"
            + ALPHABET.ToLower()
            + ALPHABET.ToUpper();
        /// <summary>
        /// Shared Random is not thread-safe, so concurrent sessions take it under a lock.
        /// </summary>
        private static Random rnd = new Random();

        private static string GenerateTraceId()
        {
            var randomString = new char[6]; //generate 6 letters length
            lock (rnd)
            {
                for (var i = 0; i < randomString.Length; i++)
                {
                    // rnd.Next(62) returns 0 to 61, which is always a valid index into
                    // TRACE_CHARS.
                    randomString[i] = TRACE_CHARS[rnd.Next(TRACE_CHARS.Length)];
                }
            }
            return new String(randomString);
        }

        private static string DecorateMessage(string message)
        {
            // Example: with trace "a1B2c3", the message "paid" is logged as "[a1B2c3] paid".
            return MDC_TRACE.Value != null ?
                "[" + MDC_TRACE.Value + "] " + message
                : message;
        }

        /// <summary>
        /// Starting again while a session is active replaces the id; sessions do not nest.
        /// </summary>
        public static void StartLoggingSession()
        {
            MDC_TRACE.Value = GenerateTraceId();
        }

        public static void FinishLoggingSession()
        {
            MDC_TRACE.Value = null;
        }

        public static string GetLoggingSession()
        {
            return MDC_TRACE.Value;
        }

        public static void ContinueLoggingSession(string session)
        {
            MDC_TRACE.Value = session;
        }

        public static void Info(string message)
        {
            Resto.Front.Api.PluginContext.Log.Info(DecorateMessage(message));
        }

        public static void Error(string message, Exception ex)
        {
            // A null exception is routed to the one-argument overload, so this method never passes
            // a null exception to the log.
            if (ex == null)
            {
                Error(message);
            }
            else
            {
                Resto.Front.Api.PluginContext.Log.Error(DecorateMessage(message), ex);
            }
        }

        public static void Error(string message)
        {
            Resto.Front.Api.PluginContext.Log.Error(DecorateMessage(message));
        }

        public static void Warn(string message)
        {
            Resto.Front.Api.PluginContext.Log.Warn(DecorateMessage(message));
        }

        /// <summary>
        /// ObjectDumper renders obj as C# initializer text, and the whole dump goes into one Info
        /// message.
        /// </summary>
        public static void PrintDumpInfo(string message, object obj)
        {
            Info(message + " " + ObjectDumper.Dump(obj, DumpStyle.CSharp));
        }
    }
}
