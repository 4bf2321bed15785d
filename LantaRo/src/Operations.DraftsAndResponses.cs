/*
 * Wraps remote calls on m_client that save drafts and responses, mark extraction errors processed,
 * answer or cancel service-communicator conversations, check and set DxM matrices, and unlock
 * responses. Each method builds a request object and passes it along with a selector of the fields
 * to send, a selector of the response fields to read back, the repository id and an optional
 * token, with null values ignored. A draft can be saved in one blocking call, or in two steps:
 * SaveDraftBegin returns a process id that SaveDraftTryComplete polls. Each CheckDxM and SetDxM
 * pair differs in whether it copies the lists of problems out.
 */
namespace LantaRo 
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using WSGSharp;
	
	using BRIRIBEX.Model.Enum;
	
	public partial class Operations
	{
		/// <summary>
		/// Blocking save: the fields sent are chosen by BuildInExpression(request), and the
		/// PackageId is read back from the created operation's response.
		/// </summary>
		public System.Guid SaveDraft (string repositoryId, SaveDraftRequest request, string authenticationToken = null)
		{
			var __modelOperation__ = m_client.Create<SaveDraftRequest, System.Guid>(BuildInExpression(request), x => x.Response.PackageId, repositoryId, authenticationToken, ignoreNullValues: true);
			return __modelOperation__.Response.PackageId;
		}

		/// <summary>
		/// Starts the same save without waiting; the Guid returned is a process id for
		/// SaveDraftTryComplete, not a package id.
		/// </summary>
		public System.Guid SaveDraftBegin (string repositoryId, SaveDraftRequest request, string authenticationToken = null)
		{
			return m_client.StartOperationAsynchronously(request, BuildInExpression(request), repositoryId, authenticationToken);
		}

		public bool SaveDraftTryComplete (System.Guid processId, out System.Guid? response, string authenticationToken = null)
		{
			// Cleared first so that a caller always gets null when the operation has not finished.
			response = null;
			var result = m_client.GetAsynchronousOperationResponse<SaveDraftRequest, System.Guid>(processId, x => x.Response.PackageId, authenticationToken);
			// Not finished yet: returns false, so the caller can try again later with the same
			// process id.
			if (!result.Completed)
			{
				return false;
			}
			// The package id is the one the finished operation's response gives.
			response = result.OperationRequest.Response.PackageId;
			return true;
		}

		/// <summary>
		/// Targets the incoming package packageId; only Response is read back, and nothing is
		/// returned to the caller.
		/// </summary>
		public void SaveResponses (string repositoryId, System.Guid packageId, ICollection<ResponseChangeSet> added = null, ICollection<ResponseChangeSet> removed = null, ICollection<ResponseChangeSet> modified = null, ICollection<ForwardedResponseCommitment> forwardedResponses = null, string authenticationToken = null)
		{
			// Added and removed change sets go out as AddedAttachments and RemovedAttachments. Any
			// collection left null is left out of the request.
			m_client.Create(new SaveResponsesOperation {
				IncomingPackage = new IncomingPackage {
					Id = packageId
				},
				AddedAttachments = added,
				RemovedAttachments = removed,
				ModifiedResponses = modified,
				ForwardedResponses = forwardedResponses
			}, x => new { x.IncomingPackage, x.AddedAttachments, x.RemovedAttachments, x.ModifiedResponses, x.ForwardedResponses }, x => new {
				x.Response
			}, repositoryId, authenticationToken, ignoreNullValues: true);
		}

		/// <summary>
		/// Marks the log error logErrorId on outgoing package packageId as processed; no response
		/// field is read.
		/// </summary>
		public void SetExtractFilesErrorProcessed (string repositoryId, System.Guid packageId, string logErrorId, string authenticationToken = null)
		{
			m_client.Create(new SetExtractFilesErrorProcessedRequest {
				Package = new OutgoingPackage {
					Id = packageId
				},
				LogErrorId = logErrorId
			}, x => new { x.Package, x.LogErrorId }, repositoryId, authenticationToken, ignoreNullValues: true);
		}

		/// <summary>
		/// Sends a CheckReact request for the conversation; the x =&gt; x selector reads back the
		/// whole object, which is then discarded.
		/// </summary>
		public void RespondServiceCommunicator (string repositoryId, System.Guid conversationId, string authenticationToken = null)
		{
			m_client.Create(new RespondServiceCommunicatorRequest {
				ConversationId = conversationId,
				RequestType = BRIRIBEX.Model.Enum.ServiceCommunicatorRequestType.CheckReact
			}, x => new { x.ConversationId, x.RequestType }, x => x, repositoryId, authenticationToken, ignoreNullValues: true);
		}

		/// <summary>
		/// Builds the same request as RespondServiceCommunicator, with Cancel in place of
		/// CheckReact.
		/// </summary>
		public void CancelServiceCommunication (string repositoryId, System.Guid conversationId, string authenticationToken = null)
		{
			m_client.Create(new RespondServiceCommunicatorRequest {
				ConversationId = conversationId,
				RequestType = BRIRIBEX.Model.Enum.ServiceCommunicatorRequestType.Cancel
			}, x => new { x.ConversationId, x.RequestType }, x => x, repositoryId, authenticationToken, ignoreNullValues: true);
		}

		/// <summary>
		/// The out lists are filled from the check's response, and the result is the response's
		/// Success flag.
		/// </summary>
		public bool CheckDxM (string repositoryId, System.Guid dxmId, bool isNotificationRequired, out List<string> badPurp, out List<string> badAttr, out List<string> badPart, out List<InvalidResponseType> badResp, string authenticationToken = null)
		{
			var __modelOperation__ = m_client.Create(new CheckDxMRequest {
				DxMatrixId = dxmId,
				IsNotificationRequired = isNotificationRequired
			}, x => new { x.DxMatrixId, x.IsNotificationRequired }, x => x.Response, repositoryId, authenticationToken, ignoreNullValues: true);
			// Purposes, participants and attributes are reduced to their Value strings. Note that
			// badPart is filled before badAttr, in a different order from the parameters.
			badPurp = __modelOperation__.Response.NotExistingPurposes.Select(x => x.Value).ToList();
			badPart = __modelOperation__.Response.NotExistingParticipants.Select(x => x.Value).ToList();
			badAttr = __modelOperation__.Response.NotExistingAttributes.Select(x => x.Value).ToList();
			// Invalid response types are kept as whole objects rather than reduced to strings.
			badResp = __modelOperation__.Response.InvalidResponseTypes.ToList();
			return __modelOperation__.Response.Success;
		}

		/// <summary>
		/// Sends the same request as the overload above, but keeps only the Success flag.
		/// </summary>
		public bool CheckDxM (string repositoryId, System.Guid dxmId, bool isNotificationRequired, string authenticationToken = null)
		{
			var __modelOperation__ = m_client.Create(new CheckDxMRequest {
				DxMatrixId = dxmId,
				IsNotificationRequired = isNotificationRequired
			}, x => new { x.DxMatrixId, x.IsNotificationRequired }, x => x.Response, repositoryId, authenticationToken, ignoreNullValues: true);
			return __modelOperation__.Response.Success;
		}

		/// <summary>
		/// Sends the request with Validate set to true and copies five problem lists out of the
		/// response; the result is the DxMatrixId from the response.
		/// </summary>
		public System.Guid SetDxM (string repositoryId, System.Guid projectId, System.Guid fileId, out List<string> badPurp, out List<string> badAttr, out List<string> badPart, out List<string> badCells, out List<string> criticalIssues, string authenticationToken = null)
		{
			var __modelOperation__ = m_client.Create(new SetDxMRequest {
				ProjectId = projectId,
				FileId = fileId,
				Validate = true
			}, x => new { x.ProjectId, x.FileId, x.Validate }, x => x.Response, repositoryId, authenticationToken, ignoreNullValues: true);
			badPurp = __modelOperation__.Response.NotExistingPurposes.Select(x => x.Value).ToList();
			badPart = __modelOperation__.Response.NotExistingParticipants.Select(x => x.Value).ToList();
			badAttr = __modelOperation__.Response.NotExistingAttributes.Select(x => x.Value).ToList();
			badCells = __modelOperation__.Response.InvalidCells.Select(x => x.Value).ToList();
			criticalIssues = __modelOperation__.Response.CriticalIssues.Select(x => x.Value).ToList();
			return __modelOperation__.Response.DxMatrixId;
		}

		/// <summary>
		/// Sends Validate as false and reads back only the DxMatrixId, with no problem lists.
		/// </summary>
		public System.Guid SetDxM (string repositoryId, System.Guid projectId, System.Guid fileId, string authenticationToken = null)
		{
			var __modelOperation__ = m_client.Create(new SetDxMRequest {
				ProjectId = projectId,
				FileId = fileId,
				Validate = false
			}, x => new { x.ProjectId, x.FileId, x.Validate }, x => x.Response, repositoryId, authenticationToken, ignoreNullValues: true);
			return __modelOperation__.Response.DxMatrixId;
		}

		/// <summary>
		/// Unlocks response responseId in package packageId; only the ResponseType is read back.
		/// </summary>
		public OutgoingPackageItemResponse UnlockResponse (string repositoryId, System.Guid packageId, System.Guid responseId, string authenticationToken = null)
		{
			var __modelOperation__ = m_client.Create(new UnlockResponsesOperation {
				Package = new OutgoingPackage {
					Id = packageId
				},
				TargetResponse = new OutgoingPackageItemResponse {
					Id = responseId
				}
			}, x => new { x.Package, x.TargetResponse }, x => new {
				x.Response.ResponseType
			}, repositoryId, authenticationToken, ignoreNullValues: true);
			// The returned object carries only the ResponseType; its Id and other members stay at
			// their defaults rather than echoing responseId.
			return new OutgoingPackageItemResponse {
				ResponseType = __modelOperation__.Response.ResponseType
			};
		}
	}
}
