/*
 * Exposes service operations as typed methods. Each one fills a request object and passes it to
 * m_client.Create along with a selector of request fields and a selector of response fields, then
 * returns part of the Response. Some calls pass a repository id, while project-level and
 * organization-wide calls pass null. Organization-wide related-items lookups take two steps: a
 * start call returns a task id, and finish calls read the result with that id. The async method
 * repeats finish calls until no task id comes back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WSGSharp;
using FileSourceType = BRIRIBEX.Model.Enum.FileSourceType;

namespace LantaRo
{

	public partial class Operations
	{
		/// <summary>
		/// Passes null as the repository id. HostKey is sent even when hostProjectKey is omitted,
		/// so the request then carries a null host key.
		/// </summary>
		public Project GetOrCreateProjectByBcKey(Guid key, Guid? hostProjectKey = null, string authenticationToken = null)
		{
			var request = new GetOrCreateProjectByBcKeyOperationRequest();
			request.Key = key;
			request.HostKey = hostProjectKey;

			// Create hands back the request object, and the result is read from its Response
			// property.
			var preliminaryResponse = m_client.Create(request, x => new { x.Key, x.HostKey }, x => x.Response.Project, null, authenticationToken, true);
			return preliminaryResponse.Response.Project;
		}

		public IEnumerable<PackageAuditRecord> GetPackageAudit(string repositoryId, Guid packageId, string authenticationToken = null)
		{
			var request = new GetPackageAuditRequest { PackageId = packageId };

			var preliminaryResponse = m_client.Create(request, x => x.PackageId, x => x.Response.Records, repositoryId, authenticationToken, true);
			return preliminaryResponse.Response.Records;
		}

		public ICollection<GetPosibleAnswerAdvisors_ParticipantInfo> GetPosibleAnswerAdvisors(string repositoryId, Guid incomingRfiQuestionRecipientAnswerId, string authenticationToken = null)
		{
			var request = new GetPosibleAnswerAdvisorsRequest();
			// The recipient answer is sent as a stub that carries only its Id.
			request.RecipientAnswer = new IncomingRfiQuestionRecipientAnswer { Id = incomingRfiQuestionRecipientAnswerId };

			var preliminaryResponse = m_client.Create(request, x => new { x.RecipientAnswer }, x => new { x.Response.Participants }, repositoryId, authenticationToken, true);
			return preliminaryResponse.Response.Participants;
		}

		public ICollection<GetExistingProjectLinks_ProjectLinkData> GetExistingProjectLinks(string projectRepositoryId, int? take = null, string authenticationToken = null)
		{
			var request = new GetExistingProjectLinksRequest { ProjectBentleyConnectKey = projectRepositoryId };

			// Take is listed in the request selector only when a value is given. Without one, the
			// call sends just the project key and Take keeps its default.
			if (take.HasValue)
			{
				request.Take = take.Value;
				// The returned object replaces the local request, so Links is read from whatever
				// Create returned.
				request = m_client.Create(request, x => new { x.ProjectBentleyConnectKey, x.Take }, x => new { x.Response }, null, authenticationToken, true);
			}
			else
			{
				request = m_client.Create(request, x => new { x.ProjectBentleyConnectKey }, x => new { x.Response }, null, authenticationToken, true);
			}
			return request.Response.Links;
		}

		public GetRelatedItemsInfoResponse GetRelatedItemsInfo(string repositoryId, string externalId, FileSourceType type, int? revision = null, string altExternalId = null, string authenticationToken = null)
		{
			var request = new GetRelatedItemsInfoRequest();
			request.ExternalId = externalId;
			request.Type = type;
			request.Revision = revision;
			request.AltExternalId = altExternalId;

			// Revision and AltExternalId are always listed in the selector, even when they are
			// null.
			var preliminaryResponse = m_client.Create(request, x => new { x.ExternalId, x.Type, x.Revision, x.AltExternalId }, x => x.Response, repositoryId, authenticationToken, true);
			return preliminaryResponse.Response;
		}

		public Guid StartGetOrganizationWideRelatedItemsInfo(string externalId, FileSourceType type, int? revision = null, string altExternalId = null, string authenticationToken = null)
		{
			var request = new GetRelatedItemsInfoRequest();
			request.ExternalId = externalId;
			request.Type = type;
			request.Revision = revision;
			request.AltExternalId = altExternalId;

			// Uses the same request shape as GetRelatedItemsInfo but no repository id. The
			// returned TaskId is what the finish calls need.
			var preliminaryResponse = m_client.Create(request, x => new { x.ExternalId, x.Type, x.Revision, x.AltExternalId }, x => x.Response, null, authenticationToken, true);
			// If the response has no TaskId, Value throws InvalidOperationException.
			var id = preliminaryResponse.Response.TaskId.Value;
			return id;
		}

		public GetRelatedItemsInfoResponse FinishGetOrganizationWideRelatedItemsInfo(Guid taskId, string authenticationToken = null)
		{
			var request = new GetRelatedItemsInfoRequest();
			// Only the task id is sent, so it alone identifies which pending lookup to read.
			request.TaskId = taskId;

			var preliminaryResponse = m_client.Create(request, x => new { x.TaskId }, x => x.Response, null, authenticationToken, true);
			return preliminaryResponse.Response;
		}

		public async Task<GetRelatedItemsInfoResponse> GetOrganizationWideRelatedItemsInfoAsync(string externalId, FileSourceType type, int? revision = null, string altExternalId = null, string authenticationToken = null)
		{
			var id = StartGetOrganizationWideRelatedItemsInfo(externalId, type, revision, altExternalId, authenticationToken);
			var result = FinishGetOrganizationWideRelatedItemsInfo(id, authenticationToken);

			// A result that still carries a TaskId is treated as unfinished. The loop has no count
			// limit or cancellation. For example, if three results in a row carry a TaskId, about
			// 900 ms of delay passes before the fourth result is returned.
			while (result.TaskId.HasValue)
			{
				// ConfigureAwait(false) lets the loop resume without the caller's synchronization
				// context.
				await Task.Delay(300).ConfigureAwait(false);
				result = FinishGetOrganizationWideRelatedItemsInfo(id, authenticationToken);
			}
			return result;
		}

		public DummyPingResponse DummyPing(string repositoryId, Guid id, bool cancel, string authenticationToken = null)
		{
			var request = new DummyPingRequest();
			request.Key = id;
			request.CancelActivePing = cancel;

			// The response selector names Roles in addition to Response itself.
			var preliminaryResponse = m_client.Create(request, x => new { x.Key, x.CancelActivePing }, x => new { x.Response, x.Response.Roles }, repositoryId, authenticationToken, true);
			return preliminaryResponse.Response;
		}

		public DummyTestResponse DummyTest(string repositoryId, Guid id, bool cancel, string authenticationToken = null)
		{
			var request = new DummyTestRequest();
			request.Key = id;
			request.CancelActivePing = cancel;

			var preliminaryResponse = m_client.Create(request, x => new { x.Key, x.CancelActivePing }, x => new { x.Response, x.Response.Roles }, repositoryId, authenticationToken, true);
			return preliminaryResponse.Response;
		}
	}
}
