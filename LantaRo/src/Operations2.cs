/*
 * Defines the request and result shapes for a set of operations nested in the Operations partial
 * class. Each request type implements IOperationRequest and carries its input values. Most
 * requests also have a Response property typed to a matching result class, tagged with a
 * RelatedClass attribute; JoinExistingLinkRequest has none. Private pairs stay inside Operations,
 * while public types such as GetProjectByBcKeyOut, PackageAuditRecord and the Draft* records are
 * visible to callers. The two draft-saving requests describe an outgoing package or RFI plus
 * separate lists of things to add, edit, move, rename and delete. Their constructors create every
 * list empty so callers can append without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using BRIRIBEX.Model.Enum;
using Newtonsoft.Json;
using WSGSharp;

namespace LantaRo
{
    public partial class Operations
    {
        private partial class GetPackageContentsFileRequest : IOperationRequest
        {
            /// <summary>
            /// Result slot for this request. Its attribute pairs GetPackageContentsFile_Resp with
            /// GetPackageContentsFileResp, following the same Name_Resp / NameResp string pattern
            /// used by every other Response property in this file.
            /// </summary>
            [RelatedClass("GetPackageContentsFile_Resp", "GetPackageContentsFileResp", Direction.Forward, false)]
            public GetPackageContentsFileResponse Response { get; set; }
        }

        /// <summary>
        /// Result of GetPackageResponsesFileRequest; its only data is one File, null until
        /// assigned.
        /// </summary>
        private class GetPackageResponsesFileResponse
        {
            [RelatedClass("GetPackageResponsesFileResp_File", "File", Direction.Forward, false)]
            public File ResponsesFile { get; set; }
        }

        private class GetPackageResponsesFileRequest : IOperationRequest
        {
            /// <summary>
            /// Identifies the package whose responses file is requested.
            /// </summary>
            public Guid PackageId { get; set; }

            [RelatedClass("GetPackageResponsesFile_Resp", "GetPackageResponsesFileResp", Direction.Forward, false)]
            public GetPackageResponsesFileResponse Response { get; set; }
        }

        /// <summary>
        /// Looks a project up by the Guid in Key. Unlike the get-or-create variant, it sends no
        /// host key.
        /// </summary>
        private class GetProjectByBcKeyOperationRequest : IOperationRequest
        {
            [RelatedClass("GetProjectByBcKey_Resp", "GetProjectByBcKeyResp", Direction.Forward, false)]
            public GetProjectByBcKeyOperationResponse Response { get; set; }

            public Guid Key { get; set; }
        }

        /// <summary>
        /// Private result shape. GetProjectByBcKeyOut is the public counterpart holding the same
        /// two values.
        /// </summary>
        private class GetProjectByBcKeyOperationResponse
        {
            [RelatedClass("GetProjectByBcKeyResp_Proj", "Proj", Direction.Forward, false)]
            public Project Project { get; set; }

            public string ManagerEmail { get; set; }
        }

        public class GetProjectByBcKeyOut
        {
            /// <summary>
            /// The constructor is internal and the setters are private, so code outside this
            /// assembly can neither build nor alter an instance. The Project reference is stored as
            /// given, not copied, so later changes to that object show through here.
            /// </summary>
            internal GetProjectByBcKeyOut(Project project, string managerEmail)
            {
                Project = project;
                ManagerEmail = managerEmail;
            }

            public Project Project { get; private set; }

            public string ManagerEmail { get; private set; }
        }

        /// <summary>
        /// Same lookup key as GetProjectByBcKeyOperationRequest, plus an optional HostKey that is
        /// null when no host key is supplied.
        /// </summary>
        private class GetOrCreateProjectByBcKeyOperationRequest : IOperationRequest
        {
            [RelatedClass("GetOrCreateProjectByBcKey_Resp", "GetOrCreateProjectByBcKeyResp", Direction.Forward, false)]
            public GetOrCreateProjectByBcKeyOperationResponse Response { get; set; }

            public Guid Key { get; set; }
            public Guid? HostKey { get; set; }
        }

        /// <summary>
        /// Holds only the Project; unlike the lookup-only result there is no ManagerEmail.
        /// </summary>
        private class GetOrCreateProjectByBcKeyOperationResponse
        {
            [RelatedClass("GetOrCreateProjectByBcKeyResp_Proj", "Proj", Direction.Forward, false)]
            public Project Project { get; set; }
        }


        /// <summary>
        /// One audit entry for a package. AccountId is nullable but OwnerId is not, so an entry can
        /// lack an account yet always has an owner Guid, which may be Guid.Empty.
        /// </summary>
        public class PackageAuditRecord
        {
            public DateTime Time { get; set; }
            public Guid ProjectId { get; set; }
            public Guid PackageId { get; set; }
            public AuditPackageType PackageType { get; set; }
            public string Name { get; set; }
            public Guid? AccountId { get; set; }
            public Guid OwnerId { get; set; }
            public string Uri { get; set; }
            public AuditOperationType Operation { get; set; }
            public string Data { get; set; }
            public string DataType { get; set; }
        }

        private class GetPackageAuditResponse
        {
            /// <summary>
            /// Never initialized here, so Records stays null until assigned; readers must check
            /// before enumerating.
            /// </summary>
            public ICollection<PackageAuditRecord> Records { get; set; }
        }

        private class GetPackageAuditRequest : IOperationRequest
        {
            /// <summary>
            /// Package whose audit trail is requested.
            /// </summary>
            public Guid PackageId { get; set; }

            [RelatedClass("GetPackageAudit_Resp", "GetPackageAuditResp", Direction.Forward, false)]
            public GetPackageAuditResponse Response { get; set; }
        }

        /// <summary>
        /// One candidate participant. CanActAsAdvisor is carried per entry, so the list can contain
        /// participants that cannot act as advisor.
        /// </summary>
        public class GetPosibleAnswerAdvisors_ParticipantInfo
        {
            public Guid ProjectParticipantId { get; set; }
            public string PersonName { get; set; }
            public string PersonSurname { get; set; }
            public string PersonEmail { get; set; }
            public string PersonRoleTitle { get; set; }
            public bool CanActAsAdvisor { get; set; }
        }

        private class GetPosibleAnswerAdvisorsRequest : IOperationRequest
        {
            /// <summary>
            /// Unlike other requests here, this pair exposes its class names as constants. The
            /// response constant equals the second string in the Response attribute below, so keep
            /// the two equal when renaming either.
            /// </summary>
            internal const string EcClassName = "GetPosibleAnswerAdvisors";

            /// <summary>
            /// The answer whose possible advisors are requested is passed as a related object, not
            /// as an Id property.
            /// </summary>
            [RelatedClass("GetPosibleAnswerAdvisors_IncRFIQstnRcpntAnswr", "IncRFIQstnRcpntAnswr", Direction.Forward, false)]
            public IncomingRfiQuestionRecipientAnswer RecipientAnswer { get; set; }

            [RelatedClass("GetPosibleAnswerAdvisors_Resp", "GetPosibleAnswerAdvisorsResp", Direction.Forward, false)]
            public GetPosibleAnswerAdvisorsResponse Response { get; set; }
        }

        private class GetPosibleAnswerAdvisorsResponse
        {
            internal const string EcClassName = "GetPosibleAnswerAdvisorsResp";

            /// <summary>
            /// Not initialized, so it stays null until assigned.
            /// </summary>
            public ICollection<GetPosibleAnswerAdvisors_ParticipantInfo> Participants { get; set; }
        }

        /// <summary>
        /// Has the same members as GetProjectLinkInviteData_ProjectLinkData except JoinedToInviteId
        /// and HasUpcomingPackages. A change to a shared member usually needs to be made in both
        /// types.
        /// </summary>
        public class GetExistingProjectLinks_ProjectLinkData
        {
            /// <summary>
            /// A string here, while JoinExistingLinkRequest takes invite keys as Guids.
            /// </summary>
            public string InviteId { get; set; }

            public string InviterBentleyConnectKey { get; set; }

            public string LinkedBentleyConnectKey { get; set; }

            public string InviterUltimateSiteId { get; set; }

            public string LinkedUltimateSiteId { get; set; }

            public string InviterUltimateSiteRefId { get; set; }

            public string LinkedUltimateSiteRefId { get; set; }

            public string ProjectName { get; set; }

            public string OrganizationName { get; set; }

            /// <summary>
            /// E-mail of the first recipient in the recipient's list
            /// </summary>
            public string RecipientsEmail { get; set; }

            public string SenderEmail { get; set; }

            public string SenderFirstName { get; set; }

            public string SenderLastName { get; set; }

            public string AcceptedByFirstName { get; set; }

            public string AcceptedByLastName { get; set; }

            public string AcceptedByEmail { get; set; }

            public string AcceptedByOrganizationName { get; set; }

            public ProjectLinkStatus Status { get; set; }
        }

        private class GetExistingProjectLinksResponse
        {
            public GetExistingProjectLinksResponse()
            {
                // Links starts as an empty list, so a result with no links gives an empty
                // collection rather than null. Its setter is private, so only this class can
                // replace the list.
                Links = new List<GetExistingProjectLinks_ProjectLinkData>();
            }

            public ICollection<GetExistingProjectLinks_ProjectLinkData> Links { get; private set; }
        }

        private class GetExistingProjectLinksRequest : IOperationRequest
        {
            /// <summary>
            /// The project key goes in as a string, unlike the Guid Key of
            /// GetProjectByBcKeyOperationRequest.
            /// </summary>
            public string ProjectBentleyConnectKey { get; set; }

            /// <summary>
            /// No range check here; zero or negative values are sent as given.
            /// </summary>
            public int Take { get; set; }

            [RelatedClass("GetProjLinks_Resp", "GetProjLinksResp", Direction.Forward, false)]
            public GetExistingProjectLinksResponse Response { get; set; }
        }


        /// <summary>
        /// Uses public fields rather than properties. IsSubmittal, IsRFI and IsAttachment are
        /// independent booleans, and nothing here stops more than one from being true.
        /// </summary>
        public class TransmittalInfo
        {
            public string PrUri;
            public Guid Id;
            public string Name;
            public string Code;
            public string PurposeName;
            public DateTime? IssueDate;
            public bool IsSubmittal;
            public bool IsRFI;
            public bool IsAttachment;
        }

        public class AttachmentInfo
        {
            public string Name;
            public string ExternalId;
        }

        /// <summary>
        /// Type and Reaction are nullable, so a response can lack either. Attachments is not
        /// initialized and may be null.
        /// </summary>
        public class ResponseInfo
        {
            public Guid Id;
            public Guid TrId;
            public Guid ItemId;
            public string Recipient;
            public string Comment;
            public DateTime? ReceiveDate;
            public string Name;
            public ResponseType? Type;
            public PackageQuestionAnswerReactionType? Reaction;
            public ICollection<AttachmentInfo> Attachments;
        }

        /// <summary>
        /// Public result type. Transmittals and Responses are not initialized and are null until
        /// assigned.
        /// </summary>
        public class GetRelatedItemsInfoResponse
        {
            public Guid? TaskId { get; set; }
            public ICollection<TransmittalInfo> Transmittals { get; set; }
            public ICollection<ResponseInfo> Responses { get; set; }
        }

        /// <summary>
        /// TaskId and Revision are optional inputs; ExternalId, Type and AltExternalId are always
        /// sent, though the strings may be null.
        /// </summary>
        private class GetRelatedItemsInfoRequest : IOperationRequest
        {
            public Guid? TaskId { get; set; }

            public string ExternalId { get; set; }
            public FileSourceType Type { get; set; }
            public string AltExternalId { get; set; }
            public int? Revision { get; set; }

            [RelatedClass("GetRelatedItemsInfo_Resp", "GetRelatedItemsInfoResp", Direction.Forward, false)]
            public GetRelatedItemsInfoResponse Response { get; set; }
        }

        /// <summary>
        /// Status of one role. QueueElementCount, Timestamp and LastProcessTime are nullable, so a
        /// role can report being alive without those values.
        /// </summary>
        public class RoleInfo
        {
            public bool IsAlive { get; set; }

            public int? QueueElementCount { get; set; }

            public string RoleId { get; set; }

            public string RoleType { get; set; }

            public DateTime? Timestamp { get; set; }

            public string DeploymentId { get; set; }
            public DateTime? LastProcessTime { get; set; }
            public string LastProcessEntryPoint { get; set; }
            public bool IsStaging { get; set; }
        }

        /// <summary>
        /// Takes the same inputs as DummyTestRequest. The two differ only in their result: plain
        /// strings in StringBox here, full RoleInfo records there.
        /// </summary>
        public class DummyPingRequest : IOperationRequest
        {
            public Guid Key { get; set; }

            public bool CancelActivePing { get; set; }

            [RelatedClass("DummyPing_Resp", "DummyPingResp", Direction.Forward, false)]
            public DummyPingResponse Response { get; set; }
        }

        public class DummyTestRequest : IOperationRequest
        {
            public Guid Key { get; set; }

            public bool CancelActivePing { get; set; }

            [RelatedClass("DummyTest_Resp", "DummyTestResp", Direction.Forward, false)]
            public DummyTestResponse Response { get; set; }
        }

        /// <summary>
        /// Wraps a single string as an object; DummyPingResponse.Roles holds these.
        /// </summary>
        public class StringBox
        {
            public string Value { get; set; }
        }

        public class DummyPingResponse
        {
            /// <summary>
            /// Roles starts empty, but its setter is public, so a caller can replace it, even with
            /// null.
            /// </summary>
            public DummyPingResponse()
            {
                Roles = new List<StringBox>();
            }

            public ICollection<StringBox> Roles { get; set; }
        }

        public class DummyTestResponse
        {
            /// <summary>
            /// Same empty-list start as DummyPingResponse, but holding RoleInfo entries.
            /// </summary>
            public DummyTestResponse()
            {
                Roles = new List<RoleInfo>();
            }

            public ICollection<RoleInfo> Roles { get; set; }
        }

        /// <summary>
        /// Same members as GetExistingProjectLinks_ProjectLinkData plus the final two,
        /// JoinedToInviteId and HasUpcomingPackages.
        /// </summary>
        public class GetProjectLinkInviteData_ProjectLinkData
        {
            public string InviteId { get; set; }

            public string InviterBentleyConnectKey { get; set; }

            public string LinkedBentleyConnectKey { get; set; }

            public string InviterUltimateSiteId { get; set; }

            public string LinkedUltimateSiteId { get; set; }

            public string InviterUltimateSiteRefId { get; set; }

            public string LinkedUltimateSiteRefId { get; set; }

            public string ProjectName { get; set; }

            public string OrganizationName { get; set; }

            /// <summary>
            /// E-mail of the first recipient in the recipient's list
            /// </summary>
            public string RecipientsEmail { get; set; }

            public string SenderEmail { get; set; }

            public string SenderFirstName { get; set; }

            public string SenderLastName { get; set; }

            public string AcceptedByFirstName { get; set; }

            public string AcceptedByLastName { get; set; }

            public string AcceptedByEmail { get; set; }

            public string AcceptedByOrganizationName { get; set; }

            public ProjectLinkStatus Status { get; set; }

            public string JoinedToInviteId { get; set; }

            public bool HasUpcomingPackages { get; set; }
        }

        private class GetProjectLinkInviteDataResponse
        {
            /// <summary>
            /// A single record rather than a list; null until assigned.
            /// </summary>
            public GetProjectLinkInviteData_ProjectLinkData LinkInviteData { get; set; }
        }

        private class GetProjectLinkInviteDataRequest : IOperationRequest
        {
            /// <summary>
            /// The invite is identified by a string key.
            /// </summary>
            public string InviteKey { get; set; }

            [RelatedClass("GetProjLinkInviteData_Resp", "GetProjLinkInviteDataResp", Direction.Forward, false)]
            public GetProjectLinkInviteDataResponse Response { get; set; }
        }

        /// <summary>
        /// The only request in this file without a Response property. Both invite keys are required
        /// Guids and default to Guid.Empty if unset.
        /// </summary>
        private class JoinExistingLinkRequest : IOperationRequest
        {
            public Guid PendingInviteKey { get; set; }

            public Guid AcceptedInviteKey { get; set; }
        }


        /// <summary>
        /// A folder in a draft package. ParentId links folders into a tree, with null marking a
        /// root.
        /// </summary>
        public class DraftFolder
        {
            public Guid Id { get; set; }

            /// <summary>
            /// Null if this is a root folder.
            /// </summary>
            public Guid? ParentId { get; set; }

            public string Name { get; set; }

            public PackageFolderType Type { get; set; }
        }

        /// <summary>
        /// Pairs an existing folder Id with its new Name; entries go in
        /// SaveDraftRequest.FoldersToRename.
        /// </summary>
        public class DraftFolderToRename
        {
            public Guid Id { get; set; }

            public string Name { get; set; }
        }

        /// <summary>
        /// Entries go in SaveDraftRequest.ItemsToMove. FolderId and Type are both nullable, so a
        /// move can omit either.
        /// </summary>
        public class ItemToMove
        {
            public Guid Id { get; set; }

            public Guid? FolderId { get; set; }

            public PackageItemType? Type { get; set; }
        }

        /// <summary>
        /// A draft item. FileId is required, while FolderId is nullable, so an item can sit outside
        /// any folder.
        /// </summary>
        public class DraftItem
        {
            public Guid Id { get; set; }

            public Guid? FolderId { get; set; }

            public Guid FileId { get; set; }

            public PackageItemType Type { get; set; }

            /// <summary>
            /// Used when the underlying revision is not stored in BCs,
            /// and different revsions can be distinguished by their external ids. 
            /// </summary>
            public string ExternalId { get; set; }

            /// <summary>
            /// Holds the FileId of the FileVersion from which the item is derived.
            /// The item has thus a subset of the attributes as the original FileVersion.
            /// </summary>
            public Guid? OriginFileId { get; set; }
        }

        /// <summary>
        /// Attaches a Value to the item in ItemId. TemplateSequenceNumber is nullable, and the
        /// obsolete TemplateId is still present alongside it.
        /// </summary>
        public class DraftAttribute
        {
            [Obsolete("160526 Left so PW client could still use previous version of server. Should remove after PW client release.")]
            public Guid TemplateId { get; set; }

            public int? TemplateSequenceNumber { get; set; }

            public Guid ItemId { get; set; }

            public string Value { get; set; }
        }

        public class DraftRecipient
        {
            /// <summary>
            /// Sets Id to Guid.Empty explicitly, the same value a Guid gets by default, so a new
            /// recipient starts with no identity.
            /// </summary>
            public DraftRecipient()
            {
                Id = Guid.Empty;
            }

            public Guid Id { get; set; }

            public Guid? LinkInviteId { get; set; }

            public Guid? ProjectLinkId { get; set; }

            public string PersonEmail { get; set; }

            public string PersonName { get; set; }

            public string PersonSurname { get; set; }

            public ProjectParticipantRole? PersonRole { get; set; }

            public string PersonRoleTitle { get; set; }

            public string Comment { get; set; }

            public bool? IsAcknowledgeRequired { get; set; }

            public bool? IsResponseRequired { get; set; }
        }

        /// <summary>
        /// Like DraftRecipient, but adds RecipientType and has no Comment, IsAcknowledgeRequired or
        /// IsResponseRequired; its constructor also starts Id at Guid.Empty.
        /// </summary>
        public class DraftRfiRecipient
        {
            public DraftRfiRecipient()
            {
                Id = Guid.Empty;
            }

            public Guid Id { get; set; }

            public Guid? LinkInviteId { get; set; }

            public Guid? ProjectLinkId { get; set; }

            public string PersonEmail { get; set; }

            public string PersonName { get; set; }

            public RFIRecipientType RecipientType { get; set; }

            public string PersonSurname { get; set; }

            public ProjectParticipantRole? PersonRole { get; set; }

            public string PersonRoleTitle { get; set; }
        }

        /// <summary>
        /// Wraps one Guid as an object. Every *ToDelete list in the draft requests holds these.
        /// </summary>
        public class GuidBox
        {
            public Guid Id { get; set; }
        }

        /// <summary>
        /// Has the same members as DraftQuestionToEdit; only the list it is placed in marks a
        /// question as new rather than edited.
        /// </summary>
        public class DraftQuestion
        {
            public Guid Id { get; set; }
            public string Text { get; set; }
            public string FoundBy { get; set; }
            public DateTime? FoundDate { get; set; }
            public PackageQuestionPriority Priority { get; set; }
        }

        public class DraftTemplatableProperty
        {
            public int PropertyTemplateSequenceNumber { get; set; }

            public string Value { get; set; }
        }

        public class DraftQuestionToEdit
        {
            public Guid Id { get; set; }
            public string Text { get; set; }
            public string FoundBy { get; set; }
            public DateTime? FoundDate { get; set; }
            public PackageQuestionPriority Priority { get; set; }
        }

        /// <summary>
        /// Links the attachment in Id to the question in QuestionId.
        /// </summary>
        public class DraftAttachmentToAdd
        {
            public Guid Id { get; set; }

            public Guid QuestionId { get; set; }
        }

        public class SaveRfiDraftRequest : IOperationRequest
        {
            /// <summary>
            /// Creates all nine lists empty and sets TemplateType to NoTemplate. Package,
            /// PackageId, TemplateId and Response stay null until set.
            /// </summary>
            public SaveRfiDraftRequest()
            {
                Files = new List<File>();
                Recipients = new List<DraftRfiRecipient>();
                RecipientsToDelete = new List<GuidBox>();
                Questions = new List<DraftQuestion>();
                QuestionsToEdit = new List<DraftQuestionToEdit>();
                QuestionsToDelete = new List<GuidBox>();
                TemplatableProperties = new List<DraftTemplatableProperty>();
                Attachments = new List<DraftAttachmentToAdd>();
                AttachmentsToDelete = new List<GuidBox>();
                TemplateType = TemplateType.NoTemplate;
            }

            /// <summary>
            /// Sets only PackageId; Package stays null.
            /// </summary>
            public SaveRfiDraftRequest(Guid pckgId)
                :
                    this()
            {
                PackageId = pckgId;
            }

            /// <summary>
            /// Alternate modifier
            /// </summary>
            public SaveRfiDraftRequest(Guid? pckgId, string name, Guid? projectId,
                Guid? forwardedFromIncomingRfiId = null, string comment = null,
                string classificationLabel = null, ActiveDueDateType? acknowledgeDueActiveType = null, int? acknowledgeDueDaysAfterIssue = null,
                ActiveDueDateType? responseDueActiveType = null, DateTime? acknowledgeDueDate = null,
                int? acknowledgeDueReminderDaysCount = null, int? responseDueDaysAfterIssue = null, DateTime? responseDueDate = null,
                int? responseDueReminderDaysCount = null)
                : this()
            {
                // Builds Package from the arguments. Example: pckgId null and projectId null give
                // Package.Id Guid.Empty and Project null. PackageId is not set by this
                // constructor, even when pckgId has a value.
                Package = new OutgoingRFI
                {
                    Id = pckgId ?? Guid.Empty,
                    Project = projectId == null ? null : new Project { Id = projectId.Value },
                    Name = name,
                    ForwardedFromIncomingRfiId = forwardedFromIncomingRfiId,
                    Comment = comment,
                    ClassificationLabel = classificationLabel,
                    AcknowledgeDueActiveType = acknowledgeDueActiveType,
                    AcknowledgeDueDaysAfterIssue = acknowledgeDueDaysAfterIssue,
                    ResponseDueActiveType = responseDueActiveType,
                    AcknowledgeDueDate = acknowledgeDueDate,
                    AcknowledgeDueReminderDaysCount = acknowledgeDueReminderDaysCount,
                    ResponseDueDaysAfterIssue = responseDueDaysAfterIssue,
                    ResponseDueDate = responseDueDate,
                    ResponseDueReminderDaysCount = responseDueReminderDaysCount,
                };
            }

            [RelatedClass("SaveThisRfiDraft_OutRFI", "OutRFI", Direction.Forward, true)]
            public OutgoingRFI Package { get; set; }

            /// <summary>
            /// New or changed recipients; entries to remove go in RecipientsToDelete.
            /// </summary>
            public ICollection<DraftRfiRecipient> Recipients { get; set; }

            public ICollection<DraftTemplatableProperty> TemplatableProperties { get; set; }

            /// <summary>
            /// These are the questions to create. They should not have Guids.
            /// </summary>
            public ICollection<DraftQuestion> Questions { get; set; }

            /// <summary>
            /// These are the questions to edit. They should have Guids.
            /// </summary>
            public ICollection<DraftQuestionToEdit> QuestionsToEdit { get; set; }

            /// <summary>
            /// Filled by AddRecipientToDelete and AddRecipientsToDelete.
            /// </summary>
            public ICollection<GuidBox> RecipientsToDelete { get; set; }

            public ICollection<GuidBox> QuestionsToDelete { get; set; }

            public ICollection<DraftAttachmentToAdd> Attachments { get; set; }

            public ICollection<GuidBox> AttachmentsToDelete { get; set; }

            [RelatedClass("SaveThisRfiDraft_File", "File", Direction.Forward, true)]
            public ICollection<File> Files { get; set; }

            /// <summary>
            /// Indicates if the file should be saved to existing package.
            /// If PackageId == null - new packege is created.
            /// </summary>
            public Guid? PackageId { get; set; }

            public TemplateType TemplateType { get; set; }

            /// <summary>
            /// Used only if TemplateType == TEMPLATE_TYPE.RFI_TEMPLATE.
            /// </summary>
            public Guid? TemplateId { get; set; }

            [RelatedClass("SaveThisRfiDraft_Resp", "SaveThisRfiDraftResp", Direction.Forward, false)]
            public SaveDraftResponse Response { get; set; }

            /// <summary>
            /// Uses ICollection.Add, so it works whatever collection type the property holds. It
            /// does not check for duplicates: passing the same id twice adds two GuidBox entries.
            /// </summary>
            public void AddRecipientToDelete(Guid id)
            {
                RecipientsToDelete.Add(new GuidBox { Id = id });
            }

            /// <summary>
            /// Casts to List&lt;GuidBox&gt; to use AddRange. The property must still hold a
            /// List&lt;GuidBox&gt;, as the constructor leaves it, or the cast throws
            /// InvalidCastException. The Select is run to completion by AddRange at once, and a
            /// null ids argument throws.
            /// </summary>
            public void AddAttachmentsToDelete(IEnumerable<Guid> ids)
            {
                ((List<GuidBox>)AttachmentsToDelete).AddRange(ids.Select(id => new GuidBox { Id = id }));
            }

            /// <summary>
            /// Same cast requirement as AddAttachmentsToDelete, applied to RecipientsToDelete.
            /// </summary>
            public void AddRecipientsToDelete(IEnumerable<Guid> ids)
            {
                ((List<GuidBox>)RecipientsToDelete).AddRange(ids.Select(id => new GuidBox { Id = id }));
            }

            /// <summary>
            /// Same behaviour as AddRecipientToDelete; no duplicate check.
            /// </summary>
            public void AddQuestionToDelete(Guid id)
            {
                QuestionsToDelete.Add(new GuidBox { Id = id });
            }

            /// <summary>
            /// Same cast requirement as AddAttachmentsToDelete, applied to QuestionsToDelete.
            /// </summary>
            public void AddQuestionsToDelete(IEnumerable<Guid> ids)
            {
                ((List<GuidBox>)QuestionsToDelete).AddRange(ids.Select(id => new GuidBox { Id = id }));
            }
        }

        public partial class SaveDraftRequest : IOperationRequest
        {
            /// <summary>
            /// Creates all eleven lists empty and sets TemplateType to NoTemplate. Package,
            /// PackageId, TemplateId and any other members of this partial class stay unset.
            /// </summary>
            public SaveDraftRequest()
            {
                Folders = new List<DraftFolder>();
                FoldersToRename = new List<DraftFolderToRename>();
                FoldersToDelete = new List<GuidBox>();
                Items = new List<DraftItem>();
                ItemsToDelete = new List<GuidBox>();
                ItemsToMove = new List<ItemToMove>();
                Attributes = new List<DraftAttribute>();
                AttributesToDelete = new List<GuidBox>();
                Files = new List<File>();
                Recipients = new List<DraftRecipient>();
                RecipientsToDelete = new List<GuidBox>();
                TemplateType = TemplateType.NoTemplate;
            }

            /// <summary>
            /// Sets only PackageId; Package stays null.
            /// </summary>
            public SaveDraftRequest(Guid pckgId)
                :
                    this()
            {
                PackageId = pckgId;
            }

            /// <summary>
            /// Alternate modifier
            /// </summary>
            public SaveDraftRequest(Guid? pckgId,
                string name,
                Guid? projectId,
                string classificationLabel = null,
                Guid? purposeTemplateId = null,
                string comment = null,
                DateTime? issueDueDate = null,
                int? issueReminderDaysBefore = null,
                ActiveDueDateType? acknowledgeDueType = null,
                DateTime? acknowledgeDueDate = null,
                int? acknowledgeDaysAfterIssue = null,
                int? acknowledgeReminderDaysBefore = null,
                ActiveDueDateType? responseDueType = null,
                DateTime? responseDueDate = null,
                int? responseDaysAfterIssue = null,
                int? responseReminderDaysBefore = null,
                Guid? projectItemAttributeTemplatesSetId = null,
                Guid? coverletterTemplateId = null,
                Guid? dxmRowId = null)
                : this()
            {
                // Project is null when projectId is null, but PurposeTemplate is always created.
                // Example: purposeTemplateId null gives a ProjectPurpose whose Id is Guid.Empty.
                // As in the RFI version, PackageId is not set here.
                Package = new OutgoingPackage
                {
                    Id = pckgId ?? Guid.Empty,
                    Name = name,
                    Project = projectId == null ? null : new Project() { Id = projectId.Value },
                    PurposeTemplate = new ProjectPurpose() { Id = purposeTemplateId.HasValue ? purposeTemplateId.Value : Guid.Empty },
                    Comment = comment,
                    ClassificationLabel = classificationLabel,
                    IssueDueDate = issueDueDate,
                    IssueDueReminderDaysCount = issueReminderDaysBefore,
                    AcknowledgeDueActiveType = acknowledgeDueType,
                    AcknowledgeDueDate = acknowledgeDueDate,
                    AcknowledgeDueDaysAfterIssue = acknowledgeDaysAfterIssue,
                    AcknowledgeDueReminderDaysCount = acknowledgeReminderDaysBefore,
                    ResponseDueActiveType = responseDueType,
                    ResponseDueDate = responseDueDate,
                    ResponseDueDaysAfterIssue = responseDaysAfterIssue,
                    ResponseDueReminderDaysCount = responseReminderDaysBefore,
                };

                // The three optional references below are each created only when their id has a
                // value; otherwise this constructor leaves them unassigned.
                if (projectItemAttributeTemplatesSetId.HasValue)
                {
                    Package.PackageItemAttributeTemplatesSet = new PackageItemAttributeTemplatesSet
                    {
                        Id = projectItemAttributeTemplatesSetId.Value
                    };
                }

                if (coverletterTemplateId.HasValue)
                {
                    Package.CoverLetterTemplate = new OutgoingPackageCoverLetterTemplate
                    {
                        Id = coverletterTemplateId.Value
                    };
                }

                if (dxmRowId.HasValue)
                {
                    Package.DxMatrixRow = new DxMatrixRow
                    {
                        Id = dxmRowId.Value
                    };
                }
            }

            /// <summary>
            /// Null after the parameterless and PackageId-only constructors; only the longer
            /// constructor fills it.
            /// </summary>
            [RelatedClass("SaveThisDraft_OP", "OP", Direction.Forward, true)]
            public OutgoingPackage Package { get; set; }

            public ICollection<DraftFolder> Folders { get; set; }

            public ICollection<DraftFolderToRename> FoldersToRename { get; set; }

            public ICollection<ItemToMove> ItemsToMove { get; set; }

            public ICollection<GuidBox> FoldersToDelete { get; set; }

            public ICollection<DraftItem> Items { get; set; }

            public ICollection<GuidBox> ItemsToDelete { get; set; }

            public ICollection<DraftAttribute> Attributes { get; set; }

            public ICollection<GuidBox> AttributesToDelete { get; set; }

            [RelatedClass("SaveThisDraft_File", "File", Direction.Forward, true)]
            public ICollection<File> Files { get; set; }

            public ICollection<DraftRecipient> Recipients { get; set; }

            public ICollection<GuidBox> RecipientsToDelete { get; set; }

            /// <summary>
            /// Indicates if the file should be saved to existing package.
            /// If PackageId == null - new packege is created.
            /// </summary>
            public Guid? PackageId { get; set; }

            /// <summary>
            /// Starts as NoTemplate from the constructor, so TemplateId is only meaningful once a
            /// caller changes this.
            /// </summary>
            public TemplateType TemplateType { get; set; }

            /// <summary>
            /// Used only
            /// if TemplateType == TEMPLATE_TYPE.new_PACKAGE_TEMPLATE
            /// or TemplateType == TEMPLATE_TYPE.PACKAGE_TEMPLATE
            /// </summary>
            public Guid? TemplateId { get; set; }
        }
    }
}
