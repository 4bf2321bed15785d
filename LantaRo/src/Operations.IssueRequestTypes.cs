/*
 * Defines, inside the partial Operations class, the request and response shapes that the
 * operations exchange. Each request type implements IOperationRequest and carries its inputs two
 * ways: plain properties for scalar values, and properties tagged with RelatedClass that link
 * related objects through a named relationship. Several requests expose a Response property whose
 * type is declared alongside, so results come back on the request object itself. Apart from a few
 * setters that turn sentinel values into null, a ToString, and constructors that pre-create
 * collections, the types only hold data.
 */
using System;
using System.Collections.Generic;
using BRIRIBEX.Model.Enum;
using LantaRo.Objects;
using WSGSharp;

// ReSharper disable once CheckNamespace
namespace LantaRo
{
	public partial class Operations
	{

		private partial class AddAdditionalReviewersRequest : IOperationRequest
		{
			/// <summary>
			/// Every IncomingPackageItemResponse link in this file uses "IPItemResp" as its second
			/// attribute argument; only the first argument changes from one operation to the next.
			/// </summary>
			[RelatedClass("AddAdditionalReviewers_IPItemResp", "IPItemResp")]
			public ICollection<IncomingPackageItemResponse> ItemResponses { get; set; }

			/// <summary>
			/// ResponseDueDate is not nullable, so if it is never set it reads as
			/// DateTime.MinValue; likewise the reminder count defaults to 0.
			/// </summary>
			public DateTime ResponseDueDate { get; set; }
			public int ResponseDueReminderDaysCount { get; set; }

			public string Message { get; set; }
		
			[RelatedClass("AddAdditionalReviewers_ProjParticipant", "ProjParticipant")]
            public ICollection<ProjectParticipant> Participants { get; set; }

			[RelatedClass("AddAdditionalReviewers_Resp", "AddAdditionalReviewersResp")]
			public AddAdditionalReviewersResponse Response { get; set; }


		}
		/// <summary>
		/// Recipients and Responses are separate collections, and nothing here pairs their entries
		/// by position.
		/// </summary>
		public sealed class AddAdditionalReviewersResponse
		{
			public ICollection<AARRecipient> Recipients { get; set; }
			public ICollection<AARResponse> Responses { get; set; }
		}

		/// <summary>
		/// Every OutgoingPackage link in this file uses "OP" as its second attribute argument.
		/// </summary>
		private class AddExtractedFilesToPackageRequest : IOperationRequest
		{
			[RelatedClass("AddExtractedFilesToPackage_OP", "OP")]
			public OutgoingPackage Package { get; set; }

			[RelatedClass("AddExtractedFilesToPackage_File", "File")]
			public File CompressedFile { get; set; }

			[RelatedClass("AddExtractedFilesToPackage_OPFld", "OPFld")]
			public OutgoingPackageFolder Folder { get; set; }


		}

		/// <summary>
		/// Carries the same package and compressed file as AddExtractedFilesToPackageRequest, plus
		/// a user email and an optional cutoff date, and returns the extractor statuses through
		/// Response.
		/// </summary>
		private class CheckAddedExtractedFilesToPackageRequest : IOperationRequest
		{
			[RelatedClass("CheckAddedExtractedFilesToPackage_OP", "OP")]
			public OutgoingPackage Package { get; set; }

			[RelatedClass("CheckAddedExtractedFilesToPackage_File", "File")]
			public File CompressedFile { get; set; }

			public string UserEmail { get; set; }
			/// <summary>
			/// A null AfterDate leaves the cutoff unset; a value can be passed only when a cutoff
			/// is wanted.
			/// </summary>
			public DateTime? AfterDate { get; set; }

			[RelatedClass("CheckAddedExtractedFilesToPackage_Resp", "CheckAddedExtractedFilesToPackageResp")]
			public CheckAddedExtractedFilesToPackageResponse Response { get; set; }


		}

