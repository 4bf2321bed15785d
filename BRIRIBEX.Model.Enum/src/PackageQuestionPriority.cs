namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Question priority
    /// </summary>
    public enum PackageQuestionPriority
    {
        /// <summary>
        /// High priority.
        /// </summary>
        High = 1,

        /// <summary>
        /// Medium priority.
        /// </summary>
        Medium = 2,

        /// <summary>
        /// Low priority.
        /// </summary>
        Low = 3,
    }
}
