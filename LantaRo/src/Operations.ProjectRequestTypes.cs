/*
 * Defines the data-transfer classes for a set of client-to-server operations, all nested in
 * Operations, usually as one request and one response per operation. Each request implements
 * IOperationRequest and, in most cases, has a Response property tagged with RelatedClass. Where
 * the response declares an EcClassName, the second RelatedClass argument equals that constant. The
 * batch operations (file bindings, participants) send separate create, update and delete lists.
 * Their response entries embed the request entry they answer, plus a result value and an Error
 * string. Most classes are plain property bags; SaveProjectParticipantsRequest adds helper methods
 * that fill its lists.
 */
namespace LantaRo
{
    using System;
    using System.Collections.Generic;
    using BRIRIBEX.Model.Enum;
    using WSGSharp;

    /// <summary>
    /// Operations class, defines client to server operation and DTO for all OPs supported.
    /// 
    /// </summary>
    public partial class Operations
    {

        /// <summary>
        /// Request class for <see cref="BTSDB.Business.Operation.SaveFileBindingsOperation" />.
        /// </summary>
        
        public partial class SaveFileBindingsRequest : IOperationRequest
        {
            /// <summary>
            /// There is no constructor, so these three collections are null until the sender
            /// assigns them. In contrast, SaveFileBindingsResponse creates its three lists as empty
            /// lists.
            /// </summary>
            public ICollection<CreateDto> CreateRequests { get; set; }
            public ICollection<UpdateDto> UpdateRequests { get; set; }
            public ICollection<DeleteDto> DeleteRequests { get; set; }


            /// <summary>
            /// The second argument, "SaveBFsResp", is the same string as
            /// SaveFileBindingsResponse.EcClassName. This property is therefore the slot that takes
            /// that response type.
            /// </summary>
            [RelatedClass("SaveBFs_Resp", "SaveBFsResp")]
            public SaveFileBindingsResponse Response { get; set; }

            /// <summary>
            /// Describes a new binding of the file FileId to BindingUrl. IsSource and Revision are
            /// nullable, so "not given" (null) is kept separate from false or 0.
            /// </summary>
            public class CreateDto
            {
                public Guid FileId { get; set; }
                public string BindingUrl { get; set; }
                public FileSourceType BindingType { get; set; }
                public bool? IsSource { get; set; }
                public int? Revision { get; set; }
            }

            /// <summary>
            /// An existing binding is found by its own Id, not by FileId. Only BindingUrl and
            /// Revision are carried, so BindingType and IsSource cannot be changed through an
            /// update entry.
            /// </summary>
            public class UpdateDto
            {
                public Guid Id { get; set; }
                public string BindingUrl { get; set; }
                public int? Revision { get; set; }
            }

            /// <summary>
            /// A delete needs only the binding's Id.
            /// </summary>
            public class DeleteDto
            {
                public Guid Id { get; set; }
            }
        }

        /// <summary>
        /// Response class for <see cref="BTSDB.Business.Operation.SaveFileBindingsOperation" />.
        /// </summary>
        public class SaveFileBindingsResponse
        {
            /// <summary>
            /// Matches the second argument of RelatedClass on SaveFileBindingsRequest.Response. The
            /// name is spelled out here as a constant instead of being taken from the class name.
            /// </summary>
            internal const string EcClassName = "SaveBFsResp";

            /// <summary>
            /// All three lists start empty, so results can be added straight away. A batch with no
            /// entries then comes back with empty lists instead of nulls.
            /// </summary>
            public SaveFileBindingsResponse()
            {
                CreateResponses = new List<CreateDto>();
                UpdateResponses = new List<UpdateDto>();
                DeleteResponses = new List<DeleteDto>();
            }

            public ICollection<CreateDto> CreateResponses { get; set; }
            public ICollection<UpdateDto> UpdateResponses { get; set; }
            public ICollection<DeleteDto> DeleteResponses { get; set; }

            public class CreateDto
            {
                /// <summary>
                /// Holds the request entry this result answers, so a caller can match each outcome
                /// to what it sent. Id is the identifier of the created binding, and Error holds
                /// the failure text for this entry.
                /// </summary>
                public SaveFileBindingsRequest.CreateDto Request { get; set; }
                public Guid Id { get; set; }
                public string Error { get; set; }
            }

            public class UpdateDto
            {
                /// <summary>
                /// Updated and Error report the outcome of this one update entry. Each update in
                /// the request has its own result.
                /// </summary>
                public SaveFileBindingsRequest.UpdateDto Request { get; set; }
                public bool Updated { get; set; }
                public string Error { get; set; }
            }

            public class DeleteDto
            {
                /// <summary>
                /// Deleted and Error report the outcome of this one delete entry, next to the
                /// echoed request entry.
                /// </summary>
                public SaveFileBindingsRequest.DeleteDto Request { get; set; }
                public bool Deleted { get; set; }
                public string Error { get; set; }
            }
        }

