namespace BRIRIBEX.Model.Enum
{
    /// <summary>
    /// Defines macro variables for notification texts.
    /// </summary>
    public static class Macros
    {
        #region Project macros

        /// <summary>
        /// Each constant is the literal placeholder text, braces included, that is replaced in
        /// notification templates. Changing a string breaks templates that already contain it.
        /// </summary>
        public const string ProjectName = "{Project name}";
        public const string ProjectId = "{Project ID}";
        public const string ProjectNumber = "{Project number}";

        #endregion

        #region Package macros

        public const string TrSubject = "{Package subject}";
        public const string TrId = "{Package ID}";
        public const string TrPurpose = "{Transmittal purpose}";
        public const string Question = "{RFI question}";

        /// <summary>
        /// The number of transmittal includes all documents from transmittal,
        /// references are NOT included in this entity.
        /// </summary>
        public const string NoOfDocs = "{Number of documents}";

        /// <summary>
        /// Due date placeholders for acknowledgement, response and issue.
        /// </summary>
        public const string AckDueDate = "{Acknowledgement due date}";
        public const string ResponseDueDate = "{Response due date}";
        public const string IssueDueDate = "{Issue due date}";
        /// <summary>
        /// Link to the package itself.
        /// </summary>
        public const string TrPortalUrl = "{Package URL}";

        // Not used for open-invitation.
        public const string PrPortalUrl = "{Project URL}";

        // Only used for open-invitation.
        public const string InvitationUrl = "{Invitation URL}";

        #endregion

        #region Urls macros

        // The name of the transmittal reviewer is composed of their first name and last name, if both values
        // are available. Otherwise, the virtual team member/individual responder name is used, which is
        // composed of the external participant's first name and the external participant's last name, if
        // the name properties are part of the recipient's task template and the recipient has been added as
        // a team member.Otherwise, their email address is used.
        public const string ReviewerName = "{Reviewer's name}";

        // Align with other emailTo elements.
        public const string ExtParticipantsEmail = "{Recipient's email}";

        // The name is composed of the participant's first name and last name. If either of the name elements
        // are empty, their email address is used instead.
        public const string ExtParticipantName = "{Recipient's name}";

        /// <summary>
        /// Used for internal participants. The Ext variants above cover external recipients.
        /// </summary>
        public const string ParticipantsEmail = "{Participant's email}";

        public const string ParticipantName = "{Participant's name}";

        // Transmittal macro names.
        public const string DraftRevComment = "{Draft review comment}";
        /// <summary>
        /// Placeholders for the free-text comments entered for each action.
        /// </summary>
        public const string DraftRejComment = "{Draft rejection comment}";
        public const string RecallComment = "{Recall comment}";
        public const string RejectComment = "{Reject comment}";

        /// <summary>
        /// Person names for the sender, recaller and rejector.
        /// </summary>
        public const string SendersName = "{Sender's name}";
        public const string SendersEmail = "{Sender's email}";
        public const string RecallersName = "{Recaller's name}";
        public const string RejectorsName = "{Rejector's name}";

        // Individual options, up to 4 each (27-30, 28-34).
        public const string FirstRecName = "{1 recipient's name}";
        /// <summary>
        /// Each numbered slot has a matching name and email placeholder. There are only four slots,
        /// so a fifth recipient has no placeholder.
        /// </summary>
        public const string FirstRecEmailAdress = "{1 recipient's email}";
        public const string SecondRecName = "{2 recipient's name}";
        public const string SecondRecEmailAdress = "{2 recipient's email}";
        public const string ThirdRecName = "{3 recipient's name}";
        public const string ThirdRecEmailAdress = "{3 recipient's email}";
        public const string FourthRecName = "{4 recipient's name}";
        public const string FourthRecEmailAdress = "{4 recipient's email}";

