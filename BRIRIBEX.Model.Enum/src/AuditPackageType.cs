namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of package for package audit listing.
    /// </summary>
    public enum AuditPackageType
    {
        /// <summary>
        /// Draft of transmittal
        /// </summary>
        Draft = 1,

        /// <summary>
        /// Outgoing transmittal
        /// </summary>
        Outgoing = 2,

        /// <summary>
        /// Incoming transmittal
        /// </summary>
        Incoming = 3,

        /// <summary>
        /// Draft of RFI
        /// </summary>
        RfiDraft = 11,

        /// <summary>
        /// Outgoing RFI
        /// </summary>
        RfiOutgoing = 12,

        /// <summary>
        /// Incoming RFI
        /// </summary>
        RfiIncoming = 13
    }
}