		public class CheckAddedExtractedFilesToPackageResponse
		{
			public class Info
			{
				public ExtractorStatus Status { get; set; }
				public string Message { get; set; }
				/// <summary>
				/// TimeStamp is a DateTimeOffset and keeps its UTC offset, while ErrorProcessed is
				/// a plain nullable DateTime that carries no offset.
				/// </summary>
				public DateTimeOffset TimeStamp { get; set; }
				public string LogErrorId { get; set; }
				public DateTime? ErrorProcessed { get; set; }
			}

			public ICollection<Info> Statuses { get; set; }


		}

		/// <summary>
		/// CompressOperation carries only the package, the compression type and an optional task
		/// id; CompressSubmitOperation adds the outcome fields: Success, ResultBlobUri and
		/// LogErrorId.
		/// </summary>
		private class CompressOperation : IOperationRequest
		{
			[RelatedClass("Compress_OP", "OP")]
			public OutgoingPackage Package { get; set; }
			public CompressType CompressType { get; set; }
			public Guid? TaskId { get; set; }


		}
		private class CompressSubmitOperation : IOperationRequest
		{
			[RelatedClass("CompressSubmit_OP", "OP")]
			public OutgoingPackage Package { get; set; }
			public CompressType CompressType { get; set; }
			public bool Success { get; set; }
			public string ResultBlobUri { get; set; }
			public Guid? TaskId { get; set; }
			public string LogErrorId { get; set; }

		}
		/// <summary>
		/// Identifies both projects by raw Guid rather than through a RelatedClass link, so no
		/// object graph is attached to this request.
		/// </summary>
		private class CopyProjectCoverLetterTemplatesOperation : IOperationRequest
		{
			public Guid SourceProjectId { get; set; }
			public Guid DestProjectId { get; set; }

		}
		/// <summary>
		/// DisableProjectOperation and EnableProjectOperation have the same shape and link the
		/// project under the same "Proj" name; only the type and the relationship prefix tell them
		/// apart.
		/// </summary>
		private class DisableProjectOperation : IOperationRequest
		{
			[RelatedClass("DisableProject_Proj", "Proj")]
			public Project Project { get; set; }

		}
		private class EnableProjectOperation : IOperationRequest
		{
			[RelatedClass("EnableProject_Proj", "Proj")]
			public Project Project { get; set; }

		}


		/// <summary>
		/// Not a request, so it does not implement IOperationRequest; it holds only the generated
		/// file returned by GenerateAttributeTemplateXlsRequest.
		/// </summary>
		private class GenerateAttributeTemplateXlsResponse
		{
			[RelatedClass("GenerateAttributeTemplateXlsResp_File", "File")]
			public File File { get; set; }


		}

		private class GenerateAttributeTemplateXlsRequest : IOperationRequest
		{
			[RelatedClass("GenerateAttributeTemplateXls_Resp", "GenerateAttributeTemplateXlsResp")]
			public GenerateAttributeTemplateXlsResponse Response { get; set; }

			[RelatedClass("GenerateAttributeTemplateXls_Proj", "Proj")]
			public Project Project { get; set; }
			[RelatedClass("GenerateAttributeTemplateXls_OP", "OP")]
			public OutgoingPackage Package { get; set; }
			/// <summary>
			/// AttributeTemplateIndex is a plain int with no range check here, so it defaults to 0
			/// when unset.
			/// </summary>
			public int AttributeTemplateIndex { get; set; }


		}



		private class GenerateCoverLetterOperation : IOperationRequest
		{
			[RelatedClass("GenerateCoverLetter_OP", "OP")]
			public OutgoingPackage Package { get; set; }

		}

		public class GenerateNotificationOperationResponse
		{
			public string From { get; set; }
			public string Author { get; set; }
			public string Subject { get; set; }
			public string Body { get; set; }

