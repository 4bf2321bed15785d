namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// State of issue task
    /// </summary>
    public enum IssueTaskState
    {
        /// <summary>
        /// processing of issue package is in progress
        /// </summary>
        InProgress = 1,

        /// <summary>
        /// processing of issue package finished successfully
        /// </summary>
        Done = 2,

        /// <summary>
        /// processing of issue package aborted
        /// </summary>
        Failed = 3,

        /// <summary>
        /// processing of issue package canceled
        /// </summary>
        Canceled = 4
    }
}
