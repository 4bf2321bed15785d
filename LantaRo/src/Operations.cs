/*
 * Exposes remote project and package operations as typed methods on the client held in m_client.
 * Each method builds a request or operation object from its arguments and passes it to
 * m_client.Create. Along with it go two selector lambdas naming request and response members, a
 * repository id, an optional authentication token and a true flag. Most methods return the call's
 * Response (or a part of it); the void ones discard the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIRIBEX.Audit;
using Newtonsoft.Json.Linq;
using WSGSharp;
using BRIRIBEX.Model.Enum;

namespace LantaRo
{

public partial class Operations
{
private UploadEndOperationClass m_uploadEnd;

/// <summary>
/// The first selector passes the whole request, while the second picks only CopyDate and
/// ForwardedPackageChanges from the response; saveChanges defaults to false unless the caller opts
/// in.
/// </summary>
public CopyForwardedResponsesResponse CopyForwardedResponses(string projectRepositoryId, System.Guid incomingPackageId, System.Collections.Generic.ICollection<System.Guid> forwardedPackagesIds, bool saveChanges = false, string authenticationToken = null)
{
	return m_client.Create(
		new CopyForwardedResponsesRequest(incomingPackageId, forwardedPackagesIds, saveChanges),
		x => new { x },
		x => new { x.Response.CopyDate, x.Response.ForwardedPackageChanges },
		projectRepositoryId, authenticationToken, true
	).Response;
}

public GetIncomingPackageResponse GetIncomingPackage(string projectRepositoryId, System.Guid incomingPackageId, string authenticationToken = null)
{
	return m_client.Create(
		new GetIncomingPackageRequest(incomingPackageId),
		x => new { x.IncomingPackageId },
		x => new { x.Response.Package, x.Response.Project },
		projectRepositoryId, authenticationToken, true
	).Response;
}

public void AddAnswerAdvisors(string repositoryId, System.Guid incomingRfiQuestionRecipientAnswerId, System.DateTime responseDueDate, int responseDueReminderDaysCount, string message, IEnumerable<System.Guid> participantIds, string authenticationToken = null)
{
	// Only the Id is set on the recipient answer and on each participant. participantIds is
	// enumerated once here by ToList, so a null sequence throws ArgumentNullException before any
	// call is made.
	m_client.Create(
		new AddAnswerAdvisorsRequest()
		{
			RecipientAnswer = new IncomingRfiQuestionRecipientAnswer() { Id = incomingRfiQuestionRecipientAnswerId },
			AnswerDueDate = responseDueDate,
			AnswerDueReminderDaysCount = responseDueReminderDaysCount,
			Participants = participantIds.Select(x => new ProjectParticipant() { Id = x }).ToList(),
			Message = message
		},
		x => new { x.RecipientAnswer, x.AnswerDueDate, x.AnswerDueReminderDaysCount, x.Participants, x.Message },
		repositoryId, authenticationToken, true
	);
}

public GetServerlUrlByProjectResponse GetServerlUrlByProject(string repositoryId)
{
	// No repository id or token is passed for this lookup; the repository id travels inside the
	// request itself instead.
	return m_client.Create(
		new GetServerlUrlByProjectRequest()
		{
			RepositoryId = repositoryId
		},
		x => new { x.RepositoryId },
		x => new { x.Response.ServiceHostUrl },
		null, null, true
	).Response;
}

public void SaveQuestionAnswer(string repositoryId, System.Guid answerId, string text, bool prelim, ICollection<Attachment> added, ICollection<Attachment> removed, ICollection<Property> propertiesToCreateOrUpdate, ICollection<System.Guid> propertiesToDelete, string authenticationToken = null)
{
	// The attachment and property collections are assigned by reference, so changes the caller
	// makes to them before Create reads them show up in the request.
	m_client.Create(
			new SaveQuestionAnswerOperation()
			{
				AnswerId = answerId,
				Text = text,
				IsPreliminary = prelim,
				AddedAttachments = added,
				RemovedAttachments = removed,
				PropertiesToCreateOrUpdate = propertiesToCreateOrUpdate,
				PropertiesToDelete = propertiesToDelete
			},
		x => new { x.AnswerId, x.Text, x.IsPreliminary, x.AddedAttachments, x.RemovedAttachments, x.PropertiesToCreateOrUpdate, x.PropertiesToDelete },
		repositoryId, authenticationToken, true);
}
public ValidateInviteeEmailResponse ValidateInviteeEmail(string projectId, string email)
{
	// Like the server URL lookup, this runs without a repository id or authentication token.
	return m_client.Create(
		new ValidateInviteeEmailRequest() { ProjectId = projectId, Email = email },
		x => new { x.ProjectId, x.Email },
		x => new { x.Response.IsValid, x.Response.ErrorStatus },
		null, null, true
	).Response;
}

public CheckProjectResponse CheckProject(System.Guid key, string authenticationToken = null)
{
	// Explicit type arguments are needed because the selectors return a Guid and the whole
	// response rather than anonymous objects.
	var res = m_client.Create<CheckProjectRequest, System.Guid, CheckProjectResponse>(
		new CheckProjectRequest() { Key = key },
		x => x.Key,
		x => x.Response,
		null, authenticationToken, true
	).Response;

	// A new response is built by copying eleven fields one by one; any member not listed here
	// keeps its default in the returned object.
	return new CheckProjectResponse()
	{
		Exists = res.Exists,
		IsEnabled = res.IsEnabled,
		HaveAccess = res.HaveAccess,
		ProjectCode = res.ProjectCode,
		ProjectId = res.ProjectId,
		ProjectName = res.ProjectName,
		ManagerEmail = res.ManagerEmail,
		ManagerFullName = res.ManagerFullName,
		CanIssue = res.CanIssue,
		CanReceive = res.CanReceive,
		Role = res.Role
	};
}

public void DeleteDxm(string repositoryId, System.Guid id, string authenticationToken = null)
{
	// The Guid argument is wrapped as a Project holding only that id, and both selectors use it.
	m_client.Create<DeleteProjectDxmOperation, System.Guid, System.Guid>(
		new DeleteProjectDxmOperation()
		{
			Project = new Project() { Id = id }
		},
		x => x.Project.Id,
		x => x.Project.Id,
		repositoryId, authenticationToken, true
	);
}

public File GenerateDxMTemplateXls(string repositoryId, System.Guid projectId, string authenticationToken = null)
{
	
	// Of everything the call returns, only the generated File is handed back to the caller.
	return m_client.Create(
			new GenerateDxMTemplateXlsRequest() { Project = new Project(){ Id = projectId} },
			x => new { x, x.Project },
			x => new { x.Response, x.Response.File },
			repositoryId, authenticationToken, true
		).Response.File;
}
}
}
