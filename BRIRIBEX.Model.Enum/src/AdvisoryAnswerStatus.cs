namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of package question answer status.
    /// </summary>
    public enum AdvisoryAnswerStatus
    {
        /// <summary>
        /// Advisor is answered
        /// </summary>
        Answered = 1,

        /// <summary>
        /// Advisor answer is pending
        /// </summary>
        Pending = 2,
    }
}
