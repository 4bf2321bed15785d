namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of package question answer reaction.
    /// </summary>
    public enum PackageQuestionAnswerReactionType
    {
        /// <summary>
        /// Accepted answer.
        /// </summary>
        Accepted = 1,

        /// <summary>
        /// Rejected answer.
        /// </summary>
        Rejected = 2,
    }
}