			/// <summary>
			/// A null part prints as an empty string and Body is left out. For example, From "a"
			/// with the others null gives "From: a; Author: ; Subject: ;".
			/// </summary>
			public override string ToString() => $"From: {From ?? string.Empty}; Author: {Author ?? string.Empty}; Subject: {Subject ?? string.Empty};";
		}

		/// <summary>
		/// All ids are non-nullable Guids, so an id that is never set reads as Guid.Empty rather
		/// than null.
		/// </summary>
		public class GenerateNotificationTicket
		{
			public NotificationType NotificationType { get; set; }
			public Guid Package { get; set; }
			public Guid Participant { get; set; }
			public Guid Answer { get; set; }
			public Guid AdvResponse { get; set; }
			public string Comment { get; set; }
		}

		/// <summary>
		/// Can hold the ticket both as an encrypted string and as a GenerateNotificationTicket
		/// object; nothing in this type requires that either one is set.
		/// </summary>
		private class GenerateNotificationOperationRequest : IOperationRequest
		{
			[RelatedClass("GenerateNotification_Resp", "GenerateNotificationResp")]
			public GenerateNotificationOperationResponse Response { get; set; }

			public string EncryptedTicket { get; set; }
			public GenerateNotificationTicket Ticket { get; set; }
		}

		private class GetDefaultNotificationSettingOperationRequest : IOperationRequest
		{
			[RelatedClass("GetDefaultNotificationSetting_Resp", "GetDefaultNotificationSettingResp")]
			public GetDefaultNotificationSettingOperationResponse Response { get; set; }

			public NotificationType NotificationType { get; set; }
		}

		private class GetDefaultNotificationSettingOperationResponse
		{
			[RelatedClass("GetDefaultNotificationSettingResp_NotifSetting", "NotifSetting")]
			public NotificationSetting NotificationSetting { get; set; }
		}

		/// <summary>
		/// Uses public fields rather than properties, as CountInfo does.
		/// </summary>
		public class ParticipantInfo
		{
			public Guid ProjectLinkId;
			public string PersonName;
			public string PersonSurname;
			public string PersonEmail;
			public string PersonRoleTitle;
			public bool CanReceive;
			public bool CanIssue;
			public bool CanReview;
		}

		private class GetParticipantsResponse
		{
			public ICollection<ParticipantInfo> Participants { get; set; }
		}
		private class GetParticipantsRequest : IOperationRequest
		{
			[RelatedClass("GetLinkedParticipants_Proj", "Proj")]
			public Project Project { get; set; }

			[RelatedClass("GetLinkedParticipants_ProjLnkProj", "ProjLnkProj")]
			public ProjectLink ProjectLink { get; set; }

			[RelatedClass("GetLinkedParticipants_Resp", "GetLinkedParticipantsResp")]
			public GetParticipantsResponse Response { get; set; }
		}

		/// <summary>
		/// Pairs a project link id with an integer count; GetParticipantsCountResponse returns one
		/// entry per item in its collection.
		/// </summary>
		public class CountInfo
		{
			public Guid ProjectLinkId;
			public int Count;
		}
		private class GetParticipantsCountResponse
		{
			public ICollection<CountInfo> ParticipantsCountInfo { get; set; }
		}

		private class GetParticipantsCountRequest : IOperationRequest
		{
			[RelatedClass("GetLinkedParticipantsCount_Proj", "Proj")]
			public Project Project { get; set; }

			[RelatedClass("GetLinkedParticipantsCount_Resp", "GetLinkedParticipantsCountResp")]
			public GetParticipantsCountResponse Response { get; set; }
		}


		public class GetPosibleAdditionalReviewers_ParticipantInfo
		{
            public Guid ProjectParticipantId { get; set; }
			public string PersonName { get; set; }
			public string PersonSurname { get; set; }
			public string PersonEmail { get; set; }
			public string PersonRoleTitle { get; set; }
	        public bool CanActAsAdditionReviewer { get; set; }
        }

