/*
 * Identifies notification templates, with members not listed in value order. Most RFI members
 * carry their transmittal counterpart's number plus 100, so TransmittalRecall 2 pairs with
 * RFIRecall 102 and TrIssueFailed 1 with RFIIssueFailed 101.
 */
namespace BRIRIBEX.Model.Enum
{
    public enum NotificationType
    {
        /// <summary>
        /// Notification template is a general one.
        /// </summary>
        NotificationTemplate = 0,

        /// <summary>
        /// Notification template on failed issue.
        /// </summary>
        TrIssueFailed = 1,

        /// <summary>
        /// RFI counterpart of TrIssueFailed: 1 + 100 = 101.
        /// </summary>
        RFIIssueFailed = 101,

        TransmittalRecall = 2,

        RFIRecall = 102,

        TransmittalReject = 3,
        
        RFIReject = 103,
        
        /// <summary>
        /// The ForAuthor and ForCreator members use values 35 to 40, apart from the 1 to 18 base
        /// range, and their RFI forms add 100 the same way, as 38 becomes 138.
        /// </summary>
        TransmittalRejectForAuthor = 38,
        
        RFIRejectForAuthor = 138,

        IntTransmittalRecall = 4,

        IntRFIRecall = 104,

        IntTransmittalRecallForCreator = 37,

        IntRFIRecallForCreator = 137,

        /// <summary>
        /// InvalidDxM at 41 has no RFI counterpart; no member uses 141.
        /// </summary>
        InvalidDxM = 41,

        FullResponseRecieved = 5,

        RFINormAnswerRecieved = 105,

        FullResponseRecievedForCreator = 35,

        RFINormAnswerRecievedForCreator = 135,

        ExtRespOverdue = 6,

        RFIExtRespOverdue = 106,

        IntRespOverdue = 7,

        IntRespOverdueForCreator = 40,

        RFIIntRespOverdue = 107,

        RFIIntRespOverdueForCreator = 140,

        SomeResponsesRecieved = 8,

        RFIPreAnswerRecieved = 108,

        SomeResponsesRecievedForCreator = 36,

        RFIPreAnswerRecievedForCreator = 136,

        ExtRespDateReminder = 9,

        RFIExtRespDateReminder = 109,

        ExtAckDateReminder = 10,

        RFIExtAckDateReminder = 110,

        ExtAckOverdue = 11,

        RFIExtAckOverdue = 111,

        IntAckOverdue = 12,

        IntAckOverdueForCreator = 39,

        RFIIntAckOverdue = 112,

        RFIIntAckOverdueForCreator = 139,

        NewTransmittal = 13,

        NewRFI = 113,

        /// <summary>
        /// No member uses 114, so this reminder has no RFI form; IntIssueDateOverdue 16 likewise
        /// has no 116.
        /// </summary>
        IntIssueDateReminder = 14,

        SentForInternalReviewIssued = 15,

        RFISentForInternalReviewIssued = 115,

        IntIssueDateOverdue = 16,

        NewUpcoming = 34,

        NewRFIUpcoming = 134,

        SentForInternalReview = 17,

        RFISentForInternalReview = 117,

        IntReviewRejected = 18,

        RFIIntReviewRejected = 118,

        /// <summary>
        /// Values 119 to 125 are RFI-only; no transmittal members use 19 to 25.
        /// </summary>
        RFIIntReactReminder = 119,

        RFIIntReactOverdue = 120,

        RFIExtReactOverdue = 121,

        RFIAcceptReactionNorm = 122,

        RFIRejectReactionNorm = 123,

        RFIAcceptReactionPre = 124,

        RFIRejectReactionPre = 125,

        /// <summary>
        /// Additional review members resume the pairing, from 26 and 126 through 31 and 131.
        /// </summary>
        NewAdditionalReviewRequest = 26,

        NewRFIAdditionalReviewRequest = 126,

        AdditionalReviewReminder = 27,

        AdditionalReviewOverdue = 28,

        RFIAdditionalReviewReminder = 127,

        RFIAdditionalReviewOverdue = 128,

        AddRevSomeResponsesRecieved = 29,

        AddRevFullResponseRecieved = 30,

        RFIAddRevSomeResponsesRecieved = 129,

        RFIAddRevFullResponseRecieved = 130,

        AdditionalReviewRevoked = 31,

        RFIAdditionalReviewRevoked = 131,

        /// <summary>
        /// This type of notification is deprecated.
        /// </summary>
        AdditionalReviewUpdated = 32,

        /// <summary>
        /// NewParticipant 33 and AdditionalReviewUpdated 32 have no RFI counterparts.
        /// </summary>
        NewParticipant = 33
    }
}
