/*
 * Groups the request and response shapes that the Operations class exchanges through m_client,
 * together with three methods that build and send such requests.
 * ReorderProjectSetItemAttributeTemplates wraps bare ids into template entities and passes them to
 * Reorder. Reorder gives any template without a set one whose set and project ids are Guid.Empty,
 * calls m_client.Create, and returns the templates from the reply. SubmitCoverLetter builds one
 * operation object from its arguments and sends it the same way, ignoring the reply. The nested
 * request types implementing IOperationRequest hold only data; where one has a Response property,
 * it is marked with RelatedClass giving two names and Direction.Forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LantaRo;
using WSGSharp;
using System.Linq.Expressions;
using LantaRo.Objects;
using System.Text.RegularExpressions;

namespace LantaRo
{
    public partial class Operations
    {
        #region Operations

        /// <summary>
        /// Each id becomes a template whose set and project both carry Guid.Empty, so only the
        /// template id has meaning. Since every template built here already has a set, Reorder's
        /// fill-in loop finds nothing to change. The ids of the templates in the reply are returned
        /// in the order the reply lists them.
        /// </summary>
        public IEnumerable<Guid> ReorderProjectSetItemAttributeTemplates(string repositoryId, IEnumerable<Guid> entities, string authenticationToken = null)
        {
            return Reorder(repositoryId, entities.Select(x => new ProjectSetItemAttributeTemplate { Id = x, PackageItemAttributeTemplatesSet = new ProjectPackageItemAttributeTemplatesSet { Id = Guid.Empty, Project = new Project { Id = Guid.Empty } } }), authenticationToken).Select(x => x.Id);
        }

        /// <summary>
        /// Sends the given templates as one SetProjectSetItemAttributeTemplatesOrderRequest and
        /// returns the PackageItemAttributeTemplates of its response. The sequence is read once by
        /// the loop below and again when the request is built.
        /// </summary>
        public IEnumerable<ProjectSetItemAttributeTemplate> Reorder(string repositoryId, IEnumerable<ProjectSetItemAttributeTemplate> entities, string authenticationToken = null)
        {
            // A template without a set gets one with Guid.Empty for both the set and project id,
            // so the projection passed to Create can read the set's Id without a null reference.
            // Templates that already have a set are left as they are.
            foreach (var entity in entities.Where(entity => entity.PackageItemAttributeTemplatesSet == null))
            {
                entity.PackageItemAttributeTemplatesSet = new ProjectPackageItemAttributeTemplatesSet { Id = Guid.Empty, Project = new Project { Id = Guid.Empty } };
            }

            // The first lambda reduces each template to its Id, its set's Id and that set's
            // project Id. The second lambda points at the response's template collection, which is
            // also what this method returns. The final true is passed through unchanged.
            return m_client.Create(new SetProjectSetItemAttributeTemplatesOrderRequest { PackageItemAttributeTemplates = entities }, x => x.PackageItemAttributeTemplates.Select(s => new { Id = s.Id, PackageItemAttributeTemplatesSet = new { Id = s.PackageItemAttributeTemplatesSet.Id, Project = new { Id = s.PackageItemAttributeTemplatesSet.Project.Id } } }), x => x.Response.PackageItemAttributeTemplates, repositoryId, authenticationToken, true).Response.PackageItemAttributeTemplates;
        }

        /// <summary>
        /// Reports a cover letter result for one outgoing package: a success flag, a blob URI, and
        /// an optional task id, error log id and error message, each left null when not given.
        /// </summary>
        public void SubmitCoverLetter(string repositoryId, Guid packageId, bool success, string blobUri, Guid? taskId = null, string logErrorId = null, string errorMessage = null, string authenticationToken = null)
        {
            var operation = new SubmitCoverLetterOperation
            {
                Package = new OutgoingPackage { Id = packageId },
                Success = success,
                BlobUri = blobUri,
                TaskId = taskId,
                LogErrorId = logErrorId,
                ErrorMessage = errorMessage
            };

            // Package.Id appears under the name Id in the projection while the other fields keep
            // their names; the second lambda reads Package.Id. The value returned by Create is
            // discarded.
            m_client.Create(operation, x => new { Id = x.Package.Id, Success = x.Success, BlobUri = x.BlobUri, TaskId = x.TaskId, LogErrorId = x.LogErrorId, ErrorMessage = x.ErrorMessage }, x => x.Package.Id, repositoryId, authenticationToken, true);
        }

        /// <summary>
        /// Reply to CopyForwardedResponsesRequest: a copy date and, for each forwarded package, the
        /// response changes. Each change pairs an incoming response id with an outgoing one and
        /// adds a comment and attached files.
        /// </summary>
        public class CopyForwardedResponsesResponse
        {
            public DateTime CopyDate { get; set; }

            /// <summary>
            /// Starts as an empty list, as do the nested collections below, so code creating these
            /// objects can add items at once.
            /// </summary>
            public ICollection<ForwardedPackageChange> ForwardedPackageChanges { get; set; } = new List<ForwardedPackageChange>();

            public sealed class ForwardedPackageChange
            {
                public Guid ForwardedPackageId { get; set; }
                public ICollection<ResponseChange> ResponsesChanges { get; set; } = new List<ResponseChange>();
            }

            public sealed class ResponseChange
            {
                public Guid IncomingResponseId { get; set; }
                public Guid OutgoingResponseId { get; set; }
                public string Comment { get; set; }
                public ICollection<IncomingPackageItemResponseFile> Attachments { get; set; } = new List<IncomingPackageItemResponseFile>();
            }

            public sealed class IncomingPackageItemResponseFile
            {
                public File File { get; set; }
            }

            /// <summary>
            /// This File is only in scope inside CopyForwardedResponsesResponse. The File named by
            /// GenerateDxMTemplateXlsResponse further down resolves to a different type. Type is
            /// nullable and may be absent.
            /// </summary>
            public sealed class File
            {
                public Guid Id { get; set; }
                public string Name { get; set; }
                public Nullable<BRIRIBEX.Model.Enum.FileType> Type { get; set; }
                public string Url { get; set; }
                public string ThumbnailUrl { get; set; }
                public Int64 Size { get; set; }
            }
        }

        /// <summary>
        /// Carries one incoming package id, the forwarded package ids and a SaveChanges flag. The
        /// parameterless constructor leaves ForwardedPackagesIds null.
        /// </summary>
        class CopyForwardedResponsesRequest : IOperationRequest
        {
            public CopyForwardedResponsesRequest()
            {
            }

            /// <summary>
            /// Stores the caller's collection itself, so later changes to it by the caller show up
            /// in this request.
            /// </summary>
            public CopyForwardedResponsesRequest(Guid incomingPackageId, ICollection<Guid> forwardedPackagesIds, bool saveChanges)
            {
                this.IncomingPackageId = incomingPackageId;
                this.ForwardedPackagesIds = forwardedPackagesIds;
                this.SaveChanges = saveChanges;
            }

            public bool SaveChanges { get; set; }
            public Guid IncomingPackageId { get; set; }
            public ICollection<Guid> ForwardedPackagesIds { get; set; }


            [RelatedClass("CopyForwardedResponses_Resp", "CopyForwardedResponsesResp", Direction.Forward)]
            public CopyForwardedResponsesResponse Response { get; set; }
        }

        /// <summary>
        /// Matches the end of a file name: an optional parenthesised number, then an optional
        /// extension starting at a dot. For "report (2).pdf" the match is "(2).pdf", with group 2 =
        /// "2" and group 3 = ".pdf". For "a.b (1)" the match starts at the first dot, so the number
        /// falls inside group 3 and group 2 stays unmatched. For "notes" it matches the empty
        /// string at the end.
        /// </summary>
        private static Regex s_nameChecker = new Regex(@"(\((\d+)\))?(\..+)?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Holds the project and package info for one incoming package. The project part reuses the
        /// OutgoingProjectInfo type.
        /// </summary>
        public class GetIncomingPackageResponse
        {
            public LantaRo.Operation.GetOutgoingPackage.OutgoingProjectInfo Project { get; set; }
            public LantaRo.Operation.GetIncomingPackage.IncomingPackageInfo Package { get; set; }
        }

        /// <summary>
        /// The only constructor takes the incoming package id, so there is no parameterless way to
        /// create this request.
        /// </summary>
        class GetIncomingPackageRequest : IOperationRequest
        {
            public GetIncomingPackageRequest(Guid incomingPackageId)
            {
                this.IncomingPackageId = incomingPackageId;
            }

            public Guid IncomingPackageId { get; set; }

            [RelatedClass("GetIncomingPackage_Resp", "GetIncomingPackageResp", Direction.Forward)]
            public Operations.GetIncomingPackageResponse Response { get; set; }
        }

        /// <summary>
        /// Carries the recipient answer, a due date, the number of reminder days, a message and the
        /// project participants to add. Unlike most requests here, it has no Response property.
        /// </summary>
        class AddAnswerAdvisorsRequest : IOperationRequest
        {
            internal const string EcClassName = "AddAnswerAdvisors";

            [RelatedClass("AddAnswerAdvisors_IncRFIQstnRcpntAnswr", "IncRFIQstnRcpntAnswr", Direction.Forward)]
            public IncomingRfiQuestionRecipientAnswer RecipientAnswer { get; set; }
            public DateTime AnswerDueDate { get; set; }
            public int AnswerDueReminderDaysCount { get; set; }
            public String Message { get; set; }
            [RelatedClass("AddAnswerAdvisors_ProjParticipant", "ProjParticipant", Direction.Forward)]
            public ICollection<ProjectParticipant> Participants { get; set; }
        }

        /// <summary>
        /// RepositoryId is sent as a plain string; the reply carries only ServiceHostUrl.
        /// </summary>
        class GetServerlUrlByProjectRequest : IOperationRequest
        {
            public string RepositoryId { get; set; }

            [RelatedClass("GetServerUrlByProject_Resp", "GetServerUrlByProjectResp", Direction.Forward)]
            public GetServerlUrlByProjectResponse Response { get; set; }
        }

        public class GetServerlUrlByProjectResponse
        {
            public string ServiceHostUrl { get; set; }
        }

        /// <summary>
        /// Describes one edit of an answer: text, a preliminary flag, attachments added and removed
        /// by file id, properties to create or update, and property ids to delete. No constructor
        /// creates these collections, so each stays null unless assigned.
        /// </summary>
        class SaveQuestionAnswerOperation : IOperationRequest
        {
            public Guid AnswerId { get; set; }
            public string Text { get; set; }
            public bool IsPreliminary { get; set; }
            public ICollection<Attachment> AddedAttachments { get; set; }
            public ICollection<Attachment> RemovedAttachments { get; set; }
            public ICollection<Property> PropertiesToCreateOrUpdate { get; set; }
            public ICollection<Guid> PropertiesToDelete { get; set; }
        }

        /// <summary>
        /// Attachment and Property are the item types of SaveQuestionAnswerOperation's lists.
        /// Attachment holds only a file id, and Property pairs a template id with a string value.
        /// </summary>
        public class Attachment
        {
            public Guid FileId { get; set; }
        }

        public class Property
        {
            public Guid TemplateId { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Checks one email for a project whose id is given as a string. The response pairs IsValid
        /// with an ErrorStatus.
        /// </summary>
        class ValidateInviteeEmailRequest : IOperationRequest
        {
            public string ProjectId { get; set; }
            public string Email { get; set; }

            [RelatedClass("ValidateInviteeEmail_Resp", "ValidateInviteeEmailResp", Direction.Forward)]
            public ValidateInviteeEmailResponse Response { get; set; }
        }

        public class ValidateInviteeEmailResponse
        {
            public bool IsValid { get; set; }
            public BRIRIBEX.Model.Enum.InviteeEmailValidationErrorStatus ErrorStatus { get; set; }
        }

        /// <summary>
        /// Looks up a project by Key. The reply reports existence, enablement, access, role,
        /// manager name and email, project name and code, and whether issuing and receiving are
        /// allowed.
        /// </summary>
        class CheckProjectRequest : IOperationRequest
        {
            [RelatedClass("CheckProject_Resp", "CheckProjectResp", Direction.Forward)]
            public CheckProjectResponse Response { get; set; }

            public Guid Key { get; set; }
        }

        /// <summary>
        /// ProjectId and Role are nullable, so a reply can leave both unset.
        /// </summary>
        public class CheckProjectResponse
        {
            public bool Exists { get; set; }
            public bool IsEnabled { get; set; }
            public bool HaveAccess { get; set; }
            public string ManagerFullName { get; set; }

            public string ManagerEmail { get; set; }
            public string ProjectName { get; set; }

            public string ProjectCode { get; set; }
            public Guid? ProjectId { get; set; }
            public bool CanIssue { get; set; }
            public bool CanReceive { get; set; }
            public BRIRIBEX.Model.Enum.ProjectParticipantRole? Role { get; set; }
        }

        /// <summary>
        /// Names only the project and has no Response property.
        /// </summary>
        class DeleteProjectDxmOperation : IOperationRequest
        {
            [RelatedClass("DeleteProjectDxM_Proj", "Proj", Direction.Forward)]
            public Project Project { get; set; }
        }

        /// <summary>
        /// Its File property resolves to a File type outside this class, not the one nested in
        /// CopyForwardedResponsesResponse.
        /// </summary>
        class GenerateDxMTemplateXlsResponse
        {
            [RelatedClass("GenerateDxMTemplateXlsResp_File", "File", Direction.Forward)]
            public File File { get; set; }
        }

        class GenerateDxMTemplateXlsRequest : IOperationRequest
        {
            [RelatedClass("GenerateDxMTemplateXls_Resp", "GenerateDxMTemplateXlsResp", Direction.Forward)]
            public GenerateDxMTemplateXlsResponse Response { get; set; }

            [RelatedClass("GenerateDxMTemplateXls_Proj", "Proj", Direction.Forward)]
            public Project Project { get; set; }
        }

        public class GeneratePackagesInfoXlsResponse
        {
            public string FileUrl { get; set; }
            public string FileName { get; set; }
        }

        /// <summary>
        /// Selects packages by two id lists and two optional filters, one each for incoming and
        /// outgoing packages. The reply gives a file URL and name.
        /// </summary>
        class GeneratePackagesInfoXlsRequest : IOperationRequest
        {
            /// <summary>
            /// Both id lists start empty so callers can add GuidBox items directly; the filters
            /// stay null until set.
            /// </summary>
            public GeneratePackagesInfoXlsRequest()
            {
                this.IncomingPackages = new List<GuidBox>();
                this.OutgoingPackages = new List<GuidBox>();
            }

            public ICollection<GuidBox> IncomingPackages { get; set; }
            public ICollection<GuidBox> OutgoingPackages { get; set; }
            public BRIRIBEX.Model.Enum.PackagesFilter? IncomingPackagesFilter { get; set; }
            public BRIRIBEX.Model.Enum.PackagesFilter? OutgoingPackagesFilter { get; set; }

            [RelatedClass("GeneratePackagesInfoXls_Resp", "GeneratePackagesInfoXlsResp", Direction.Forward)]
            public GeneratePackagesInfoXlsResponse Response { get; set; }

            /// <summary>
            /// Wraps one Guid in an object. The three package list requests below each declare
            /// their own GuidBox of the same shape. These are distinct types, so an instance of one
            /// cannot go into another request's list.
            /// </summary>
            public class GuidBox
            {
                public Guid Guid { get; set; }
            }
        }

        class GetAllExistingProjectRepositoryIdsRequest : IOperationRequest
        {
            [RelatedClass("GetAllPrjGuids_Resp", "GetAllPrjGuidsResp", Direction.Forward)]
            public GetAllExistingProjectRepositoryIdsResponse Response { get; set; }
        }

        public class GetAllExistingProjectRepositoryIdsResponse
        {
            public RepositoryCollection Collection { get; set; }

            public class RepositoryCollection
            {
                /// <summary>
                /// RepositoryIds is one string, not a collection.
                /// </summary>
                public string RepositoryIds { get; set; }
            }
        }

        public class GetDraftPackageListResponse
        {
            public LantaRo.Operation.GetOutgoingPackage.OutgoingProjectInfo ProjectInfo { get; set; }
            public ICollection<LantaRo.Objects.DraftPackageListItem> Packages { get; set; }
        }

        /// <summary>
        /// Lists draft packages for the project key given as a string, optionally narrowed by draft
        /// ids and by package type. The id list starts empty.
        /// </summary>
        class GetDraftPackageListRequest : IOperationRequest
        {
            public GetDraftPackageListRequest()
            {
                this.DraftPackagesIds = new List<GuidBox>();
            }

            public String ProjectBentleyConnectKey { get; set; }
            public ICollection<GuidBox> DraftPackagesIds { get; set; }
            public BRIRIBEX.Model.Enum.PackageType? ListFilterType { get; set; }

            [RelatedClass("GetDraftPackageList_Resp", "GetDraftPackageListResp", Direction.Forward)]
            public GetDraftPackageListResponse Response { get; set; }

            public class GuidBox
            {
                public Guid Guid { get; set; }
            }
        }

        public class GetIncomingPackageListResponse
        {
            public LantaRo.Operation.GetOutgoingPackage.OutgoingProjectInfo ProjectInfo { get; set; }
            public ICollection<LantaRo.Objects.IncomingPackageListItem> Packages { get; set; }
        }

        /// <summary>
        /// Same shape as the draft list request, but for incoming packages. The reply again uses
        /// OutgoingProjectInfo for the project.
        /// </summary>
        class GetIncomingPackageListRequest : IOperationRequest
        {
            public GetIncomingPackageListRequest()
            {
                this.IncomingPackagesIds = new List<GuidBox>();
            }

            public String ProjectBentleyConnectKey { get; set; }
            public ICollection<GuidBox> IncomingPackagesIds { get; set; }
            public BRIRIBEX.Model.Enum.PackageType? ListFilterType { get; set; }

            [RelatedClass("GetIncomingPackageList_Resp", "GetIncomingPackageListResp", Direction.Forward)]
            public GetIncomingPackageListResponse Response { get; set; }

            public class GuidBox
            {
                public Guid Guid { get; set; }
            }
        }

        public class GetOutgoingPackageResponse
        {
            public LantaRo.Operation.GetOutgoingPackage.OutgoingProjectInfo Project { get; set; }
            public LantaRo.Operation.GetOutgoingPackage.OutgoingPackageInfo Package { get; set; }
        }

        /// <summary>
        /// Built only from an outgoing package id; the reply holds project and package info.
        /// </summary>
        class GetOutgoingPackageRequest : IOperationRequest
        {
            public GetOutgoingPackageRequest(Guid outgoingPackageId)
            {
                this.OutgoingPackageId = outgoingPackageId;
            }

            public Guid OutgoingPackageId { get; set; }

            [RelatedClass("GetOutgoingPackage_Resp", "GetOutgoingPackageResp", Direction.Forward)]
            public Operations.GetOutgoingPackageResponse Response { get; set; }
        }

        public class GetOutgoingPackageListResponse
        {
            public LantaRo.Operation.GetOutgoingPackage.OutgoingProjectInfo ProjectInfo { get; set; }
            public ICollection<LantaRo.Objects.OutgoingPackageListItem> Packages { get; set; }
        }

        /// <summary>
        /// Same shape as the incoming list request, but for outgoing packages, with its own GuidBox
        /// and an id list that starts empty.
        /// </summary>
        class GetOutgoingPackageListRequest : IOperationRequest
        {
            public GetOutgoingPackageListRequest()
            {
                this.OutgoingPackagesIds = new List<GuidBox>();
            }

            public String ProjectBentleyConnectKey { get; set; }
            public ICollection<GuidBox> OutgoingPackagesIds { get; set; }
            public BRIRIBEX.Model.Enum.PackageType? ListFilterType { get; set; }

            [RelatedClass("GetOutgoingPackageList_Resp", "GetOutgoingPackageListResp", Direction.Forward)]
            public GetOutgoingPackageListResponse Response { get; set; }

            public class GuidBox
            {
                public Guid Guid { get; set; }
            }
        }

        /// <summary>
        /// Uses public fields rather than properties, pairing a document id with a revision and a
        /// response name.
        /// </summary>
        public class PwDocsResponseStatus
        {
            public Guid PwDocId;
            public int Revision;
            public string RespName;
        };

        /// <summary>
        /// DocsResponseStatuses has no initial value, so it is null until assigned.
        /// </summary>
        public class GetPwDocsResponseStatusResponse
        {
            public DateTime TimeStamp { get; set; }
            public bool DidNotAnswer { get; set; }
            public ICollection<PwDocsResponseStatus> DocsResponseStatuses { get; set; }
        };

        /// <summary>
        /// Sends the project, a Forced flag and a FromTimeStamp that may be null.
        /// </summary>
        class GetPwDocsResponseStatusRequest : IOperationRequest
        {
            [RelatedClass("GetPWDocsResponseStatus_Proj", "Proj", Direction.Forward)]
            public Project Project { get; set; }
            public bool Forced { get; set; }
            public DateTime? FromTimeStamp { get; set; }

            [RelatedClass("GetPWDocsResponseStatus_Resp", "GetPWDocsResponseStatusResp", Direction.Forward)]
            public GetPwDocsResponseStatusResponse Response { get; set; }
        }

        public partial class SaveFileBindingsRequest : IOperationRequest
        {
            /// <summary>
            /// Collects file binding creates, updates and deletes in three lists that are filled
            /// through the methods below.
            /// </summary>
            internal const string EcClassName = "SaveBFs";

            /// <summary>
            /// All three lists start empty, so the Add methods can append without null checks. A
            /// request with no additions carries three empty lists.
            /// </summary>
            public SaveFileBindingsRequest()
            {
                CreateRequests = new List<CreateDto>();
                UpdateRequests = new List<UpdateDto>();
                DeleteRequests = new List<DeleteDto>();
            }

            /// <summary>
            /// Appends one create entry. Nothing checks for an existing entry with the same file
            /// id, so calling this twice adds two entries.
            /// </summary>
            public void AddCreateRequest(Guid fileId, string bindingUrl, BRIRIBEX.Model.Enum.FileSourceType bindingType, bool isSource, int revision)
            {
                CreateRequests.Add(new CreateDto() { FileId = fileId, BindingUrl = bindingUrl, BindingType = bindingType, IsSource = isSource, Revision = revision });
            }

            /// <summary>
            /// An update is keyed by binding id, not file id, and its revision may be null, while a
            /// create requires a revision.
            /// </summary>
            public void AddUpdateRequest(Guid bindingId, string bindingUrl, int? revision)
            {
                UpdateRequests.Add(new UpdateDto() { Id = bindingId, BindingUrl = bindingUrl, Revision = revision });
            }

            public void AddDeleteRequest(Guid id)
            {
                DeleteRequests.Add(new DeleteDto() { Id = id });
            }

            /// <summary>
            /// Adds one delete entry per id in the order given and keeps duplicates. Passing null
            /// for ids throws when the foreach starts.
            /// </summary>
            public void AddDeleteRequests(IEnumerable<Guid> ids)
            {
                foreach (var guid in ids)
                {
                    DeleteRequests.Add(new DeleteDto() { Id = guid });
                }
            }
        }
        #endregion Operations
    }
}