        /// <summary>
        /// Request class for <see cref="SaveProjectParticipantsOperation" />.
        /// </summary>
        public class SaveProjectParticipantsRequest : IOperationRequest
        {
            /// <summary>
            /// The wire name here ("SaveProjParticipants") differs from the .NET class name; the
            /// response's constant adds "Resp" to it.
            /// </summary>
            internal const string EcClassName = "SaveProjParticipants";

            /// <summary>
            /// The lists are created here so the Add helpers below work as soon as the object
            /// exists. If a caller later assigns null to one of the collections, the matching
            /// helper throws NullReferenceException.
            /// </summary>
            public SaveProjectParticipantsRequest()
            {
                CreateRequests = new List<CreateDto>();
                UpdateRequests = new List<UpdateDto>();
                DeleteRequests = new List<DeleteDto>();
            }

            /// <summary>
            /// Appends the DTO exactly as given, with no validation and no duplicate check. Adding
            /// the same email twice produces two create entries.
            /// </summary>
            public void AddCreateRequest(CreateDto createDto)
            {
                CreateRequests.Add(createDto);
            }

            /// <summary>
            /// The parameters come in the order canIssue, canReceive, canReview, but the flags are
            /// set by name. So AddCreateRequest(email, true, false, true, role, title) gives
            /// CanIssue = true, CanReceive = false and CanReview = true.
            /// </summary>
            public void AddCreateRequest(string email, bool canIssue, bool canReceive, bool canReview, ProjectParticipantRole role, string roleTitle)
            {
                CreateRequests.Add(new CreateDto
                    {
                        Email = email,
                        Role = role,
                        RoleTitle = roleTitle,
                        CanIssue = canIssue,
                        CanReview = canReview,
                        CanReceive = canReceive
                    });
            }

            /// <summary>
            /// Appends each element in turn, null elements included. An empty sequence adds
            /// nothing, and a null sequence throws when foreach starts.
            /// </summary>
            public void AddCreateRequests(IEnumerable<CreateDto> createDtos)
            {
                foreach (var r in createDtos)
                {
                    CreateRequests.Add(r);
                }
            }

            /// <summary>
            /// Appends the given update DTO unchanged.
            /// </summary>
            public void AddUpdateRequest(UpdateDto updateDto)
            {
                UpdateRequests.Add(updateDto);
            }

            /// <summary>
            /// Copies Id, Role, RoleTitle and the three permission flags from the participant into
            /// a new UpdateDto. The values are read at call time, so later edits to the participant
            /// are not included. A null participant throws NullReferenceException.
            /// </summary>
            public void AddUpdateRequest(ProjectParticipant participant)
            {
                UpdateRequests.Add(new UpdateDto
                    {
                        Id = participant.Id,
                        Role = participant.Role,
                        RoleTitle = participant.RoleTitle,
                        CanIssue = participant.CanIssue,
                        CanReview = participant.CanReview,
                        CanReceive = participant.CanReceive
                    });
            }

            /// <summary>
            /// Applies the same field mapping as AddUpdateRequest(ProjectParticipant) to each
            /// participant, adding one UpdateDto per element in order. C# picks this overload or
            /// the UpdateDto one from the element type of the argument.
            /// </summary>
            public void AddUpdateRequests(IEnumerable<ProjectParticipant> participants)
            {
                foreach (var r in participants)
                {
                    UpdateRequests.Add(new UpdateDto
                        {
                            Id = r.Id,
                            Role = r.Role,
                            RoleTitle = r.RoleTitle,
                            CanIssue = r.CanIssue,
                            CanReview = r.CanReview,
                            CanReceive = r.CanReceive
                        });
                }
            }

            /// <summary>
            /// Appends the prepared DTOs unchanged, one entry per element.
            /// </summary>
            public void AddUpdateRequests(IEnumerable<UpdateDto> updateDtos)
            {
                foreach (var r in updateDtos)
                {
                    UpdateRequests.Add(r);
                }
            }

            /// <summary>
            /// Wraps the id in a new DeleteDto. The id is not checked against the create or update
            /// lists, so one id can appear in several lists.
            /// </summary>
            public void AddDeleteRequest(Guid id)
            {
                DeleteRequests.Add(new DeleteDto
                    {
                        Id = id
                    });
            }

            /// <summary>
            /// Adds one DeleteDto per id. Repeated ids give repeated entries, and a null sequence
            /// throws on enumeration.
            /// </summary>
            public void AddDeleteRequests(IEnumerable<Guid> ids)
            {
                foreach (var r in ids)
                {
                    DeleteRequests.Add(new DeleteDto
                        {
                            Id = r
                        });
                }
            }

            /// <summary>
            /// Sent with the whole batch, not per entry. It is false unless set.
            /// </summary>
            public bool SendNotifications { get; set; }
            public ICollection<CreateDto> CreateRequests { get; set; }
            public ICollection<UpdateDto> UpdateRequests { get; set; }
            public ICollection<DeleteDto> DeleteRequests { get; set; }

            /// <summary>
            /// The second argument matches SaveProjectParticipantsResponse.EcClassName.
            /// </summary>
            [RelatedClass("SaveProjParticipants_Resp", "SaveProjParticipantsResp")]
            public SaveProjectParticipantsResponse Response { get; set; }

