/*
 * Wraps remote service calls made through the shared m_client field. Each method builds a request
 * object and passes two selector lambdas, one naming the request fields to send and one naming the
 * response fields to read, plus an optional repository id and authentication token, then unpacks
 * the reply. CheckUserDb can also run as a start-then-poll pair: CheckUserDbBegin returns a
 * process id that CheckUserDbTryComplete polls. Participant creation sends every participant in
 * one batched request and matches each answer back to its input by position index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WSGSharp;
using BRIRIBEX.Model;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{
	public partial class Operations
	{
		/// <summary>
		/// Keys on a string site id rather than a Guid and returns two things: the Exists flag,
		/// and, through the out parameter, the ids of the accessible locations.
		/// </summary>
		public bool CheckOrgDbLegacy(string ultimateSiteId, out System.Collections.Generic.ICollection<Guid> accessibleDbLocations, string authenticationToken = default(string))
		{
			var iResponse = 
				m_client.Create(new CheckOrgDbRequest { UltimateSiteId = ultimateSiteId }, x => new { x.UltimateSiteId }, x => new { x.Response.Exists, x.Response.AccessibleDbLocations }, null, authenticationToken)
				.Response;
			// ToArray copies the ids once, so the out collection does not lazily re-enumerate the
			// response.
			accessibleDbLocations = 
				iResponse.AccessibleDbLocations
				.Select(x => x.Id)
				.ToArray();
			return
				iResponse.Exists;
		}

		public bool CheckOrgHasPrj(Guid ultimateReferenceId, string organizationName, string authenticationToken = default(string))
		{
			return 
				m_client.Create(new CheckOrgHasPrjRequest { UltimateReferenceId = ultimateReferenceId, OrganizationName = organizationName }, x => new { x.UltimateReferenceId, x.OrganizationName }, x => x.Response.Exists, null, authenticationToken)
				.Response.Exists;
		}

		/// <summary>
		/// Matches CheckOrgHasPrj, but identifies the organisation by a string site id instead of a
		/// Guid reference.
		/// </summary>
		public bool CheckOrgHasPrjLegacy(string ultimateSiteId, string organizationName, string authenticationToken = default(string))
		{
			return 
				m_client.Create(new CheckOrgHasPrjRequest { UltimateSiteId = ultimateSiteId, OrganizationName = organizationName }, x => new { x.UltimateSiteId, x.OrganizationName }, x => x.Response.Exists, null, authenticationToken)
				.Response.Exists;
		}

		public bool CheckUserDb(Guid dataLocationGuid, string authenticationToken = default(string))
		{
			return
				m_client.Create(new CheckUserDbRequest { DataLocationGuid = dataLocationGuid }, x => x.DataLocationGuid, x => x.Response.Exists, null, authenticationToken)
				.Response.Exists;
		}

		/// <summary>
		/// The empty selector sends no request fields, unlike the overload above, which sends
		/// DataLocationGuid.
		/// </summary>
		public bool CheckUserDb(string authenticationToken = default(string))
		{
			return 
				m_client.Create(new CheckUserDbRequest { }, x => new { }, x => x.Response.Exists, null, authenticationToken)
				.Response.Exists;
		}

		/// <summary>
		/// Starts the check without waiting for it and returns the process id; pass that id to
		/// CheckUserDbTryComplete to collect the result.
		/// </summary>
		public Guid CheckUserDbBegin(Guid dataLocationGuid, string authenticationToken = default(string))
		{
			return m_client.StartOperationAsynchronously(new CheckUserDbRequest { DataLocationGuid = dataLocationGuid }, x => x.DataLocationGuid, null, authenticationToken);
		}

		/// <summary>
		/// Returns false while the operation is still running, leaving response false. Once the
		/// operation has completed, it sets response to Exists and returns true, so callers should
		/// poll until true before reading response.
		/// </summary>
		public bool CheckUserDbTryComplete(Guid processId, out bool response, string authenticationToken = default(string))
		{
			// An out parameter must be assigned before the early return below.
			response = default(bool);
			var aResponse = 
				m_client.GetAsynchronousOperationResponse<CheckUserDbRequest, bool>(processId, x => x.Response.Exists, authenticationToken);

			if (!aResponse.Completed)
			{
				return false;
			}
			response = aResponse.OperationRequest.Response.Exists;
			return true;
		}

		/// <summary>
		/// Reuses the batch path with a one-item list and notifications always on. Single() is
		/// valid because the core returns exactly one tuple per input. A failure is thrown as the
		/// stored Error instead of being returned.
		/// </summary>
		public ProjectParticipant CreateProjectParticipant(string repositoryId, bool canIssue, bool canReview, bool canReceive, ProjectParticipantRole role, string roleTitle, string accountEmail, string authenticationToken = default(string))
		{
			var response = CreateProjectParticipantsCore(repositoryId
				, new List<ProjectParticipantToCreate>()
				{
					new ProjectParticipantToCreate()
					{
						CanIssue = canIssue,
						CanReceive = canReceive,
						CanReview = canReview,
						Email = accountEmail,
						Role = role,
						RoleTitle = roleTitle
					}
				}, true, authenticationToken)
				.Single();

			if(response.Item2.Error != null)
			{
				throw response.Item2.Error;
			}
			return response.Item2.ProjectParticipant;
		}

		/// <summary>
		/// Discards the Error: a failed entry yields a tuple whose ProjectParticipant is null. The
		/// service call has already run before Select, because the core returns a finished list.
		/// </summary>
		public IEnumerable<System.Tuple<ProjectParticipantToCreate, ProjectParticipant>> CreateProjectParticipants(string repositoryId, IEnumerable<ProjectParticipantToCreate> projectParticiapants, bool sendNotifications, string authenticationToken = default(string))
		{
			return CreateProjectParticipantsCore(repositoryId, projectParticiapants, sendNotifications, authenticationToken)
				.Select(x => new Tuple<ProjectParticipantToCreate, ProjectParticipant>(x.Item1, x.Item2.ProjectParticipant));
		}

		public IEnumerable<System.Tuple<ProjectParticipantToCreate, CreateProjectParticipantsOut>> CreateProjectParticipantsCore(string repositoryId, IEnumerable<ProjectParticipantToCreate> projectParticiapants, bool sendNotifications, string authenticationToken = default(string))
		{
			var returnList = new List<Tuple<ProjectParticipantToCreate, CreateProjectParticipantsOut>>();
			// Enumerates the input once, so the indices used for the DTO Ids and for the matching
			// loop below refer to the same order.
			var partips = projectParticiapants.ToList();
			// Each DTO's Id is its position; for example, the third participant is sent with Id 2.
			// The rqst => rqst selector sends the whole request.
			var response = m_client.Create(new CreateProjectParticipantsRequest()
			{
				SendNotifications = sendNotifications,
				Requests = partips.Select((ProjectParticipantToCreate x, int i) => new CreateProjectParticipantsRequest.DTO()
				{
					Id = i,
					CanIssue = x.CanIssue,
					CanReceive = x.CanReceive,
					CanReview = x.CanReview,
					Email = x.Email,
					Role = x.Role,
					RoleTitle = x.RoleTitle
				}).ToList()
			}, rqst => rqst, rqst => rqst.Response, repositoryId, authenticationToken)
			.Response;

			for (int i = 0; i < partips.Count; i++)
			{
				var request = partips[i];
				// Single throws if the service returns no response, or more than one, for this
				// index.
				var responseItem = response.Responses.Single(x => x.Request.Id == i);


				// An empty or whitespace Error means success. The returned participant is rebuilt
				// from the response fields; Email is not copied.
				if (string.IsNullOrWhiteSpace(responseItem.Error))
				{
					returnList.Add(new System.Tuple<ProjectParticipantToCreate, CreateProjectParticipantsOut>(request,
						new CreateProjectParticipantsOut()
						{
							ProjectParticipant = new ProjectParticipant()
							{
								Id = responseItem.ProjectParticipant.Id,
								CanIssue = responseItem.ProjectParticipant.CanIssue,
								CanReceive = responseItem.ProjectParticipant.CanReceive,
								CanReview = responseItem.ProjectParticipant.CanReview,
								Role = responseItem.ProjectParticipant.Role,
								RoleTitle = responseItem.ProjectParticipant.RoleTitle
							}
						}));
				}
				else
				{
					WSGSharp.Error error = null;
					try
					{
						// First tries the single-argument constructor on the raw error string. If
						// that throws, it falls back to passing the raw text as the middle
						// argument of the three-argument constructor, so every failure still gets
						// an Error.
						error = new WSGSharp.Error(responseItem.Error);
					}
					catch (Exception)
					{
						error = new WSGSharp.Error(null, responseItem.Error, null);
					}
					returnList.Add(new System.Tuple<ProjectParticipantToCreate, CreateProjectParticipantsOut>(request, new CreateProjectParticipantsOut() { Error = error }));
				}
			}
			return returnList;

		}

		public EnableInstantInviteNotificationsResponse EnableInstantInviteNotifications(string email, bool enable, string authenticationToken = default(string))
		{
			// Returns the whole response object rather than a single field from it.
			var response = m_client.Create(new EnableInstantInviteNotificationsRequest() { Enable = enable, Email = email },
					x => new { x.Email, x.Enable },
					x => new { x.Response },
					null, authenticationToken);
			return response.Response;
		}

		public OutgoingRFI ForwardIncomingRfi(string repositoryId, Guid incomingRfiId, string authenticationToken = default(string))
		{
			// The incoming RFI is sent as a stub carrying only its Id, and only OutgoingPackageRfi
			// is read back.
			return
				m_client.Create(new ForwardIncomingRfiRequest { IncomingPackageRfi = new IncomingRFI() { Id = incomingRfiId } }, x => new { x.IncomingPackageRfi }, x => new { x.Response.OutgoingPackageRfi }, repositoryId, authenticationToken)
				.Response.OutgoingPackageRfi;
		}

		public bool CheckRepository(Guid key, string authenticationToken = default(string))
		{
			return 
				m_client.Create(new CheckRepositoryRequest { Key = key }, x => x.Key, x => x.Response.Exists, null, authenticationToken)
				.Response.Exists;
		}

		public Operations.GetLinkedProjectSettingsResponse GetLinkedProjectSettings(string repositoryId, Guid projectLinkId, string authenticationToken = default(string))
		{
			// Builds a ProjectLink stub with only its Id set; the overload below sends a
			// caller-supplied ProjectLink as is.
			return 
				m_client.Create(new GetLinkedProjectSettingsRequest { ProjectLink = new ProjectLink() { Id = projectLinkId } }, x => new { x.ProjectLink }, x => new { x.Response }, repositoryId, authenticationToken)
				.Response;
		}

		public Operations.GetLinkedProjectSettingsResponse GetLinkedProjectSettings(string repositoryId, ProjectLink projectLink, string authenticationToken = default(string))
		{
			return 
				m_client.Create(new GetLinkedProjectSettingsRequest { ProjectLink = projectLink }, x => new { x.ProjectLink }, x => x.Response, repositoryId, authenticationToken)
				.Response;
		}

		public Uri GetSettingsBlobUri(string repositoryId, string externalObjectIdentifier, string settingName, string authenticationToken = default(string))
		{
			var response = 
				m_client.Create(new GetSettingsBlobUriRequest { ExternalObjectIdentifier = externalObjectIdentifier, SettingName = settingName }, x => new { x.ExternalObjectIdentifier, x.SettingName }, x => x.Response, repositoryId, authenticationToken);

			// A null BlobUri yields null. Otherwise the Uri constructor parses the string and
			// throws UriFormatException if it is not a valid absolute URI.
			if(response.Response.BlobUri != null)
			{
				return new Uri(response.Response.BlobUri);
			}
			return null;
		}

	}
}
