namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Type of user operation with package.
    /// </summary>
    public enum AuditOperationType
    {
        /// <summary>
        /// Operation has unknown type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// User saves draft
        /// </summary>
        SaveDraft = 1,

        /// <summary>
        /// User saves draft of RFI
        /// </summary>
        SaveRfiDraft = 2,

        /// <summary>
        /// User deletes draft
        /// </summary>
        DeleteDraft = 3,

        /// <summary>
        /// User sends for review
        /// </summary>
        SendForReview = 4,

        /// <summary>
        /// User rejects review
        /// </summary>
        RejectReview = 5,

        /// <summary>
        /// User submits cover letter
        /// </summary>
        SubmitCoverLetter = 6,

        /// <summary>
        /// User submits compressed content
        /// </summary>
        SubmitCompressedContent = 7,

        /// <summary>
        /// User changes issue status
        /// </summary>
        ChangeIssueStatus = 8,

        /// <summary>
        /// User starts issue package
        /// </summary>
        StartIssue = 9,

        /// <summary>
        /// User cancels issue package
        /// </summary>
        CancellingIssue = 10,

        /// <summary>
        /// User cancels issue package
        /// </summary>
        CanceledIssue = 11,

        /// <summary>
        /// User cancellation of package issuing is failed
        /// </summary>
        CancelIssueFailed = 12,

        /// <summary>
        /// Draft is converted to issued package
        /// </summary>
        DraftToIssuedPackage = 13,

        /// <summary>
        /// User sends package to recipients
        /// </summary>
        SendPackage = 14,

        /// <summary>
        /// User receives acknowledge
        /// </summary>
        ReceivePackageAcknowledge = 15,

        /// <summary>
        /// User receives incoming package
        /// </summary>
        ReceiveIncomingPackage = 16,

        /// <summary>
        /// User creates draft
        /// </summary>
        CreateDraft = 17,

        /// <summary>
        /// User creates draft of an RFI
        /// </summary>
        CreateRfiDraft = 18,
        
        /// <summary>
        /// Recipient's user rejects received package
        /// </summary>
        RejectPackage = 19,

        /// <summary>
        /// User recalls package
        /// </summary>
        RecallPackage = 20,

        /// <summary>
        /// User adds new reviewers
        /// </summary>
        AddAdditionalReviewers = 21,

        /// <summary>
        /// User removes additional reviewers
        /// </summary>
        RemoveAdditionalReviewers = 22,

        /// <summary>
        /// User adds answer advisors
        /// </summary>
        AddAnswerAdvisors = 23,

        /// <summary>
        /// User removes answer advisors
        /// </summary>
        RemoveAnswerAdvisors = 24,

        /// <summary>
        /// User forwards RFI for answer
        /// </summary>
        ForwardRfi = 25,

        /// <summary>
        /// User answers to RFI question
        /// </summary>
        AnswerRfiQuestion = 26,

        /// <summary>
        /// User answers to RFI question as advisor
        /// </summary>
        AdvisoryAnswer = 27,

        /// <summary>
        /// RFI answer reaction is accepted
        /// </summary>
        AcceptRfiAnswer = 28,

        /// <summary>
        /// RFI answer reaction is rejected
        /// </summary>
        RejectRfiAnswer = 29,

        /// <summary>
        /// RFI answer is saved
        /// </summary>
        SavedRfiAnswer = 30,

        /// <summary>
        /// User answers to a transmittal
        /// </summary>
        Respond = 31,

        /// <summary>
        /// User answers to a transmittal as an additional reviewer
        /// </summary>
        AdditionalReviewerRespond = 32,

        /// <summary>
        /// User finishes to answer to a transmittal
        /// </summary>
        FinalResponse = 33,

        /// <summary>
        /// User saves response to document in transmittal
        /// </summary>
        SaveResponse = 34,

        /// <summary>
        /// User archives package
        /// </summary>
        Archive = 35,

        /// <summary>
        /// User unarchives package
        /// </summary>
        Unarchive = 36,

        /// <summary>
        /// User unlocks document response
        /// </summary>
        UnlockResponse = 37,

        /// <summary>
        /// User downloads response
        /// </summary>
        DownloadResponse = 38,

        /// <summary>
        /// User downloads document
        /// </summary>
        DownloadContents = 39,

        /// <summary>
        /// User downloads RFI question file
        /// </summary>
        DownloadRFIQuestionFile = 40,

        /// <summary>
        /// User downloads RFI answer file
        /// </summary>
        DownloadRFIAnswerFile = 41,

        /// <summary>
        /// User imports contents REST API method
        /// </summary>
        ImportContents = 42,

        /// <summary>
        /// User imports responces from DxR REST API method
        /// </summary>
        ImportResponses = 43,

        /// <summary>
        /// Acknolegement sent to sender completed
        /// </summary>
        ReceivePackageAcknowledgeSent = 44,

        /// <summary>
        /// Acknolegement sent to sender failed
        /// </summary>
        ReceivePackageAcknowledgeFailed = 45,

        /// <summary>
        /// Acceptantion of invite to project is sent by recipient
        /// </summary>
        InviteAcceptedByRecipient = 46,

        /// <summary>
        /// Rejection of invite to project is sent by recipient
        /// </summary>
        InviteRejectedByRecipient = 47,

        /// <summary>
        /// Invitation deleted by sender
        /// </summary>
        InviteDeletedBySender = 48,

        /// <summary>
        /// Invitation into project is sended to recipient
        /// </summary>
        NewInviteSentToRecipient = 49,

        /// <summary>
        /// User forwards Package
        /// </summary>
        ForwardPackage = 50
    }
}