        // Names of up to 4 additional reviewers, in the format: first name, last name, institution, coma.
        // Individual options, up to 4 each.
        public const string AddRevFirstRecName = "{1 additional reviewer's name}";
        /// <summary>
        /// Same four-slot layout as the recipient placeholders, applied to additional reviewers.
        /// </summary>
        public const string AddRevFirstRecEmailAdress = "{1 additional reviewer's email}";
        public const string AddRevSecondRecName = "{2 additional reviewer's name}";
        public const string AddRevSecondRecEmailAdress = "{2 additional reviewer's email}";
        public const string AddRevThirdRecName = "{3 additional reviewer's name}";
        public const string AddRevThirdRecEmailAdress = "{3 additional reviewer's email}";
        public const string AddRevFourthRecName = "{4 additional reviewer's name}";
        public const string AddRevFourthRecEmailAdress = "{4 additional reviewer's email}";

        // Names of up to 4 additional responders, in the format: first name, last name, institution, coma.
        // Individual options, up to 4 each.
        public const string AddRespFirstRecName = "{1 additional responder's name}";
        /// <summary>
        /// Same four-slot layout, applied to additional responders.
        /// </summary>
        public const string AddRespFirstRecEmailAdress = "{1 additional responder's email}";
        public const string AddRespSecondRecName = "{2 additional responder's name}";
        public const string AddRespSecondRecEmailAdress = "{2 additional responder's email}";
        public const string AddRespThirdRecName = "{3 additional responder's name}";
        public const string AddRespThirdRecEmailAdress = "{3 additional responder's email}";
        public const string AddRespFourthRecName = "{4 additional responder's name}";
        public const string AddRespFourthRecEmailAdress = "{4 additional responder's email}";

        // WORKER MESSAGES.
        public const string IssuersName = "{Issuer's name}";

        /// <summary>
        /// The institution of the user who issued the transmittal.
        /// </summary>
        public const string IssuersCompany = "{Issuer's company}";
        /// <summary>
        /// Unlike TrId, this is the package ID as set by the issuing side.
        /// </summary>
        public const string IssuersSourceCode = "{Issuer's Package ID}";
        public const string AuthorsName = "{Author's name}";
        public const string IssuersEmail = "{Issuer's email}";

        /// <summary>
        /// Filled in for failure notifications.
        /// </summary>
        public const string FailureReason = "{Failure reason}";

        #endregion

        #region RFI macros

        /// <summary>
        /// Placeholders for the RFI answer and the reaction to it.
        /// </summary>
        public const string Answer = "{RFI response}";
        public const string Reaction = "{RFI reaction}";
        /// <summary>
        /// To holds the main RFI recipient and Cc holds the observers.
        /// </summary>
        public const string To = "{RFI main recipient}";
        public const string Cc = "{RFI CC}";

        // Additional answer request.
        public const string AddReviewerName = "{Additional reviewer's name}";
        /// <summary>
        /// Review and response requests each have their own name and email placeholders. Keep the
        /// pairs in step.
        /// </summary>
        public const string AddResponderName = "{Additional responder's name}";
        public const string AddReviewerEmail = "{Additional reviewer's email}";
        public const string AddRequesterName = "{Review requester's name}";
        public const string AddRespRequesterName = "{Response requester's name}";
        public const string AddRequesterEmail = "{Review requester's email}";
        public const string AddRespRequesterEmail = "{Response requester's email}";

        /// <summary>
        /// Due dates for additional review and additional response requests.
        /// </summary>
        public const string AddReviewDueDate = "{Additional review due date}";
        public const string AddResponseDueDate = "{Additional response due date}";

        /// <summary>
        /// Comments attached to the additional review or response request.
        /// </summary>
        public const string AddReviewComment = "{Additional review comment}";
        public const string AddRespComment = "{Additional response request comment}";

        /// <summary>
        /// The document the additional review refers to.
        /// </summary>
        public const string AddReviewItem = "{Additional review document}";

        #endregion
    }
}
