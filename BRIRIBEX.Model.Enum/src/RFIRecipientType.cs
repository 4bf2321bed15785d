namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// RFI recipient type
    /// </summary>
    public enum RFIRecipientType
    {
        /// <summary>
        /// Required answer from recipient
        /// </summary>
        Responder = 1,

        /// <summary>
        /// Recipient is in CC option, to just inform that
        /// </summary>
        Observer = 2
    }
}
