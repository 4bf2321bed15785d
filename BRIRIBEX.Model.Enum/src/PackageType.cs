namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Package type.
    /// </summary>
    public enum PackageType
    {
        /// <summary>
        /// Transmittal package type.
        /// </summary>
        Transmittal = 1,

        /// <summary>
        /// RFI package type.
        /// </summary>
        RFI = 2
    }
}
