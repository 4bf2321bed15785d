namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of package file.
    /// </summary>
    public enum PackageFileType
    {
        /// <summary>
        /// Cover letter file.
        /// </summary>
        CoverLetter = 0,

        /// <summary>
        /// Package documents file.
        /// </summary>
        PackageDocumentsFile = 1,

        /// <summary>
        /// Package responses file.
        /// </summary>
        PackageResponsesFile = 2
    }
}
