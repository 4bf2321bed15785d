namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// The status to represent the error during Email Validation
    /// </summary>
    public enum InviteeEmailValidationErrorStatus
    {
        /// <summary>
        /// None (0) means validation found no error.
        /// </summary>
        None = 0,
        UnknownEmail = 1,
        OrgHasNoProject = 2
    }
}
