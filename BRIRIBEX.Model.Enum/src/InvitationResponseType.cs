namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Invitation response type.
    /// </summary>
    public enum InvitationResponseType
    {
        /// <summary>
        /// Invitation is accepted.
        /// </summary>
        Accept = 1,

        /// <summary>
        /// Invitation is rejected.
        /// </summary>
        Reject = 2
    }
}