            /// <summary>
            /// A new participant is identified by Email, because it has no Id yet.
            /// </summary>
            public class CreateDto
            {
                public string Email { get; set; }
                public bool CanIssue { get; set; }
                public bool CanReview { get; set; }
                public bool CanReceive { get; set; }
                public ProjectParticipantRole Role { get; set; }
                public string RoleTitle { get; set; }
            }

            /// <summary>
            /// An update addresses the participant by Id and carries no Email, so the email cannot
            /// be changed through this DTO.
            /// </summary>
            public class UpdateDto
            {
                public Guid Id { get; set; }
                public bool CanIssue { get; set; }
                public bool CanReview { get; set; }
                public bool CanReceive { get; set; }
                public ProjectParticipantRole Role { get; set; }
                public string RoleTitle { get; set; }
            }

            public class DeleteDto
            {
                public Guid Id { get; set; }
            }
        }

        /// <summary>
        /// Response class for <see cref="SaveProjectParticipantsOperation" />.
        /// </summary>
        public class SaveProjectParticipantsResponse
        {
            /// <summary>
            /// Matches the second argument of RelatedClass on
            /// SaveProjectParticipantsRequest.Response.
            /// </summary>
            internal const string EcClassName = "SaveProjParticipantsResp";

            public SaveProjectParticipantsResponse()
            {
                // Pre-filled with empty lists, so every result collection is non-null even when
                // the request had no entries of that kind.
                CreateResponses = new List<CreateDto>();
                UpdateResponses = new List<UpdateDto>();
                DeleteResponses = new List<DeleteDto>();
            }

            public ICollection<CreateDto> CreateResponses { get; set; }
            public ICollection<UpdateDto> UpdateResponses { get; set; }
            public ICollection<DeleteDto> DeleteResponses { get; set; }

            public class CreateDto
            {
                /// <summary>
                /// Besides the echoed request entry, a successful create returns two Guids: Id and
                /// AccountId. Error holds this entry's failure text.
                /// </summary>
                public SaveProjectParticipantsRequest.CreateDto Request { get; set; }
                public Guid Id { get; set; }
                public Guid AccountId { get; set; }
                public string Error { get; set; }
            }

            public class UpdateDto
            {
                /// <summary>
                /// Updated reports the outcome of the echoed update entry, and Error gives the
                /// reason it failed.
                /// </summary>
                public SaveProjectParticipantsRequest.UpdateDto Request { get; set; }
                public bool Updated { get; set; }
                public string Error { get; set; }
            }

            public class DeleteDto
            {
                /// <summary>
                /// Deleted reports the outcome of the echoed delete entry, and Error gives the
                /// reason it failed.
                /// </summary>
                public SaveProjectParticipantsRequest.DeleteDto Request { get; set; }
                public bool Deleted { get; set; }
                public string Error { get; set; }
            }

            public class ProjectParticipantClass
            {
                public Guid Id { get; set; }
                public bool CanIssue { get; set; }
                public bool CanReceive { get; set; }
                public bool CanReview { get; set; }
                public ProjectParticipantRole Role { get; set; }
                public string RoleTitle { get; set; }
            }
        }

        /// <summary>
        /// Request class for GetAllOwnedProjects
        /// </summary>
        class GetAllOwnedProjectsRequest : IOperationRequest
        {
            /// <summary>
            /// The request carries no input fields, only the slot for its response.
            /// </summary>
            [RelatedClass("GetOwnedProjs_Resp", "GetOwnedProjsResp")]
            public GetAllOwnedProjectsResponse Response { get; set; }
        }
       
        /// <summary>
        /// Response class for GetAllOwnedProjects
        /// </summary>
        public class GetAllOwnedProjectsResponse
        {
            /// <summary>
            /// Projects starts as an empty list, so a result with no owned projects is an empty
            /// collection rather than null.
            /// </summary>
            public GetAllOwnedProjectsResponse()
            {
                Projects = new List<Project>();
            }

            public ICollection<Project> Projects { get; set; }
        }

        /// <summary>
        /// Request class for Archive operation <see cref="BTSDB.Business.Operation.ArchiveOperation"
        /// </summary>
        class ArchiveRequest : IOperationRequest
        {
            /// <summary>
            /// Outgoing and incoming packages travel in separate collections, each with its own
            /// relationship name. Neither is initialized, so both are null until assigned.
            /// </summary>
            [RelatedClass("ArchiveReq_OP", "OP")]
            public ICollection<OutgoingPackage> OutgoingPackages { get; set; }
            
            [RelatedClass("ArchiveReq_IP", "IP")]
            public ICollection<IncomingPackage> IncomingPackages { get; set; }

            [RelatedClass("ArchiveReq_Resp", "ArchiveResp")]
            public ArchiveResponse Response { get; set; }

            /// <summary>
            /// A plain flag sent with both package collections. It is false unless set.
            /// </summary>
            public bool UnArchive { get; set; }
        }