		private class GetPosibleAdditionalReviewersResponse
		{
			/// <summary>
			/// This value is the same string that the RelatedClass attribute on
			/// GetPosibleAdditionalReviewersRequest.Response names as its related class; if one
			/// changes without the other, they no longer match.
			/// </summary>
			internal const string EcClassName = "GetPosibleAdditionalReviewersResp";
			public ICollection<GetPosibleAdditionalReviewers_ParticipantInfo> Participants { get; set; }
		}

		private class GetPosibleAdditionalReviewersRequest : IOperationRequest
		{
			/// <summary>
			/// This value is the prefix of the relationship names used by this request's
			/// attributes, such as "GetPosibleAdditionalReviewers_Resp".
			/// </summary>
			internal const string EcClassName = "GetPosibleAdditionalReviewers";

			[RelatedClass("GetPosibleAdditionalReviewers_IPItemResps", "IPItemResp")]
			public ICollection<IncomingPackageItemResponse> ItemResponses { get; set; }

			[RelatedClass("GetPosibleAdditionalReviewers_Resp", "GetPosibleAdditionalReviewersResp")]
			public GetPosibleAdditionalReviewersResponse Response { get; set; }
		}

		public class PersonInfo
		{
			/// <summary>
			/// Backing fields exist only so the setters can fold sentinel values (Guid.Empty, role 0)
			/// into null.
			/// </summary>
			private Guid? m_projectLink;
			private ProjectParticipantRole? m_personRole;
			public Guid? ProjectLinkId
			{
				get { return m_projectLink; }
				// Setting Guid.Empty stores null, so a caller that assigns new Guid() reads back
				// null. LinkInviteId has no such setter and keeps Guid.Empty as given.
				set { m_projectLink = value == Guid.Empty ? null : value; }
			}
			public string ProjectLinkName { get; set; }
			public string ProjectLinkCompanyName { get; set; }
			public Guid? LinkInviteId { get; set; }
			public string PersonName { get; set; }
			public string PersonSurname { get; set; }
			public string PersonEmail { get; set; }
			public string PersonRoleTitle { get; set; }

			public ProjectParticipantRole? PersonRole
			{
				get { return m_personRole; }
				// A role of 0 (any role) is stored as null, so a person set to it reads back with no
				// role, and a null check is the only test needed for "no specific role".
				set { m_personRole = value == 0 ? null : value; }
			}

			/// <summary>
			/// Plain auto-property; unlike ProjectLinkId and PersonRole, its value is stored
			/// unchanged.
			/// </summary>
			public bool IsInternal { get; set; }
		}

		private class GetPosibleRecipientsResponse
		{
			public ICollection<PersonInfo> Recipients { get; set; }
		}
		private class GetPosibleRecipientsRequest : IOperationRequest
		{
			[RelatedClass("GetPosibleRecipients_Proj", "Proj")]
			public Project Project { get; set; }
			public string Pattern { get; set; }

			[RelatedClass("GetPosibleRecipients_Resp", "GetPosibleRecipientsResp")]
			public GetPosibleRecipientsResponse Response { get; set; }
			/// <summary>
			/// IncludeMyself defaults to false when the caller does not set it.
			/// </summary>
			public bool IncludeMyself { get; set; }
		}

		private class InitiateLinkProjectsResponse
		{
			[RelatedClass("InitiateLinkProjectsResp_ProjLnkProjOInv", "ProjLnkProjOInv")]
			public ProjectLinkOrInvite ProjectLink { get; set; }
			public string TransactionId { get; set; }


		}
		/// <summary>
		/// Identifies recipients by a single email string, not by a collection, and takes the
		/// subject and body of the message as plain text.
		/// </summary>
		private class InitiateLinkProjectsRequest : IOperationRequest
		{
			public string LinkRequestRecipientsEmail { get; set; }

			public string MessageSubject { get; set; }
			public string MessageBody { get; set; }

