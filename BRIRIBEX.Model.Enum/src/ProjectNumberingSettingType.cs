namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Project numbering sequence setting type
    /// </summary>
    public enum ProjectNumberingSettingType
    {
        /// <summary>
        /// Transmittal numbering setting.
        /// </summary>
        Transmittal = 1,

        /// <summary>
        /// Submittal numbering setting.
        /// </summary>
        Submittal = 2,

        /// <summary>
        /// Outgoing RFI numbering setting.
        /// </summary>
        OutgoingRFI = 3,

        /// <summary>
        /// Incoming RFI numbering setting.
        /// </summary>
        IncomingRFI = 4
    }
}
