/*
 * Wraps a WSGSharp client with typed calls for switching the service on or off, starting and
 * finishing file uploads, and acknowledging an incoming package. Each call builds a request object
 * and passes it to m_client.Create, with one lambda choosing the fields to send and a second
 * choosing what to read back. The main constructor first registers every request and response type
 * with the client under a string name. The second constructor skips that registration. Uploads run
 * in two steps: UploadStart returns transaction ids, URIs and parts, and UploadEnd later closes
 * one transaction by its id through a cached UploadEndOperationClass.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Runtime.Serialization.Json;
using WSGSharp;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
	public partial class Operations
	{
		/// <summary>
		/// Sends IsDisable = true with a null repositoryId, so the call is not tied to a
		/// repository. The read-back projection wraps the whole response, and the result is
		/// discarded, so the method gives no sign of success beyond not throwing.
		/// </summary>
		public void ServiceDisable(string authenticationToken = null)
		{
			// IsDisable is the only field this request sets, and it is the only field the send
			// projection below includes.
			var request = new DisableServiceRequest() { IsDisable = true };
			m_client.Create(
				request,
				x => new { IsDisable = x.IsDisable },
				x => new { x }, repositoryId: null, authenticationToken: authenticationToken, ignoreNullValues: true);
		}

		/// <summary>
		/// Mirrors ServiceDisable exactly except that IsDisable is false. Both methods use the same
		/// DisableServiceRequest type, so enabling is expressed as "disable = false" rather than as
		/// a separate request type.
		/// </summary>
		public void ServiceEnable(string authenticationToken = null)
		{
			var request = new DisableServiceRequest() { IsDisable = false };
			m_client.Create(
				request,
				x => new { IsDisable = x.IsDisable },
				x => new { x }, repositoryId: null, authenticationToken: authenticationToken, ignoreNullValues: true);
		}

/// <summary>
/// The helper is created lazily on first access and then reused for the life of this Operations
/// instance. It shares the same m_client, so it uses whatever type registrations the constructor
/// made.
/// </summary>
public UploadEndOperationClass UploadEndOperation
{
get
{
if (m_uploadEnd == null)
{
m_uploadEnd = new UploadEndOperationClass(m_client);
}
return m_uploadEnd;
}
}

		/// <summary>
		/// Wraps a single UploadEndIn in an array because Execute accepts many. Single(condition)
		/// then picks the output whose UploadTransactionId matches the one sent. It throws
		/// InvalidOperationException if the server returns no matching entry or more than one, so a
		/// result for another transaction is never returned silently.
		/// </summary>
		public File UploadEnd(string repositoryId, string uploadTransactionId, string fileName, string authenticationToken = null)
		{
			Func<UploadEndOperationClass.UploadEndOut, bool> condition = x => 
				(x.UploadTransactionId == uploadTransactionId);
			return UploadEndOperation.Execute(repositoryId, new [] { new UploadEndOperationClass.UploadEndIn() { FileName = fileName, UploadTransactionId = uploadTransactionId } }, authenticationToken).Single(condition).File;
		}

		/// <summary>
		/// Passes a null time span, so UploadStartRequest.UploadTimeSpan stays null and
		/// ignoreNullValues leaves it out of the payload.
		/// </summary>
		public UploadStartOut UploadStart(string repositoryId, string authenticationToken = null)
		{
			return UploadStart(repositoryId, null, authenticationToken);
		}

		/// <summary>
		/// Asks for exactly one file, then unwraps the list with Single. If the response holds zero
		/// transactions or more than one, Single throws instead of returning an arbitrary entry.
		/// </summary>
		public UploadStartOut UploadStart(string repositoryId, TimeSpan? transactionTimeSpan, string authenticationToken = null)
		{
			return UploadStart(repositoryId, 1, transactionTimeSpan, authenticationToken).Single();
		}

		/// <summary>
		/// Core upload start that the two overloads above delegate to. It sends a file count and an
		/// optional time span, then turns each returned transaction into an UploadStartOut.
		/// </summary>
		public ICollection<UploadStartOut> UploadStart(string repositoryId, int uploadedFilesCount, TimeSpan? transactionTimeSpan = null, string authenticationToken = null)
 		{
		// Captured before the server call, so every UploadStartOut in the result carries the same
		// start time, taken from the client clock in UTC.
		var uploadStartTime = DateTime.UtcNow;
		// The optional span is sent as a tick count. For example, 5 minutes becomes 5 × 60 ×
		// 10,000,000 = 3,000,000,000 ticks. A null span stays null and is omitted because
		// ignoreNullValues is true.
		var request = new UploadStartRequest() 
		{ 
			FilesCount = uploadedFilesCount,
			UploadTimeSpan = transactionTimeSpan == null ? (long?)null : transactionTimeSpan.Value.Ticks
	    };
 			// The first projection limits the body to FilesCount and UploadTimeSpan. The second
 			// reads back only Response, whose Transactions list drives the mapping below.
 			var response = m_client.Create(
	request, 
	x => new 
	{
		FilesCount = x.FilesCount,
		UploadTimeSpan = x.UploadTimeSpan
	}, 
	x => new { Response = x.Response }, repositoryId: repositoryId, authenticationToken: authenticationToken, ignoreNullValues: true);
 		// Maps each transaction's id, Uri and Threshold directly. Each raw part is wrapped in an
 		// UploadPart, and ToList materialises both the parts and the outer list, so the caller
 		// gets a concrete collection.
 		return response.Response.Transactions.Select(x => new UploadStartOut() { UploadTransactionId = x.TransactionId, UploadUri = x.Uri, Threshold = x.Threshold, UploadStartTime = uploadStartTime, Parts = x.Parts.Select(u => new UploadPart(u)).ToList() }).ToList();  	
		}
		/// <summary>
		/// Registers types before any call can use the client, which is why the operations in this
		/// class expect to be built through this constructor. Each RegisterType pairs a type with
		/// an explicit string name.
		/// </summary>
		internal Operations(WSGSharp.Client client)
		{
			m_client = client;
            // Five closed generic AsynchronousOperationRequest types are all registered under the
            // same name, "AsyncOp". They differ only in their inner request type.
            client.RegisterType(typeof(AsynchronousClientExtensions.AsynchronousOperationRequest<Operations.CheckUserDbRequest>), "AsyncOp");
            client.RegisterType(typeof(AsynchronousClientExtensions.AsynchronousOperationRequest<Operations.SaveDraftRequest>), "AsyncOp");
            client.RegisterType(typeof(AsynchronousClientExtensions.AsynchronousOperationRequest<Operations.UploadEndRequest>), "AsyncOp");
            client.RegisterType(typeof(AsynchronousClientExtensions.AsynchronousOperationRequest<Operations.GeneratePackagesInfoXlsRequest>), "AsyncOp");
            client.RegisterType(typeof(AsynchronousClientExtensions.AsynchronousOperationRequest<Operations.SendResponsesOperation>), "AsyncOp");
			
            // From here on, each type gets its own name. The name is often shorter than the class
            // name or different from it: ArchiveRequest becomes "ArchiveReq",
            // SaveFileBindingsRequest becomes "SaveBFs", and RejectRequest becomes "RejectIP".
            // Changing a string changes the name the client holds for that type.
            client.RegisterType(typeof(AcknowledgeIncomingPackageRequest), "AcknowledgeIncomingPackage");
            client.RegisterType(typeof(AddAdditionalReviewersRequest), "AddAdditionalReviewers");
            client.RegisterType(typeof(AddAnswerAdvisorsRequest), "AddAnswerAdvisors");
            client.RegisterType(typeof(AddExtractedFilesToPackageRequest), "AddExtractedFilesToPackage");
            // Where a response type is registered as well, its name is usually the request name
            // with a "Resp" suffix. RecallResponse is an exception and is registered as
            // "RecallResponse".
            client.RegisterType(typeof(ArchiveRequest), "ArchiveReq");
            client.RegisterType(typeof(ArchiveResponse), "ArchiveResp");
            client.RegisterType(typeof(CancelExtractRequest), "CancelExtract");
            client.RegisterType(typeof(CheckAddedExtractedFilesToPackageRequest), "CheckAddedExtractedFilesToPackage");
            client.RegisterType(typeof(CheckDxMRequest), "CheckProjectDxM");
            client.RegisterType(typeof(CheckProjectRequest), "CheckProject");
            client.RegisterType(typeof(CheckRepositoryRequest), "CheckRepository");
            client.RegisterType(typeof(CheckUserDbRequest), "CheckUserDb");
            client.RegisterType(typeof(CheckOrgDbRequest), "CheckOrgDb");
            client.RegisterType(typeof(CheckOrgHasPrjRequest), "CheckOrgHasPrj");
            client.RegisterType(typeof(CompressOperation), "Compress");
            client.RegisterType(typeof(CompressSubmitOperation), "CompressSubmit");
            client.RegisterType(typeof(CreateProjectParticipantsRequest), "CreateProjParticipants");
            client.RegisterType(typeof(CopyForwardedResponsesRequest), "CopyForwardedResponses");
            client.RegisterType(typeof(DisableProjectOperation), "DisableProject");
            client.RegisterType(typeof(DeleteProjectDxmOperation), "DeleteProjectDxM");
            client.RegisterType(typeof(DummyPingRequest), "DummyPing");
            client.RegisterType(typeof(DummyPingResponse), "DummyPingResp");
            client.RegisterType(typeof(DummyTestRequest), "DummyTest");
            client.RegisterType(typeof(DummyTestResponse), "DummyTestResp");
            client.RegisterType(typeof(EnableProjectOperation), "EnableProject");
            client.RegisterType(typeof(ForwardIncomingRfiRequest), "ForwardIncomingRfi");
            client.RegisterType(typeof(GenerateAttributeTemplateXlsRequest), "GenerateAttributeTemplateXls");
            client.RegisterType(typeof(GenerateAttributeTemplateXlsResponse), "GenerateAttributeTemplateXlsResp");
            client.RegisterType(typeof(GenerateCoverLetterOperation), "GenerateCoverLetter");
            client.RegisterType(typeof(GenerateDxMTemplateXlsRequest), "GenerateDxMTemplateXls");
            client.RegisterType(typeof(GenerateDxMTemplateXlsResponse), "GenerateDxMTemplateXlsResp");
            client.RegisterType(typeof(GenerateNotificationOperationRequest), "GenerateNotification");
            client.RegisterType(typeof(GeneratePackagesInfoXlsRequest), "GeneratePackagesInfoXls");
            client.RegisterType(typeof(GetAllExistingProjectRepositoryIdsRequest), "GetAllPrjGuids");
            client.RegisterType(typeof(GetAllExistingProjectRepositoryIdsResponse), "GetAllPrjGuidsResp");
            client.RegisterType(typeof(GetDefaultNotificationSettingOperationRequest), "GetDefaultNotificationSetting");
            client.RegisterType(typeof(GetDraftPackageListRequest), "GetDraftPackageList");
            client.RegisterType(typeof(GetIncomingPackageRequest), "GetIncomingPackage");
            client.RegisterType(typeof(GetIncomingPackageListRequest), "GetIncomingPackageList");
            client.RegisterType(typeof(GetLinkedProjectSettingsRequest), "GetLinkedProjectSettings");
            client.RegisterType(typeof(GetOutgoingPackageRequest), "GetOutgoingPackage");
            client.RegisterType(typeof(GetOutgoingPackageListRequest), "GetOutgoingPackageList");
            client.RegisterType(typeof(GetPackageAuditRequest), "GetPackageAudit");
            client.RegisterType(typeof(GetParticipantsCountRequest), "GetLinkedParticipantsCount");
            client.RegisterType(typeof(GetParticipantsRequest), "GetLinkedParticipants");
            client.RegisterType(typeof(GetPosibleAdditionalReviewersRequest), "GetPosibleAdditionalReviewers");
            client.RegisterType(typeof(GetPosibleAnswerAdvisorsRequest), "GetPosibleAnswerAdvisors");
            client.RegisterType(typeof(GetPosibleRecipientsRequest), "GetPosibleRecipients");
            client.RegisterType(typeof(GetOrCreateProjectByBcKeyOperationRequest), "GetOrCreateProjectByBcKey");
            client.RegisterType(typeof(GetProjectByBcKeyOperationRequest), "GetProjectByBcKey");
            client.RegisterType(typeof(GetRelatedItemsInfoRequest), "GetRelatedItemsInfo");
            client.RegisterType(typeof(GetPackageContentsFileRequest), "GetPackageContentsFile");
            client.RegisterType(typeof(GetPackageContentsFileResponse), "GetPackageContentsFileResp");
            client.RegisterType(typeof(GetSettingsBlobUriRequest), "GetExternalSystemSettingsBlob");
            client.RegisterType(typeof(GetPwDocsResponseStatusRequest), "GetPWDocsResponseStatus");
            client.RegisterType(typeof(GetPwDocsResponseStatusResponse), "GetPWDocsResponseStatusResp");
            client.RegisterType(typeof(GetServerlUrlByProjectRequest), "GetServerUrlByProject");
            client.RegisterType(typeof(ImportPackageContentsRequest), "ImportPackageContents");
            client.RegisterType(typeof(ImportPackageContentsResponse), "ImportPackageContentsResp");
            client.RegisterType(typeof(ImportPackageResponsesRequest), "ImportPackageResponses");
            client.RegisterType(typeof(ImportPackageResponsesResponse), "ImportPackageResponsesResp");
            client.RegisterType(typeof(GetPackageResponsesFileRequest), "GetPackageResponsesFile");
            client.RegisterType(typeof(GetPackageResponsesFileResponse), "GetPackageResponsesFileResp");
            client.RegisterType(typeof(GetProjectLinkInviteDataRequest), "GetProjLinkInviteData");
            client.RegisterType(typeof(GetExistingProjectLinksRequest), "GetProjLinks");
            client.RegisterType(typeof(GetRfiQuestionFileRequest), "GetRfiQuestionFile");
            client.RegisterType(typeof(GetRfiQuestionFileResponse), "GetRfiQuestionFileResp");
            client.RegisterType(typeof(GetRfiAnswerFileRequest), "GetRfiAnswerFile");
            client.RegisterType(typeof(GetRfiAnswerFileResponse), "GetRfiAnswerFileResp");
            client.RegisterType(typeof(InitiateLinkProjectsRequest), "InitiateLinkProjects");
            client.RegisterType(typeof(InitiateLinkProjectsResponse), "InitiateLinkProjectsResp");
            client.RegisterType(typeof(IssueRequest), "Issue");
            client.RegisterType(typeof(LinkProjectsInvitationRespondRequest), "LinkProjectsInvitationRespond");
            client.RegisterType(typeof(ProcessExternalFilesOperation), "ProcessExternalFiles");
            client.RegisterType(typeof(RecallRequest), "Recall");
            // Registered under its full class name, unlike most other response types here.
            client.RegisterType(typeof(RecallResponse), "RecallResponse");
            client.RegisterType(typeof(RejectRequest), "RejectIP");
            client.RegisterType(typeof(RejectReviewOperation), "RejectReview");
            client.RegisterType(typeof(SaveDraftRequest), "SaveThisDraft");
            client.RegisterType(typeof(SaveProjectParticipantsRequest), "SaveProjParticipants");
            client.RegisterType(typeof(SaveQuestionAnswerOperation), "SaveQuestionAnswer");
            client.RegisterType(typeof(SaveFileBindingsRequest), "SaveBFs");
            client.RegisterType(typeof(SaveResponsesOperation), "SaveResponses");
            client.RegisterType(typeof(SaveResponsesOperationResponse), "SaveResponsesResp");
            client.RegisterType(typeof(SaveRfiDraftRequest), "SaveThisRfiDraft");
            client.RegisterType(typeof(SendForReviewOperation), "SendForReview");
            client.RegisterType(typeof(SendQuestionAnswerOperation), "SendQuestionAnswer");
            client.RegisterType(typeof(SendQuestionAnswerReactionOperation), "SendQuestionAnswerReaction");
            client.RegisterType(typeof(SendResponsesOperation), "SendResponses");
            client.RegisterType(typeof(SendResponsesOperationResponse), "SendResponsesResp");
            client.RegisterType(typeof(SetExtractFilesErrorProcessedRequest), "SetExtractFilesErrorProcessed");
            client.RegisterType(typeof(SetPackagePurposeResponsesOrderRequest), "SetPackagePurposeResponsesOrder");
            client.RegisterType(typeof(SetPackagePurposeTemplatesOrderRequest), "SetPackagePurposeTemplatesOrder");
            client.RegisterType(typeof(SetProjectSetItemAttributeTemplatesOrderRequest), "SetPackageItemAttributeTemplatesOrder");
            client.RegisterType(typeof(SetDxMRequest), "SetProjectDxM");
            client.RegisterType(typeof(SubmitCoverLetterOperation), "SubmitCoverLetter");
            client.RegisterType(typeof(UnlockResponsesOperation), "UnlockResponse");
            client.RegisterType(typeof(UnlockResponsesOperationResponse), "UnlockResponseResp");
            client.RegisterType(typeof(RespondServiceCommunicatorRequest), "RespServcComm");
            client.RegisterType(typeof(RespondServiceCommunicatorResponse), "RespServcCommResp");
            client.RegisterType(typeof(JoinExistingLinkRequest), "JoinExistingLink");
            client.RegisterType(typeof(GetSinglePendingInviteNotificationRequest), "GetSinglePendingInviteNotification");
            client.RegisterType(typeof(EnableInstantInviteNotificationsRequest), "EnableInstantInviteNotifications");
            client.RegisterType(typeof(GetAllOwnedProjectsRequest), "GetOwnedProjs");
            // UploadEndRequest and UploadStartRequest are registered here, next to the other plain
            // request types. UploadStart in this class sends an UploadStartRequest through Create.
            client.RegisterType(typeof(UploadEndRequest), "UploadEnd");
			client.RegisterType(typeof(UploadStartRequest), "UploadStart");
            client.RegisterType(typeof(ValidateInviteeEmailRequest), "ValidateInviteeEmail");

		}

		/// <summary>
		/// Sets only the client and registers no types. The second parameter is never read and
		/// serves only to tell this overload apart from the one above.
		/// </summary>
		internal Operations(WSGSharp.Client client, object notUsedParam)
		{
			m_client = client;
		}

		/// <summary>
		/// Builds an IncomingPackage that holds only the id. The explicit generic arguments fix
		/// both projections to Guid, so the call sends just the package id and reads the id back.
		/// The returned value is discarded.
		/// </summary>
		public void AcknowledgeIncomingPackage(string repositoryId, Guid packageId, string authenticationToken = null)
		{
			var request = new AcknowledgeIncomingPackageRequest() { IncomingPackage = new IncomingPackage { Id = packageId } };
            m_client.Create<AcknowledgeIncomingPackageRequest, Guid, Guid>(
                request,
                x => x.IncomingPackage.Id,
                x => x.IncomingPackage.Id, repositoryId: repositoryId, authenticationToken: authenticationToken, ignoreNullValues: true);
		}

	}
}