			[RelatedClass("InitiateLinkProjects_Resp", "InitiateLinkProjectsResp")]
			public InitiateLinkProjectsResponse Response { get; set; }
		}

		private class ProcessExternalFilesOperation : IOperationRequest
		{
			[RelatedClass("ProcessExternalFiles_OP", "OP")]
			public OutgoingPackage Package { get; set; }
			public ICollection<ExternalFileMapping> NewFileIds { get; set; }

		}

		/// <summary>
		/// Maps a package item to a file id and lists the ids that reference it;
		/// ProcessExternalFilesOperation carries a collection of these mappings.
		/// </summary>
		public class ExternalFileMapping
		{
			public ExternalFileMapping()
			{
				// Starting with an empty list lets AddReferenceOf be called straight after
				// construction. The setter is public, though, so if ReferenceOf is later set to
				// null, AddReferenceOf throws a NullReferenceException.
				ReferenceOf = new List<GuidBox>();
			}

			public Guid PackageItemId { get; set; }
			public Guid FileId { get; set; }
			public ICollection<GuidBox> ReferenceOf { get; set; }

			public void AddReferenceOf(Guid id)
			{
				// Does not check for duplicates, so adding the same id twice leaves two GuidBox
				// entries with that id.
				ReferenceOf.Add(new GuidBox { Id = id });
			}
		}

		/// <summary>
		/// Issue results nest three levels deep: each task holds receipt entities, and each entity
		/// holds recipients. An error context can be attached at both the task level and the
		/// receipt level.
		/// </summary>
		public class TaskInformation
		{
			public IssueTaskType TaskType { get; set; }
			public Guid TaskId { get; set; }
			public IssueTaskState State { get; set; }
			public IssueErrorContext ErrorContext { get; set; }
			public ICollection<IssueReceiptEntity> IssueReceiptEntities { get; set; }

		}

		public class IssueReceiptEntity
		{
			public ICollection<Recipient> Recipients { get; set; }
			public Guid ProjectLinkId { get; set; }
			public IssueReceiptState State { get; set; }
			public IssueErrorContext ErrorContext { get; set; }
		}

		public class Recipient
		{
			public string RecipientEmail { get; set; }
			/// <summary>
			/// Valid and ErrorMessage are independent properties; nothing here clears ErrorMessage
			/// when Valid is true.
			/// </summary>
			public bool Valid { get; set; }
			public string ErrorMessage { get; set; }
		}

		public class IssueErrorContext
		{
			public IssueErrorType ErrorType { get; set; }
			public string ErrorMessage { get; set; }
			public string LogErrorId { get; set; }

			public ICollection<IssueErrorEntity> Entities { get; set; }


		}

		public class IssueErrorEntity
		{
			public string Name { get; set; }
			public string Value { get; set; }


		}

		/// <summary>
		/// Identifies the package by Guid instead of a RelatedClass link. TaskId is non-nullable
		/// here, unlike in the compress and cover-letter operations, and NotifyIssuer can be left
		/// null in addition to true or false.
		/// </summary>
		private class IssueRequest : IOperationRequest
		{
			public Guid PackageId { get; set; }
			public IssueRequestType RequestType { get; set; }
			public Guid TaskId { get; set; }
			public bool Success { get; set; }
			public bool? NotifyIssuer { get; set; }
			public string BlobUri { get; set; }

			[RelatedClass("Issue_Resp", "IssueResp")]
			public IssueResponse Response { get; set; }

		}
		private class IssueResponse
		{
			public ICollection<TaskInformation> Tasks;

			/// <summary>
			/// Tasks is a public field created as an empty list, so a new response enumerates as
			/// empty, not null, until something reassigns it.
			/// </summary>
			public IssueResponse()
			{
				Tasks = new List<TaskInformation>();
			}


		}


