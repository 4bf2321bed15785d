using System;

namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Initial is 0 and cannot be tested with HasFlag, because HasFlag(0) is always true. Compare
    /// for equality instead. Other values combine bitwise, e.g. RequestDone | Final | Success = 14.
    /// </summary>
    [Flags]
    public enum ConversationState
    {
        /// <summary>
        /// Conversation is in initial state
        /// </summary>
        Initial = 0,

        /// <summary>
        /// Conversation request is in progress
        /// </summary>
        RequestInProgress = 1,

        /// <summary>
        /// Conversation request is done
        /// </summary>
        RequestDone = 2,

        /// <summary>
        /// Conversation request is in final state - can't change to any state
        /// until conversation is deleted from DB or manually switched to other state.
        /// </summary>
        Final = 4,

        /// <summary>
        /// Conversation request is in successful state - can't be changed to failed or failed-cancelled state.
        /// </summary>
        Success = 8,

        /// <summary>
        /// Conversation is locked for insert operation
        /// </summary>
        Locked = 16,

        /// <summary>
        /// Conversation is cancelled.
        /// </summary>
        Canceled = 32
    }
}
