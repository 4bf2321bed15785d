namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Represents the status returned by the respondent.
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// Pending (0) is the default before the respondent replies. The other values are the
        /// replies that can be given.
        /// </summary>
        Pending = 0,
        Approved = 1,
        ApprovedWithComments = 2,
        ReviseResubmit = 3,
        Rejected = 4,
        WillNotRespond = 5,
        CommentOnly = 6
    }
}