        /// <summary>
        /// Response class for archive operation
        /// </summary>
        public class ArchiveResponse 
        {
            /// <summary>
            /// The response has no constructor, so both package collections are null until they are
            /// filled.
            /// </summary>
            [RelatedClass("ArchiveResp_OP", "OP")]
            public ICollection<OutgoingPackage> OutgoingPackages { get; set; }
            [RelatedClass("ArchiveResp_IP", "IP")]
            public ICollection<IncomingPackage> IncomingPackages { get; set; }
        }

        /// <summary>
        /// Request class for CancelExtract operation <see cref="BTSDB.Business.Operation.CancelExtractOperation"
        /// </summary>
        class CancelExtractRequest : IOperationRequest
        {
            /// <summary>
            /// Carries only two identifiers and has no Response property, unlike most requests
            /// here.
            /// </summary>
            public Guid PackageId { get; set; }
            public Guid FileId { get; set; }
        }

        /// <summary>
        /// Request class for CheckOrgDb operation <see cref="CheckOrgDbOperation"/>.
        /// </summary>
        class CheckOrgDbRequest : IOperationRequest
        {
            /// <summary>
            /// DataLocationGuid is nullable, so the request can leave the location out (null)
            /// instead of sending a Guid.
            /// </summary>
            public Guid UltimateReferenceId { get; set; }
            public string UltimateSiteId { get; set; }
            public Guid? DataLocationGuid { get; set; }

            /// <summary>
            /// The second argument names the response type CheckOrgDbResponse, which has no
            /// EcClassName constant.
            /// </summary>
            [RelatedClass("CheckOrgDb_Resp", "CheckOrgDbResp")]
            public CheckOrgDbResponse Response { get; set; }
        }
        
        /// <summary>
        /// Response class for <see cref="CheckOrgDbOperation"/>.
        /// </summary>
        class CheckOrgDbResponse
        {
            /// <summary>
            /// AccessibleDbLocations starts empty, so it is never null after construction.
            /// </summary>
            public CheckOrgDbResponse()
            {
                AccessibleDbLocations = new List<GuidBox>();
            }
            
            /// <summary>
            /// Exists and AccessibleDbLocations are separate results; a caller reads both rather
            /// than inferring one from the other.
            /// </summary>
            public bool Exists { get; set; }
            public ICollection<GuidBox> AccessibleDbLocations { get; set; }
        }

        /// <summary>
        /// Request class for CheckOrgHasPrj server operation, <see cref="CheckOrgHasPrjOperation"/>.
        /// </summary>
        class CheckOrgHasPrjRequest : IOperationRequest
        {
            /// <summary>
            /// Same identifying pair as CheckOrgDbRequest, plus OrganizationName.
            /// </summary>
            public Guid UltimateReferenceId { get; set; }
            public string UltimateSiteId { get; set; }
            public string OrganizationName { get; set; }

            [RelatedClass("CheckOrgHasPrj_Resp", "CheckOrgHasPrjResp")]
            public CheckOrgHasPrjResponse Response { get; set; }
        }
        
        /// <summary>
        /// Response class for <see cref="CheckOrgHasPrjOperation"/>.
        /// </summary>
        class CheckOrgHasPrjResponse
        { 
            public bool Exists { get; set; }
        }

        /// <summary>
        /// Request class for CheckUserDb server operation <see cref="CheckUserDbOperation"/>.
        /// </summary>
        class CheckUserDbRequest : IOperationRequest
        {
            /// <summary>
            /// Nullable like CheckOrgDbRequest.DataLocationGuid, so it may be omitted.
            /// </summary>
            public Guid? DataLocationGuid { get; set; }

            /// <summary>
            /// This is the only RelatedClass use in the file with four arguments. It also passes
            /// default(Direction), which is the enum's zero value, and true.
            /// </summary>
            [RelatedClass("CheckUserDb_Resp", "CheckUserDbResp", default(Direction), true)]
            public CheckUserDbResponse Response { get; set; }
        }

        /// <summary>
        /// Response class for <see cref="CheckUserDbOperation"/>.
        /// </summary>
        public class CheckUserDbResponse
        {
            public bool Exists { get; set; }
        }

        /// <summary>
        /// Request class for <see cref="CreateProjectParticipantsOperation"/>
        /// </summary>
        internal class CreateProjectParticipantsRequest : IOperationRequest
        {
            /// <summary>
            /// The name ends in "Projparticipants"; the response constant adds "Resp" to it.
            /// </summary>
            internal const string EcClassName = "CreateProjParticipants";

            public CreateProjectParticipantsRequest()
            {
                // Requests starts empty, and SendNotifications applies to the whole batch.
                Requests = new List<DTO>();
            }
            
            public bool SendNotifications { get; set; }
            public ICollection<DTO> Requests { get; set; }

            [RelatedClass("CreateProjParticipants_Resp", "CreateProjParticipantsResp")]
            public CreateProjectParticipantsResponse Response { get; set; }

            public class DTO
            {
                /// <summary>
                /// This Id is an int supplied by the sender, unlike the Guid ids on the other
                /// participant DTOs. The response echoes the whole entry through its Request
                /// property.
                /// </summary>
                public int Id { get; set; }
                public string Email { get; set; }
                public bool CanIssue { get; set; }
                public bool CanReview { get; set; }
                public bool CanReceive { get; set; }
                public ProjectParticipantRole Role { get; set; }
                public string RoleTitle { get; set; }
            }
        }

