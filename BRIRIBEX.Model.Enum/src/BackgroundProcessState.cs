using System;

namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// The state of background process in queue
    /// </summary>
    [Flags]
    public enum BackgroundProcessState
    {
        /// <summary>
        /// Each value is a separate bit, so states can be combined, e.g. Done | Success = 12.
        /// </summary>
        Initial = 1,
        InProgress = 2,
        Done = 4,
        Success = 8,
        Canceled = 16
    }
}
