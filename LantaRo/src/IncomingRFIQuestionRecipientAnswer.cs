/*
 * Models answers that incoming package recipients give to incoming RFI questions, together with
 * advisory answers from advisor recipients, attached files, related packages and templatable
 * properties. Answers and advisory answers each reach files and related packages through their own
 * relationships, so the same file and related-package types hang off either parent. The client
 * classes differ in what they allow. Answers get get and update, advisory answers get delete, and
 * files and related packages get create, get and delete.
 */
using System;
using BRIRIBEX.Model.Enum;
using WSGSharp;

namespace LantaRo
{
    /// <summary>
    /// One recipient's answer to one question, with a required AnswerDueDate and a nullable
    /// AnsweredDate.
    /// </summary>
    public class IncomingRfiQuestionRecipientAnswer : BtsEntity
    {
        public string Text { get; set; }

        public PackageQuestionAnswerType Type { get; set; }

        [RelatedClass("IncRfiQstn_IncRFIQstnRcpntAnswrs", "IncRfiQstn", Direction.Backward, false)]
        public IncomingRFIQuestion Question { get; set; }

        [RelatedClass("IPRecip_IncRFIQstnRcpntAnswrs", "IPRecip", Direction.Backward, false)]
        public IncomingPackageRecipient Recipient { get; set; }

        [RelatedClass("IncRFIQstnRcpntAnswr_IncRFIQstnRcpntAnswrAdvsAnswrs", "IncRFIQstnRcpntAnswrAdvsAnswr", Direction.Forward, false)]
        public IncomingRfiQuestionRecipientAnswerAdvisoryAnswer[] AdvisoryAnswers { get; set; }

        [RelatedClass("IncRFIQstnRcpntAnswr_IncRFIQstnRcpntAnswrFls", "IncRFIQstnRcpntAnswrFl", Direction.Forward, false)]
        public IncomingRfiQuestionRecipientAnswerFile[] Files { get; set; }

        [RelatedClass("IncRFIQstnRcpntAnswr_IncRFIQstnRcpntAnswrRltdPckgs", "IncRFIQstnRcpntAnswrRltdPckg", Direction.Forward, false)]
        public IncomingRfiQuestionRecipientAnswerRelatedPackage[] RelatedPackages { get; set; }

        /// <summary>
        /// Shares OutgoingPackageTemplatableProperty with advisory answers, each through its own
        /// relationship.
        /// </summary>
        [RelatedClass("IncRFIQstnRcpntAnswr_TmplProps", "PckgItemAttr", Direction.Forward, false)]
        public OutgoingPackageTemplatableProperty[] TemplatableProperties { get; set; }

        public int Iteration { get; set; }

        public DateTime AnswerDueDate { get; set; }
        public DateTime? AnsweredDate { get; set; }
    }

    public class IncomingRfiQuestionRecipientAnswerClass : GetUpdateClass<IncomingRfiQuestionRecipientAnswer>
    {
        public IncomingRfiQuestionRecipientAnswerClass(Client client, string className) : base(client, className) { }
    }

    /// <summary>
    /// An advisor's reply to a recipient answer, carrying its own status, text, dates, files,
    /// related packages and templatable properties; IsDeleted is a plain flag on the entity.
    /// </summary>
    public class IncomingRfiQuestionRecipientAnswerAdvisoryAnswer : BtsEntity
    {
        [RelatedClass("IncRFIQstnRcpntAnswr_IncRFIQstnRcpntAnswrAdvsAnswrs", "IncRFIQstnRcpntAnswr", Direction.Backward, false)]
        public IncomingRfiQuestionRecipientAnswer Answer { get; set; }

        [RelatedClass("IPRecip_IncRFIQstnRcpntAnswrAdvsAnswrs", "IPRecip", Direction.Backward, false)]
        public IncomingPackageRecipient AdvisorRecipient { get; set; }

        public AdvisoryAnswerStatus Status { get; set; }

        public string Text { get; set; }

        public DateTime AnswerDueDate { get; set; }

        public DateTime? AnsweredDate { get; set; }

        public bool IsDeleted { get; set; }

        [RelatedClass("IncRFIQstnRcpntAnswrAdvsAnswr_IncRFIQstnRcpntAnswrFls", "IncRFIQstnRcpntAnswrFl", Direction.Forward, false)]
        public IncomingRfiQuestionRecipientAnswerFile[] Files { get; set; }