        /// <summary>
        /// Response class for <see cref="CreateProjectParticipantsOperation"/>
        /// </summary>
        internal class CreateProjectParticipantsResponse
        {
            /// <summary>
            /// Matches the second argument of RelatedClass on
            /// CreateProjectParticipantsRequest.Response.
            /// </summary>
            internal const string EcClassName = "CreateProjParticipantsResp";

            public CreateProjectParticipantsResponse()
            {
                // Responses starts empty, so a request with no entries gets an empty collection
                // back.
                Responses = new List<DTO>();
            }
            
            public ICollection<DTO> Responses { get; set; }

            public class DTO
            {
                /// <summary>
                /// Each result holds the request entry it answers. ProjectParticipant carries the
                /// created participant's Guid Id and settings, and Error holds failure text.
                /// </summary>
                public CreateProjectParticipantsRequest.DTO Request { get; set; }
                public ProjectParticipantClass ProjectParticipant { get; set; }
                public string Error { get; set; }

                public class ProjectParticipantClass
                {
                    /// <summary>
                    /// Uses a Guid Id, in contrast to the int Id on the request DTO.
                    /// </summary>
                    public Guid Id { get; set; }
                    public bool CanIssue { get; set; }
                    public bool CanReview { get; set; }
                    public bool CanReceive { get; set; }
                    public ProjectParticipantRole Role { get; set; }
                    public string RoleTitle { get; set; }
                }
            }
        }

        /// <summary>
        /// DTO class used by CreateProjectParticipantsOperation in normal code.
        /// </summary>
        public class ProjectParticipantToCreate
        {
            /// <summary>
            /// Has the same fields as CreateProjectParticipantsRequest.DTO except the int Id.
            /// </summary>
            public string Email { get; set; }
            public bool CanIssue { get; set; }
            public bool CanReview { get; set; }
            public bool CanReceive { get; set; }
            public ProjectParticipantRole Role { get; set; }
            public string RoleTitle { get; set; }
        }

        /// <summary>
        /// DTO structure out data for CreateProjectParticipantsOperation
        /// </summary>
        public struct CreateProjectParticipantsOut
        {
            /// <summary>
            /// Because this is a struct, assignment copies it, and
            /// default(CreateProjectParticipantsOut) has both properties null. Error here is an
            /// Error object, not the string used in the other result DTOs.
            /// </summary>
            public ProjectParticipant ProjectParticipant { get; set; }
            public Error Error { get; set; }
        }

        /// <summary>
        /// EnableInstantInviteNotificationsResponse 
        /// </summary>
        public class EnableInstantInviteNotificationsResponse
        {
            /// <summary>
            /// Enabled is the single result value returned by the operation.
            /// </summary>
            public bool Enabled { get; set; }
        }

        /// <summary>
        /// EnableInstantInviteNotificationsRequest
        /// </summary>
        class EnableInstantInviteNotificationsRequest : IOperationRequest
        {
            /// <summary>
            /// The pair names an email and the desired on/off state.
            /// </summary>
            public string Email { get; set; }
            public bool Enable { get; set; }

            /// <summary>
            /// The second argument names EnableInstantInviteNotificationsResponse, which has no
            /// EcClassName constant.
            /// </summary>
            [RelatedClass("EnableInstantInviteNotifications_Resp", "EnableInstantInviteNotificationsResp")]
            public EnableInstantInviteNotificationsResponse Response { get; set; }
        }

        /// <summary>
        /// Request class for ForwardIncomingRfi server operation <see cref="ForwardIncomingRfiOperation" />
        /// </summary>
        class ForwardIncomingRfiRequest : IOperationRequest
        {
            /// <summary>
            /// Matches the prefix of both RelatedClass names below.
            /// </summary>
            internal const string EcClassName = "ForwardIncomingRfi";

            /// <summary>
            /// The input is one IncomingRFI, attached under the relationship target "IncRfi".
            /// </summary>
            [RelatedClass("ForwardIncomingRfi_IncRfi", "IncRfi")]
            public IncomingRFI IncomingPackageRfi { get; set; }

            [RelatedClass("ForwardIncomingRfi_Resp", "ForwardIncomingRfiResp")]
            public ForwardIncomingRfiResponse Response { get; set; }
        }

        /// <summary>
        /// Response class for ForwardIncomingRfi request
        /// </summary>
        class ForwardIncomingRfiResponse
        {
            internal const string EcClassName = "ForwardIncomingRfiResp";

            /// <summary>
            /// The result is one OutgoingRFI, attached under "OutRFI".
            /// </summary>
            [RelatedClass("ForwardIncomingRfiResp_OutRFI", "OutRFI")]
            public OutgoingRFI OutgoingPackageRfi { get; set; }
        }

