namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of package question answer status.
    /// </summary>
    public enum PackageQuestionAnswerType
    {
        /// <summary>
        /// Response is preliminary
        /// </summary>
        Preliminary = 1,

        /// <summary>
        /// Response is regular
        /// </summary>
        Normal = 2,
    }
}