		private class LinkProjectsInvitationRespondRequest : IOperationRequest
		{
		    public LinkProjectsInvitationRespondRequest()
		    {
		        // Projects starts as an empty list so entries can be added without a null check;
		        // like ReferenceOf, it can still be replaced through its public setter.
		        Projects = new List<ProjectInfo>();
		    }


			public string BentleyConnectKey { get; set; }
			public Guid InvitationId { get; set; }
			public InvitationResponseType ResponseType { get; set; }

            public class ProjectInfo
            {
                public string BentleyConnectKey { get; set; }

            }

            public IList<ProjectInfo> Projects { get; set; }

			[RelatedClass("LinkProjectsInvitationRespond_Resp", "LinkProjectsInvitationRespondResp")]
			public LinkProjectsInvitationRespondResponse Response { get; set; }


		}

		private class LinkProjectsInvitationRespondResponse
		{
			[RelatedClass("LinkProjectsInvitationRespondResp_ProjLnkProj", "ProjLnkProj")]
			public IList<ProjectLink> ProjectLinks { get; set; }

		}

		private class RecallRequest : IOperationRequest
		{
			/// <summary>
			/// Direction.Backward: the package is the source of the relationship to this request;
			/// the other relations here use the default direction.
			/// </summary>
			[RelatedClass("OP_Recall", "OP", Direction = Direction.Backward)]
			public OutgoingPackage Package { get; set; }

			[RelatedClass("Recall_Resp", "RecallResponse")]
			public RecallResponse Response { get; set; }

			public string Comment { get; set; }
		}

		public class RecallResponse
		{
			public string Recaller { get; set; }
			public DateTime? RecallDate { get; set; }
		}

		private class RejectRequest : IOperationRequest
		{
			/// <summary>
			/// Uses Direction.Backward like the recall request, so the incoming package is linked as
			/// the source of the relationship.
			/// </summary>
			[RelatedClass("IP_RejectIP", "IP", Direction = Direction.Backward)]
			public IncomingPackage Package { get; set; }

			public string Comment { get; set; }


		}

		/// <summary>
		/// Like SendForReviewOperation, this request refers to the package only by Guid and
		/// attaches no related objects.
		/// </summary>
		private class RejectReviewOperation : IOperationRequest
		{
			public Guid PackageId { get; set; }
			public string Comment { get; set; }
		}


		private class SendForReviewOperation : IOperationRequest
		{

			public Guid PackageId { get; set; }
			public Guid ProjectParticipantId { get; set; }

			public string Comment { get; set; }


		}

		/// <summary>
		/// Links exactly one answer object and carries no scalar fields, so all of its input comes
		/// through the relationship.
		/// </summary>
		private class SendQuestionAnswerOperation : IOperationRequest
		{
			[RelatedClass("SendQuestionAnswer_IncRFIQstnRcpntAnswr", "IncRFIQstnRcpntAnswr")]
			public IncomingRfiQuestionRecipientAnswer IncomingRFIQuestionRecipientAnswer { get; set; }


		}

		private class SendQuestionAnswerReactionOperation : IOperationRequest
		{
			[RelatedClass("SendQuestionAnswerReaction_OutRFIQstnAnswr", "OutRFIQstnAnswr")]
			public OutgoingRFIQuestionAnswer OutgoingRFIQuestionAnswer { get; set; }
			public PackageQuestionAnswerReactionType ReactionType { get; set; }
			public string ReactionText { get; set; }


		}

		private class SendResponsesOperationResponse
		{
			[RelatedClass("SendResponsesResp_IPItemResps", "IPItemResp")]
			public ICollection<IncomingPackageItemResponse> Responses { get; set; }


		}
		/// <summary>
		/// Sends the item responses in and receives them back through
		/// SendResponsesOperationResponse; both sides link them under the "IPItemResp" name,
		/// through different relationships.
		/// </summary>
		private class SendResponsesOperation : IOperationRequest
		{
			[RelatedClass("SendResponses_IP", "IP")]
			public IncomingPackage IncomingPackage { get; set; }