        /// <summary>
        /// Request class for CanUserCheckOutRepository server operation
        /// see also: <see cref="CheckRepositoryOperation" />
        /// </summary>
        class CheckRepositoryRequest : IOperationRequest
        {
            [RelatedClass("CheckRepository_Resp", "CheckRepositoryResp")]
            public CheckRepositoryResponse Response { get; set; }

            /// <summary>
            /// The only input is a single Guid key.
            /// </summary>
            public Guid Key { get; set; }
        }

        /// <summary>
        /// Response class for CheckRepository client operation
        /// </summary>
        class CheckRepositoryResponse
        {
            public bool Exists { get; set; }
        }

        /// <summary>
        /// See GetLinkedProjectSettingsOperation
        /// </summary>
        public class GetLinkedProjectSettingsRequest : IOperationRequest
        {
            /// <summary>
            /// The wire name matches the class name without its "Request" suffix.
            /// </summary>
            internal const string EcClassName = "GetLinkedProjectSettings";

            /// <summary>
            /// The project link to query is sent as a related ProjectLink under the target
            /// "ProjLnkProj".
            /// </summary>
            [RelatedClass("GetLinkedProjectSettings_ProjLnkProj", "ProjLnkProj")]
            public ProjectLink ProjectLink { get; set; }

            [RelatedClass("GetLinkedProjectSettings_Resp", "GetLinkedProjectSettingsResp")]
            public GetLinkedProjectSettingsResponse Response { get; set; }
        }
        
        /// <summary>
        /// The response constant matches the second argument of RelatedClass on
        /// GetLinkedProjectSettingsRequest.Response.
        /// </summary>
        public class GetLinkedProjectSettingsResponse
        {
            internal const string EcClassName = "GetLinkedProjectSettingsResp";

            /// <summary>
            /// Only PurposeTemplates and ItemAttributeTemplatesSets are created here.
            /// Classifications stays null until assigned.
            /// </summary>
            public GetLinkedProjectSettingsResponse()
            {
                PurposeTemplates = new List<PurposeTemplate>();
                ItemAttributeTemplatesSets = new List<ItemAttributeTemplatesSet>();
            }

            public ICollection<Project.Classification> Classifications { get; set; }
            public bool IsClassificationRequired { get; set; }
            public ICollection<PurposeTemplate> PurposeTemplates { get; set; }
            public ICollection<ItemAttributeTemplatesSet> ItemAttributeTemplatesSets { get; set; }

            /// <summary>
            /// One purpose template, with its allowed responses and two requirement flags.
            /// </summary>
            public class PurposeTemplate
            {
                public PurposeTemplate()
                {
                    // Responses starts empty so responses can be added without a null check.
                    Responses = new List<Response>();
                }

                public string Name { get; set; }
                public bool IsAcknowledgeRequired { get; set; }
                public bool IsResponseRequired { get; set; }
                public int SequenceNumber { get; set; }
                public ICollection<Response> Responses { get; set; }

                /// <summary>
                /// Inside PurposeTemplate, the name Response refers to this nested class.
                /// </summary>
                public class Response
                {
                    public string Name { get; set; }
                    public ResponseType Type { get; set; }
                    public int SequenceNumber { get; set; }
                }
            }

            public class ItemAttributeTemplatesSet
            {
                public ItemAttributeTemplatesSet()
                {
                    ItemAttributeTemplates = new List<ItemAttributeTemplate>();
                }

                /// <summary>
                /// The name of the set.
                /// </summary>
                public string Name { get; set; }

                /// <summary>
                /// The sequence number for sorting of itemattribute templatessets.
                /// </summary>
                public int SequenceNumber { get; set; }

                /// <summary>
                /// Set in the constructor to an empty list.
                /// </summary>
                public ICollection<ItemAttributeTemplate> ItemAttributeTemplates { get; set; }

                public class ItemAttributeTemplate
                {
                    /// <summary>
                    /// Both lists start empty, so an attribute template with no attributes or
                    /// predefined values has empty collections.
                    /// </summary>
                    public ItemAttributeTemplate()
                    {
                        Attributes = new List<Attribute>();
                        PredefinedValues = new List<PredefinedValue>();
                    }

                    public string Name { get; set; }
                    /// <summary>
                    /// Both the template and each of its Attributes carry their own
                    /// AttributeDataType.
                    /// </summary>
                    public AttributeDataType DataType { get; set; }
                    public int SequenceNumber { get; set; }
                    public ICollection<PredefinedValue> PredefinedValues { get; set; }
                    public bool IsValueRequired { get; set; }
                    /// <summary>
                    /// A FileSystemAttributeType is stored next to DataType for each template.
                    /// </summary>
                    public FileSystemAttributeType FileSystemAttributeType { get; set; }
                    public ICollection<Attribute> Attributes { get; set; }

                    public class Attribute
                    {
                        /// <summary>
                        /// Each attribute carries its value as a string, together with its
                        /// AttributeDataType.
                        /// </summary>
                        public string Name { get; set; }
                        public AttributeDataType DataType { get; set; }
                        public string Value { get; set; }
                    }
                }
            }
        }

