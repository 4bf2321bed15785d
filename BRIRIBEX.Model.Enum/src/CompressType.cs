namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Defines compress type of PackageFile
    /// </summary>
    public enum CompressType
    {
        /// <summary>
        /// Documents and responses file.
        /// </summary>
        PackageDocumentsFile = 1,

        /// <summary>
        /// Responses-only file.
        /// </summary>
        PackageResponsesFile = 2
    }
}
