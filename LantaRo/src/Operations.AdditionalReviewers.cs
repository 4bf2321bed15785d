/*
 * Builds an add-additional-reviewers request from plain ids and due-date settings, passes it to
 * m_client.Create together with two projections, and returns the Response property of the result.
 * The first projection lists the request fields to include. The second describes the nested
 * response shape to request: recipients with their participant and account details, and responses
 * with their additional reviews and attached files.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using BRIRIBEX.Audit;
using WSGSharp;

namespace LantaRo
{
    public partial class Operations
    {
        /// <summary>
        /// Add Additional Reviewers
        /// </summary>
        public AddAdditionalReviewersResponse AddAdditionalReviewers(
			string repositoryId,
			IEnumerable<Guid> incomingPageItemResponseIds,
			DateTime responseDueDate,
			int responseDueReminderDaysCount,
			String message,
			IEnumerable<Guid> participantIds,
			string authenticationToken = null)
        {
            var req = new AddAdditionalReviewersRequest();
			// Each Guid is wrapped in an item response that carries only its Id. ToList runs the
			// Select once, so the request holds a fixed list. An empty sequence gives an empty
			// list, and a null sequence makes Select throw ArgumentNullException.
			req.ItemResponses = incomingPageItemResponseIds.Select(x => new LantaRo.IncomingPackageItemResponse() { Id = x}).ToList();
			req.ResponseDueDate = responseDueDate;
			req.ResponseDueReminderDaysCount = responseDueReminderDaysCount;
			// Participants are built the same way, as objects that carry only an Id.
			req.Participants = participantIds.Select(x => new LantaRo.ProjectParticipant() { Id = x}).ToList();
			req.Message = message;

			// The second lambda is never run on local data here; it only names which response
			// fields to ask for. A null authenticationToken is passed on unchanged.
			return m_client.Create(req,
				x => new
				{
					x.ItemResponses,
					x.ResponseDueDate,
					x.ResponseDueReminderDaysCount,
					x.Participants,
					x.Message
				}, 
				x => new
				{
					Response = new
					{
						x,
						Recipients = x.Response.Recipients.Select(
							r => new { 
								r,
								ProjectParticipant = new {
									r.ProjectParticipant.Id,
									r.ProjectParticipant.RoleTitle,
									Account = new {
										r.ProjectParticipant.Account.Name,
										r.ProjectParticipant.Account.Surname,
										r.ProjectParticipant.Account.Email,
										Owner = new { r.ProjectParticipant.Account.Owner.Name }
									}
								},
								Responses = r.Responses.Select(
										resp => new { resp, resp.CommitedDate, resp.DueDate })
							}),
						Responses = x.Response.Responses.Select(
							r => new {
								r.Id,
								r.Comment,
								r.CommitedDate,
								r.DueDate,
								ResponseType = new { r.ResponseType.Id },
								Recipient = new { r.Recipient.Id },
								PackageItem = new { r.PackageItem.Id },
								AdditionalReviews = r.AdditionalReviews.Select(
										ar => new {
											ar.Id,
											ar.Comment,
											ar.CommitedDate,
											ar.IsChangedAfterIncludeInResponse,
											ar.ResponseDueDate,
											ar.IsDeleted,
											Files = ar.Files.Select(
													arf => new {
														arf.Id,
														File = new {
															arf.File.Id,
															arf.File.Name
														}
													}),
											Recipient = new { ar.Recipient.Id },
											ResponseType = new { ar.ResponseType.Id }
										}),
								Files = r.Files.Select(
										rf => new { 
											rf.Id,
											File = new {
												rf.File.Id,
												rf.File.Name
											}
										})
							})
					}
				},
				repositoryId,
				authenticationToken,
				true).Response;
		}
	}
}