        /// <summary>
        /// See GetSettingsBlobUriOperation
        /// </summary>
        internal class GetSettingsBlobUriRequest : IOperationRequest
        {
            /// <summary>
            /// The wire name ("GetExternalSystemSettingsBlob") differs from the .NET class name, so
            /// it must be kept exactly as written.
            /// </summary>
            internal const string EcClassName = "GetExternalSystemSettingsBlob";

            /// <summary>
            /// The setting is looked up by two strings: an external object identifier and a setting
            /// name.
            /// </summary>
            public string ExternalObjectIdentifier { get; set; }
            public string SettingName { get; set; }

            [RelatedClass("GetExternalSystemSettingsBlob_Resp", "GetExternalSystemSettingsBlobResp")]
            public GetSettingsBlobUriResponse Response { get; set; }
        }
        
        internal class GetSettingsBlobUriResponse
        {
            /// <summary>
            /// Matches the second argument of RelatedClass on GetSettingsBlobUriRequest.Response.
            /// </summary>
            internal const string EcClassName = "GetExternalSystemSettingsBlobResp";

            /// <summary>
            /// The blob URI is returned as a plain string, not as a Uri.
            /// </summary>
            public string BlobUri { get; set; }
        }

        /// <summary>
        /// Data object with information about a project link invite.
        /// </summary>
        public class PendingInviteNotification
        {
            /// <summary>
            /// InviteId and NotificationId are strings, not Guids.
            /// </summary>
            public string InviteId { get; set; }
            public string NotificationId { get; set; }
            public string FromEmail { get; set; }
            public string ToEmail { get; set; }
            public string MessageSubject { get; set; }
            public string MessageBody { get; set; }
            /// <summary>
            /// Holds the invite's project link data alongside the message fields.
            /// </summary>
            public GetProjectLinkInviteData_ProjectLinkData Invite { get; set; }
        }

        /// <summary>
        /// Response class for GetSinglePendingInviteNotification server operation
        /// </summary>
        class GetSinglePendingInviteNotificationResponse
        {
            /// <summary>
            /// Holds one PendingInviteNotification.
            /// </summary>
            public PendingInviteNotification PendingInviteNotification { get; set; }
        }

        /// <summary>
        /// Request class for GetSinglePendingInviteNotification server operation
        /// </summary>
        class GetSinglePendingInviteNotificationRequest : IOperationRequest
        {
            /// <summary>
            /// The request sends no input, only the response slot.
            /// </summary>
            [RelatedClass("GetSinglePendingInviteNotification_Resp", "GetSinglePendingInviteNotificationResp")]
            public GetSinglePendingInviteNotificationResponse Response { get; set; }
        }

        /// <summary>
        /// Response class respresponding to each response included in package, used by <see cref="ImportPackageResponsesResponse" />
        /// </summary>
        public class ItemResponse
        {
            /// <summary>
            /// PackageItemId and PackageRecipientId below link this response to a package item and
            /// a recipient by Guid.
            /// </summary>
            public Guid Id { get; set; }
            public string Comment { get; set; }

            /// <summary>
            /// Unlike the other RelatedClass uses, this one attaches a single ItemResponseType to
            /// the ItemResponse.
            /// </summary>
            [RelatedClass("ImportPackageResponsesResp_ItemResponse_ResponseType", "ImportPackageResponsesResp_ItemResponseType")]
            public ItemResponseType ResponseType { get; set; }

            /// <summary>
            /// Attached files use the relationship target "File".
            /// </summary>
            [RelatedClass("ImportPackageResponsesResp_ItemResponse_File", "File")]
            public ICollection<File> Files { get; set; }
            
            /// <summary>
            /// Nullable, so a response without a date keeps null instead of DateTime.MinValue.
            /// </summary>
            public DateTime? CommitedDate { get; set; }

            public Guid PackageItemId { get; set; }

            public Guid PackageRecipientId { get; set; }
        }

