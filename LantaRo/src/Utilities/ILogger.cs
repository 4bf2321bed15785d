/*
 * Declares a logging contract with seven severity methods; Fatal and Error require an exception
 * argument, while the other five make it optional, defaulting to null.
 */
using System;

namespace LantaRo.Utilities
{
    public interface ILogger
    {
        void Fatal(object message, Exception exception);
        void Error(object message, Exception exception);
        void Warn(object message, Exception exception = null);
        void Security(object message, Exception exception = null);
        void Info(object message, Exception exception = null);
        void Notice(object message, Exception exception = null);
        void Debug(object message, Exception exception = null);
    }
}
