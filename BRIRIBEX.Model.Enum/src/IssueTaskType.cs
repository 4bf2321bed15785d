namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of an issue package task
    /// </summary>
    public enum IssueTaskType
    {
        /// <summary>
        /// Validate package properties
        /// </summary>
        DataValidation = 0,

        /// <summary>
        /// Check exernal files and links for updates
        /// </summary>
        ProcessingExternalFiles = 1,

        /// <summary>
        /// Task for cover letter generation
        /// </summary>
        CoverLetterGeneration = 2,

        /// <summary>
        /// Wating for confirmation from client side
        /// </summary>
        WaitingForConfirmation = 3,

        /// <summary>
        /// Task for cover letter regeneration
        /// </summary>
        CoverLetterRegeneration = 4,

        /// <summary>
        /// Compression task
        /// </summary>
        Compression = 5,

        /// <summary>
        /// Sending task
        /// </summary>
        Sending = 6,

        /// <summary>
        /// Validates recipients
        /// </summary>
        RecipientsValidation = 7
    }
}