        /// <summary>
        /// Response type dto
        /// </summary>
        public class ItemResponseType
        {
            /// <summary>
            /// Pairs a ResponseType enum value with an Id and a display Name.
            /// </summary>
            public Guid Id { get; set; }
            public ResponseType Type { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Response class for ImportPackageResponses operation
        /// see also: <see cref="BTSDB.Business.Operation.ImportPackageResponsesOperation" />
        /// </summary>
        class ImportPackageResponsesResponse
        {
            /// <summary>
            /// There is no constructor, so Responses is null until assigned.
            /// </summary>
            public ICollection<ItemResponse> Responses { get; set; }
        }
     
        /// <summary>
        /// Request class for ImportPackageResponses server operation <see cref="BTSDB.Business.Operation.ImportPackageResponsesOperation" />
        /// </summary>
        class ImportPackageResponsesRequest : IOperationRequest
        {
            /// <summary>
            /// IsIncoming and TargetPath are sent along with the package id.
            /// </summary>
            public Guid PackageId { get; set; }
            public bool IsIncoming { get; set; }
            public string TargetPath { get; set; }

            /// <summary>
            /// The second argument names ImportPackageResponsesResponse, which has no EcClassName
            /// constant.
            /// </summary>
            [RelatedClass("ImportPackageResponses_Resp", "ImportPackageResponsesResp")]
            public ImportPackageResponsesResponse Response { get; set; }
        }

        /// <summary>
        /// Response class for ImportPackageContents operation <see cref="BTSDB.Business.Operation.ImportPackageContentsOperation" />
        /// </summary>
        class ImportPackageContentsResponse
        {
            /// <summary>
            /// There is no constructor, so Items is null until assigned.
            /// </summary>
            public ICollection<PackageItemInfo> Items { get; set; }
        }

        /// <summary>
        /// Response class respresponding to each pakage item included in package, used by <see cref="ImportPackageContentsResponse" />
        /// </summary>
        public class PackageItemInfo
        {
            public Guid Id { get; set; }
            public string Name { get; set; }

            /// <summary>
            /// Each item has at most one related File, under the target "File".
            /// </summary>
            [RelatedClass("ImportPackageContentsResp_PackageItemInfo_File", "File")]
            public File File { get; set; }

            /// <summary>
            /// Has no RelatedClass tag, unlike File above.
            /// </summary>
            public ICollection<ItemAttribute> ItemAttributes { get; set; }
        }
        
        /// <summary>
        /// Response class respresponding ItemAttribute with id and value only used by <see cref="PackageItemInfo" />
        /// </summary>
        public class ItemAttribute
        {
            /// <summary>
            /// Each attribute carries only an Id and a string Value.
            /// </summary>
            public Guid Id { get; set; }
            public string Value { get; set; }
        }
        
        /// <summary>
        /// Request class for ImportPackageContents operation
        /// see also: <see cref="BTSDB.Business.Operation.ImportPackageContentsOperation" />
        /// </summary>
        class ImportPackageContentsRequest : IOperationRequest
        {
            /// <summary>
            /// Same three inputs as ImportPackageResponsesRequest.
            /// </summary>
            public Guid PackageId { get; set; }
            public bool IsIncoming { get; set; }
            public string TargetPath { get; set; }

            /// <summary>
            /// The second argument names ImportPackageContentsResponse, which has no EcClassName
            /// constant.
            /// </summary>
            [RelatedClass("ImportPackageContents_Resp", "ImportPackageContentsResp")]
            public ImportPackageContentsResponse Response { get; set; }
        }

        /// <summary>
        /// Response class for GetRfiAnswerFile server operation <see cref="BTSDB.Business.Operation.GetRfiAnswerFileOperation" />
        /// </summary>
        class GetRfiAnswerFileResponse
        {
            /// <summary>
            /// The answer file comes back as a related File under the target "File".
            /// </summary>
            [RelatedClass("GetRfiAnswerFileResp_File", "File")]
            public File File { get; set; }
        }

        /// <summary>
        /// Request class for GetRfiAnswerFile server operation, <see cref="BTSDB.Business.Operation.GetRfiAnswerFileOperation" />
        /// </summary>
        class GetRfiAnswerFileRequest : IOperationRequest
        {
            /// <summary>
            /// The only input is the id of the file.
            /// </summary>
            public Guid FileId { get; set; }

            [RelatedClass("GetRfiAnswerFile_Resp", "GetRfiAnswerFileResp")]
            public GetRfiAnswerFileResponse Response { get; set; }
        }

        /// <summary>
        /// Response class for GetRfiQuestionFile server operation <see cref="BTSDB.Business.Operation.GetRfiQuestionFileOperation" />
        /// </summary>
        class GetRfiQuestionFileResponse
        {
            /// <summary>
            /// Same shape as GetRfiAnswerFileResponse, with its own relationship name.
            /// </summary>
            [RelatedClass("GetRfiQuestionFileResp_File", "File")]
            public File File { get; set; }
        }

        /// <summary>
        /// Request class for GetRfiQuestionFile server operation, <see cref="BTSDB.Business.Operation.GetRfiQuestionFileOperation" />
        /// </summary>
        class GetRfiQuestionFileRequest : IOperationRequest
        {
            /// <summary>
            /// The only input is the id of the file.
            /// </summary>
            public Guid FileId { get; set; }

            [RelatedClass("GetRfiQuestionFile_Resp", "GetRfiQuestionFileResp")]
            public GetRfiQuestionFileResponse Response { get; set; }
        }

        /// <summary>
        /// Response class for GetPackageContentsFile server operation <see cref="BTSDB.Business.Operation.GetPackageContentsFileOperation" />
        /// </summary>
        class GetPackageContentsFileResponse
        {
            /// <summary>
            /// The property is named ContentsFile, but its relationship target is "File".
            /// </summary>
            [RelatedClass("GetPackageContentsFileResp_File", "File")]
            public File ContentsFile { get; set; }
        }

        /// <summary>
        /// Request class for GetPackageContentsFile server operation, <see cref="BTSDB.Business.Operation.GetPackageContentsFileOperation" />
        /// </summary>
        partial class GetPackageContentsFileRequest : IOperationRequest
        {
            /// <summary>
            /// The package is identified by its id together with the IsIncoming flag.
            /// </summary>
            public Guid PackageId { get; set; }
            public bool IsIncoming { get; set; }
        }
    }
}
