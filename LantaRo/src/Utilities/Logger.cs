/*
 * A static front for logging. Init stores one ILogger, and each level method forwards the message
 * and exception to it. Before Init, or after Init(null), every call is dropped without error
 * through the null-conditional call.
 */
using System;

namespace LantaRo.Utilities
{
    public static class Logger
    {
        /// <summary>
        /// One instance is shared by all callers in the process, and each Init replaces it for all
        /// later calls.
        /// </summary>
        private static ILogger logger;
        public static void Init(ILogger newLogger)
        {
            logger = newLogger;
        }

        public static void Debug(object message, Exception exception = null)
        {
            logger?.Debug(message, exception);
        }

        /// <summary>
        /// Error and Fatal give exception no default value, so callers must pass one, even if it is
        /// null.
        /// </summary>
        public static void Error(object message, Exception exception)
        {
            logger?.Error(message, exception);
        }

        public static void Fatal(object message, Exception exception)
        {
            logger?.Fatal(message, exception);
        }

        public static void Info(object message, Exception exception = null)
        {
            logger?.Info(message, exception);
        }
        
        public static void Notice(object message, Exception exception = null)
        {
            logger?.Notice(message, exception);
        }

        public static void Security(object message, Exception exception = null)
        {
            logger?.Security(message, exception);
        }

        public static void Warn(object message, Exception exception = null)
        {
            logger?.Warn(message, exception);
        }
    }
}
