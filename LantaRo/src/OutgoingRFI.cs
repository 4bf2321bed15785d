using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq.Expressions;

using WSGSharp;
using BRIRIBEX.Model.Enum;
using LantaRo.Objects;

namespace LantaRo
{
    /// <summary>
    /// An outgoing RFI - Request for Information - OutgoingRFI is one of the many specialized types of Package
    /// - the others being OutgoingComments, IncomingRFI, and ReferenceDocument, at the time of this writing.  These
    /// specialized types make it easier to understand what's going on in the business logic because you know from the
    /// class type what's supposed to be going on with the object.
    /// </summary>
    public class OutgoingRFI : Package
    {
        #region Relationships
        /// <summary>
        /// The project to associate this RFI with
        /// </summary>
        [RelatedClass("Proj_OutRfis", "Proj", Direction.Backward, false)]
        public Project Project { get; set; }
        #endregion

        #region Additional data
        /// <summary>
        /// The created date - usually the same as record creation date, but can be different
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// The last modification date - when the record was last updated - not true for every
        /// model.  Some models will be <code>immutable</code>, for example they are updated at
        /// creation and never again (audit trail)
        /// </summary>
        public DateTime LastModifiedDate { get; set; }

        #region Relationships
        /// <summary>
        /// The participant who last modified the RFI.
        /// </summary>
        [RelatedClass("ProjPart_OutRfis_LastModifiedBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant LastModifiedBy { get; set; }

        /// <summary>
        /// The participant who created the RFI. 
        /// </summary>
        [RelatedClass("ProjPart_OutRfis_CreatedBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant CreatedBy { get; set; }
        #endregion

        #region Review
        /// <summary>
        /// Review date
        /// </summary>
        public DateTime? SentForReviewDate { get; set; }

        #region Relationships
        /// <summary>
        /// The participant who sent the RFI for review
        /// </summary>
        [RelatedClass("ProjPart_OutRfis_Sent4RevBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant SentForReviewBy { get; set; }

        /// <summary>
        /// The participant to whom the RFI sent for review
        /// </summary>
        [RelatedClass("ProjPart_OutRfis_Sent4RevTo", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant SentForReviewTo { get; set; }
        #endregion
        #endregion

        #region Issue
        /// <summary>
        /// Issue date - when the RFI was issued
        /// </summary>
        public DateTime? IssuedDate { get; set; }

        #region Relationships
        /// <summary>
        /// The participant who issued the RFI
        /// </summary>
        [RelatedClass("ProjPart_OutRfis_IssBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant IssuedBy { get; set; }
        #endregion
        #endregion

        #region Recall
        /// <summary>
        /// The recall date - when the RFI was recalled
        /// </summary>
        public DateTime? RecalledDate { get; set; }

        /// <summary>
        /// The reason the RFI was recalled
        /// </summary>
        public String RecallReason { get; set; }

        #region Relationships
        /// <summary>
        /// The participant who recalled the RFI
        /// </summary>
        [RelatedClass("ProjPart_OutRfis_RecBy", "ProjParticipant", Direction.Backward, false)]
        public ProjectParticipant RecalledBy { get; set; }
        #endregion
        #endregion

		#region Acknowledge and response due date
        /// <summary>
        /// The acknowledge due date
        /// </summary>
        public DateTime? AcknowledgeDueDate { get; set; }

        /// <summary>
        /// Configured days after issue for the acknowledge due date
        /// </summary>
        public int? AcknowledgeDueDaysAfterIssue { get; set; }

        /// <summary>
        /// Configured active due date type for the acknowledge due date
        /// </summary>
        public ActiveDueDateType? AcknowledgeDueActiveType { get; set; }

        /// <summary>
        /// The acknowledge due date reminder in days number
        /// </summary>
        public int? AcknowledgeDueReminderDaysCount { get; set; }

        /// <summary>
        /// The response due date
        /// </summary>
        public DateTime? ResponseDueDate { get; set; }

        /// <summary>
        /// Configured days after issue for the response due date
        /// </summary>
        public int? ResponseDueDaysAfterIssue { get; set; }

        /// <summary>
        /// Configured active due date type for the response due date
        /// </summary>
        public ActiveDueDateType? ResponseDueActiveType { get; set; }

        /// <summary>
        /// The response due date reminder in days number
        /// </summary>
        public int? ResponseDueReminderDaysCount { get; set; }
        #endregion

        #region Relationships
        /// <summary>
        /// Attributes
        /// </summary>
        [RelatedClass("OutRFI_Attrs", "Attr", Direction.Forward, false)]
        public OutgoingPackageAttribute[] Attributes { get; set; }

        /// <summary>
        /// Templatable properties
        /// </summary>
        [RelatedClass("OutRFI_TmplProps", "PckgItemAttr", Direction.Forward, false)]
        public OutgoingPackageTemplatableProperty[] TemplatableProperties { get; set; }

        /// <summary>
        /// Templatable properties templates associated with this Outgoing Rfi
        /// </summary>
        [RelatedClass("OutRFI_PropTmpls", "PckgItemAttrTmpl", Direction.Forward, false)]
        public OutgoingPackageItemAttributeTemplate[] TemplatablePropertyTemplates { get; set; }

        /// <summary>
        /// recipients
        /// </summary>
        [RelatedClass("OutRFI_OPRecips", "OPRecip", Direction.Forward, false)]
        public OutgoingPackageRecipient[] Recipients { get; set; }

        /// <summary>
        /// Questions
        /// </summary>
        [RelatedClass("OutRFI_OutRFIQstns", "OutRFIQstn", Direction.Forward, false)]
        public OutgoingRFIQuestion[] Questions { get; set; }
        #endregion

        /// <summary>
        /// Issue status
        /// </summary>
        public IssueStatus IssueStatus { get; set; }

        /// <summary>
        /// The state of the review (if review has been requested)
        /// </summary>
        public ReviewState ReviewState { get; set; }

        /// <summary>
        /// Review comment
        /// </summary>
        public String ReviewComment { get; set; }

        /// <summary>
        /// Whether issuing participant should be automatically notified of responses or not.
        /// Specified when the package is created.
        /// </summary>
        public Boolean NotifyIssuer { get; set; }

        /// <summary>
        /// Set to true after an outgoing RFI has been deleted and moved to the recycle bin
        /// </summary>
        public bool IsArchived { get; set; }

        /// <summary>
        /// Set to ID of incoming rfi in case this OutgoingRfi is a forwarded from incoming rfi
        /// </summary>
        public Guid? ForwardedFromIncomingRfiId { get; set; }
        #endregion
    }

    /// <summary>
    /// Class for working with <see cref="OutgoingRFI"/> objects.
    /// </summary>
    public class OutgoingRFIClass : Class<OutgoingRFI>
    {
        /// <summary>
        /// Constructor. Supply a valid client and a class name.
        /// </summary>
        /// <param name="client">The client to use for all requests</param>
        /// <param name="className">The class to use on all operations (such as /Property).</param>
        public OutgoingRFIClass(Client client, string className) : base(client, className) { }

        /// <summary>
        /// Create a new object with specified attributes, and receive it back from the server as the complete object with new server-provided
        /// values filled in.
        /// </summary>
        /// <param name="repositoryId">Specifies which repository you're connecting to in a resource-based endpoint.  The service provider you use will define what the repository
        /// is and what identifier it goes by.</param>
        /// <param name="name">Name.</param>
        /// <param name="projectId">Project id.</param>
        /// <param name="authenticationToken">Optional authentication to use - provide either null, or an existing valid token
        /// from a recent request that should represent the same client identity.</param>
        /// <returns>A fully populated object of the type being requested.  Numerical identifiers will be populated if they are not specified.  This is the same principle as "Id" columns in database tables - the client doesn't provide them, the server does.</returns>
        public new OutgoingRFI Create(string repositoryId, String name, Guid projectId, string authenticationToken = null)
        {
            // Only Name and Project are filled in here, and every other field stays at its default
            // value until the server supplies it. That includes non-nullable values such as
            // CreatedDate and LastModifiedDate, which start as DateTime.MinValue, and IsArchived,
            // which starts as false.
            OutgoingRFI s = new OutgoingRFI();
            s.Name = name;
            // The project is passed as a stub holding only its Id, which is enough for the server
            // to resolve the relationship. The projectId is not checked here, so Guid.Empty is
            // sent as it is.
            s.Project = new Project { Id = projectId };
            // The anonymous type limits the create payload to Name and Project, so any other field
            // set on s before this call is not sent. The returned object is the server's copy with
            // identifiers and defaults filled in, not the local s.
            return base.Create(repositoryId, s, x => new { x.Name, x.Project }, authenticationToken);
        }

        /// <summary>
        /// Blocking call that sends the request and waits for a response, at which point the request is already filled into the newly created object instance.
        /// </summary>
        /// <param name="repositoryId">Specifies which repository you're connecting to in a resource-based endpoint.  The service provider you use will define what the repository
        /// is and what identifier it goes by.</param>
        /// <param name="name">Name.</param>
        /// <param name="projectId">Project id.</param>
        /// <returns>A Client.CreateRequestMessage[] fully configured to send the Create request that needs to be sent.</returns>
        public new ICreateRequestMessage<OutgoingRFI> CreateRequest(string repositoryId, String name, Guid projectId)
        {
            // This builds the same two-field entity as Create, and the two methods need to be kept
            // in step so that the blocking path and the request-object path send identical
            // payloads.
            OutgoingRFI s = new OutgoingRFI();
            s.Name = name;
            s.Project = new Project { Id = projectId };
            // The request message is returned without being sent, so no server-assigned values
            // exist until the caller sends it and reads the response. This path calls m_client
            // directly instead of the base class, so any behaviour the base Create adds is not
            // applied here.
            return m_client.CreateRequest(s, x => new { x.Name, x.Project }, repositoryId, true);
        }
    }
}
