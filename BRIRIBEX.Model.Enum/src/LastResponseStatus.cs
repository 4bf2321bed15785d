namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Status of response.
    /// </summary>
    public enum LastResponseStatus
    {
        /// <summary>
        /// Response is accepted
        /// </summary>
        Accepted = 1,

        /// <summary>
        /// Response is rejected
        /// </summary>
        Rejected = 2,

        /// <summary>
        /// Response is sent
        /// </summary>
        Sent = 3,

        /// <summary>
        /// Response is preliminary accepted
        /// </summary>
        PreliminaryAccepted = 4,

        /// <summary>
        /// Response is preliminary rejected
        /// </summary>
        PreliminaryRejected = 5,

        /// <summary>
        /// Response is preliminary sent to client before package approving
        /// </summary>
        PreliminarySent = 6
    }
}