        [RelatedClass("IncRFIQstnRcpntAnswrAdvsAnswr_IncRFIQstnRcpntAnswrRltdPckgs", "IncRFIQstnRcpntAnswrRltdPckg", Direction.Forward, false)]
        public IncomingRfiQuestionRecipientAnswerRelatedPackage[] RelatedPackages { get; set; }

        [RelatedClass("IncRFIQstnRcpntAnswrAdvsAnswr_TmplProps", "PckgItemAttr", Direction.Forward, false)]
        public OutgoingPackageTemplatableProperty[] TemplatableProperties { get; set; }
    }

    /// <summary>
    /// Only delete operations are exposed for advisory answers.
    /// </summary>
    public class IncomingRfiQuestionRecipientAnswerAdvisoryAnswerClass : DeleteClass<IncomingRfiQuestionRecipientAnswerAdvisoryAnswer>
    {
        public IncomingRfiQuestionRecipientAnswerAdvisoryAnswerClass(Client client, string className) : base(client, className) { }
    }

    /// <summary>
    /// Joins a stored File to a recipient answer; advisory answers point at this same type through
    /// a separate relationship.
    /// </summary>
    public class IncomingRfiQuestionRecipientAnswerFile : BtsEntity
    {
        [RelatedClass("File_IncRFIQstnRcpntAnswrFls", "File", Direction.Backward, false)]
        public File File { get; set; }

        [RelatedClass("IncRFIQstnRcpntAnswr_IncRFIQstnRcpntAnswrFls", "IncRFIQstnRcpntAnswr", Direction.Backward, false)]
        public IncomingRfiQuestionRecipientAnswer Answer { get; set; }
    }

    public class IncomingRfiQuestionRecipientAnswerFileClass :
        CreateGetDeleteClass<IncomingRfiQuestionRecipientAnswerFile>
    {
        public IncomingRfiQuestionRecipientAnswerFileClass(Client client, string className) : base(client, className) { }

        /// <summary>
        /// Builds a stub whose Answer and File carry only their IDs and lists File and Answer as
        /// the properties to send, then forwards the token to the base Create.
        /// </summary>
        public IncomingRfiQuestionRecipientAnswerFile Create
            (
                string repositoryId,
                Guid answerId,
                Guid fileId,
                string authenticationToken = null
            )
        {
            return Create(repositoryId,
                new IncomingRfiQuestionRecipientAnswerFile
                {
                    Answer = new IncomingRfiQuestionRecipientAnswer { Id = answerId },
                    File = new File { Id = fileId }
                },
                x =>
                new
                {
                    x.File,
                    x.Answer
                },
                authenticationToken: authenticationToken);
        }

        /// <summary>
        /// Calls CreateRequest on the inherited m_client directly, passing the stub, the property
        /// list, the repository ID and true. It returns the resulting request message and takes no
        /// authentication token.
        /// </summary>
        public ICreateRequestMessage<IncomingRfiQuestionRecipientAnswerFile> CreateRequest
            (
                string repositoryId,
                Guid answerId,
                Guid fileId
            )
        {
            return m_client.CreateRequest(
                new IncomingRfiQuestionRecipientAnswerFile
                {
                    Answer = new IncomingRfiQuestionRecipientAnswer { Id = answerId },
                    File = new File { Id = fileId }
                },
                x =>
                new
                {
                    x.File,
                    x.Answer
                },
                repositoryId,
                true);
        }
    }

    /// <summary>
    /// Holds the referenced package only as a Guid, with IsIncomingPackage and Type stored
    /// alongside it, rather than through a RelatedClass relationship.
    /// </summary>
    public class IncomingRfiQuestionRecipientAnswerRelatedPackage : BtsEntity
    {
        public Guid PackageId { get; set; }

        public bool IsIncomingPackage { get; set; }

        public PackageType Type { get; set; }

        [RelatedClass("IncRFIQstnRcpntAnswr_IncRFIQstnRcpntAnswrRltdPckgs", "IncRFIQstnRcpntAnswr", Direction.Backward, false)]
        public IncomingRfiQuestionRecipientAnswer Answer { get; set; }
    }

    /// <summary>
    /// Inherits create, get and delete unchanged and adds no typed Create helper.
    /// </summary>
    public class IncomingRfiQuestionRecipientAnswerRelatedPackageClass :
        CreateGetDeleteClass<IncomingRfiQuestionRecipientAnswerRelatedPackage>
    {
        public IncomingRfiQuestionRecipientAnswerRelatedPackageClass(Client client, string className) : base(client, className) { }
    }
}