			[RelatedClass("SendResponses_IPItemResps", "IPItemResp")]
			public ICollection<IncomingPackageItemResponse> Responses { get; set; }

			[RelatedClass("SendResponses_Resp", "SendResponsesResp")]
			public SendResponsesOperationResponse Response { get; set; }


		}



		/// <summary>
		/// The ordering requests take their items as IEnumerable, so the order in which they are
		/// enumerated is the order handed over.
		/// </summary>
		private class SetPackagePurposeResponsesOrderRequest : IOperationRequest
		{
			[RelatedClass("SetPackagePurposeResponsesOrder_PckgPurpTmplResp", "PckgPurpTmplResp")]
			public IEnumerable<ProjectPurposeResponse> PackagePurposeResponses { get; set; }

			[RelatedClass("SetPackagePurposeResponsesOrder_Resp", "SetPackagePurposeResponsesOrderResp")]
			public SetPackagePurposeResponsesOrderResponse Response { get; set; }


		}

		private class SetPackagePurposeResponsesOrderResponse
		{
			/// <summary>
			/// Uses the same relationship name as the request's PackagePurposeResponses property,
			/// unlike response types such as GetDefaultNotificationSettingOperationResponse, whose
			/// relationship names carry a "Resp_" prefix.
			/// </summary>
			[RelatedClass("SetPackagePurposeResponsesOrder_PckgPurpTmplResp", "PckgPurpTmplResp")]
			public IEnumerable<ProjectPurposeResponse> PackagePurposeResponses { get; set; }


		}

		private class SetPackagePurposeTemplatesOrderResponse
		{
			[RelatedClass("SetPackagePurposeTemplatesOrder_PckgPurpTmpl", "PckgPurpTmpl")]
			public IEnumerable<ProjectPurpose> PackagePurposeTemplates { get; set; }


		}
		private class SetPackagePurposeTemplatesOrderRequest : IOperationRequest
		{
			[RelatedClass("SetPackagePurposeTemplatesOrder_PckgPurpTmpl", "PckgPurpTmpl")]
			public IEnumerable<ProjectPurpose> PackagePurposeTemplates { get; set; }

			[RelatedClass("SetPackagePurposeTemplatesOrder_Resp", "SetPackagePurposeTemplatesOrderResp")]
			public SetPackagePurposeTemplatesOrderResponse Response { get; set; }


		}

		private class SetProjectSetItemAttributeTemplatesOrderRequest : IOperationRequest
		{
			[RelatedClass("SetPackageItemAttributeTemplatesOrder_PckgItemAttrTmpl", "PckgItemAttrTmpl")]
			public IEnumerable<ProjectSetItemAttributeTemplate> PackageItemAttributeTemplates { get; set; }

			[RelatedClass("SetPackageItemAttributeTemplatesOrder_Resp",
				"SetPackageItemAttributeTemplatesOrderResp")]
			public SetProjectSetItemAttributeTemplatesOrderResponse Response { get; set; }


		}



		private class SetProjectSetItemAttributeTemplatesOrderResponse
		{
			[RelatedClass("SetPackageItemAttributeTemplatesOrder_PckgItemAttrTmpl", "PckgItemAttrTmpl")]
			public IEnumerable<ProjectSetItemAttributeTemplate> PackageItemAttributeTemplates { get; set; }


		}
		/// <summary>
		/// Carries the outcome of cover-letter generation for the package: a success flag, a blob
		/// URI, an optional task id, and error details in LogErrorId and ErrorMessage.
		/// </summary>
		private class SubmitCoverLetterOperation : IOperationRequest
		{
			[RelatedClass("SubmitCoverLetter_OP", "OP")]
			public OutgoingPackage Package { get; set; }
			public bool Success { get; set; }
			public string BlobUri { get; set; }
			public Guid? TaskId { get; set; }
			public string LogErrorId { get; set; }
			public string ErrorMessage { get; set; }

		}
	}
}
