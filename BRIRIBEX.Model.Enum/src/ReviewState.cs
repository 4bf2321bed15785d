using System;

namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// The enum is marked Flags, but Accepted (3) equals Pending | Rejected, so HasFlag(Pending) is
    /// true for Accepted. Compare values with equality.
    /// </summary>
    [Flags]
    public enum ReviewState
    {
        /// <summary>
        /// Unknown
        /// </summary>
        None = 0,

        /// <summary>
        /// Aditional review is not given yet
        /// </summary>
        Pending = 1,

        /// <summary>
        /// Additional review is rejected
        /// </summary>
        Rejected = 2,

        /// <summary>
        /// Additional review is accepted
        /// </summary>
        Accepted = 3
    }
}
