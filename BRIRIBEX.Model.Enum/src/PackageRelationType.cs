namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of relation between packages
    /// </summary>
    public enum PackageRelationType
    {
        /// <summary>
        /// One package is a new version of another package.
        /// </summary>
        NewVersion = 1,

        /// <summary>
        /// Transmittal was created by using another as template.
        /// </summary>
        UsedAsTemplate = 2,

        /// <summary>
        /// Transmittal was created by forwarding another one.
        /// </summary>
        Forwarded = 3
    }
}
