namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Package Extraction status
    /// </summary>
    public enum ExtractorStatus
    {
        /// <summary>
        /// Package yet to extract (2 hours before expiration)
        /// </summary>
        ToDo = 0,

        /// <summary>
        /// The Package is already extracted
        /// </summary>
        Done = 2,

        /// <summary>
        /// The Package extraction is broken
        /// </summary>
        Failed = 3,

        /// <summary>
        /// Extracting package is canceled when another dxP is chosen for extraction
        /// </summary>
        Cancelled = 4
    }
}
