namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Package item attribute templates type.
    /// </summary>
    public enum PackageItemAttributeTemplatesSetType
    {
        /// <summary>
        /// Default value.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Transmittal document attribute templates.
        /// </summary>
        TransmittalDocumentPropertyTemplateSet = 1,

        /// <summary>
        /// RFI attribute templates.
        /// </summary>
        RfiPropertyTemplateSet = 2,

        /// <summary>
        /// RFI recipient answer attribute templates.
        /// </summary>
        RfiRecipientAnswerPropertyTemplateSet = 3
    }
}
