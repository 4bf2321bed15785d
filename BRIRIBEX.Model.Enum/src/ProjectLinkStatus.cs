namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Pending is 0, so a new ProjectLinkInviteData has this status by default.
    /// </summary>
    public enum ProjectLinkStatus
    {
        /// <summary>
        /// Invitation pending for acception or rejection by recipient.
        /// </summary>
        Pending = 0,

        /// <summary>
        /// Invitation is accepted.
        /// </summary>
        Accepted = 1,

        /// <summary>
        /// Invitation is overdue.
        /// </summary>
        Overdue = 2,

        /// <summary>
        /// Invitation is rejected.
        /// </summary>
        Rejected = 3,

        /// <summary>
        /// Invitation is deleted.
        /// </summary>
        Deleted = 4,

        /// <summary>
        /// Invitation is accepted and Joiner project is created.
        /// </summary>
        AcceptedJoined = 5,
    }
}
