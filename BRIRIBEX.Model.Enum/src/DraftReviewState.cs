namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Defines draft review state exists for attribute.
    /// </summary>
    public enum DraftReviewState
    {
        /// <summary>
        /// Unknown
        /// </summary>
        None = 0,

        /// <summary>
        /// Draft is sent for review 
        /// </summary>
        SentForReview = 1,

        /// <summary>
        /// Package is received for review 
        /// </summary>
        ReceivedForReview = 2,

        /// <summary>
        /// Draft is rejected
        /// </summary>
        Rejected = 3
    }
}
