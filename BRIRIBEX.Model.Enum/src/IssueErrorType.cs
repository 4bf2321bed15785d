/*
 * Failure codes for the issue process run from 1000 to 1016 without gaps, so a zero default
 * matches no named error.
 */
namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Failure reason of issue process.
    /// </summary>
    public enum IssueErrorType
    {
        UnexpectedError = 1000,
        Timeout = 1001,
        InvalidRecipients = 1002,
        PurposeNotSet = 1003,
        NoRecipientsSet = 1004,
        /// <summary>
        /// Three RFI question checks: none set, more than one, or a question lacking text.
        /// </summary>
        NoRFIQuestionSet = 1005,
        MoreThanOneQuestion = 1006,
        QuestionsWithoutText = 1007,
        InvalidReqFlags = 1008,
        NoRecipsRespRequired = 1009,
        MoreThanOneRecipRespReq = 1010,
        ErrorOnSending = 1011,
        DxMDocumentsAreNotValid = 1012,
        SchedulingDateNotValid = 1013,
        NewVersionRecipsOnInvites = 1014,
        HasEmptyRequiredAttribute = 1015,
        ClassificationNotSet = 1016
    }
}
