/*
 * Saves an RFI draft by building a field selection over the request with the client's expression
 * builder and passing it to the client's Create call. The request must name a package, either as a
 * full Package object or as a PackageId. Which fields are selected depends on which form is given.
 * The package id read from the response is returned.
 */
namespace LantaRo
{
	using System;
	using System.IO;
	using System.Linq.Expressions;
	using System.Net.Http;
	using System.Net.Http.Formatting;
	using System.Net.Http.Headers;
	using Microsoft.WindowsAzure.Storage;
	using Microsoft.WindowsAzure.Storage.Blob;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using WSGSharp;
	
	public partial class Operations
	{
		public System.Guid SaveRfiDraft(string repositoryId, SaveRfiDraftRequest request, string authenticationToken = null)
		{
			var e = this.m_client.CreateExpressionBuilder<SaveRfiDraftRequest>();
			// A request with neither a Package object nor a PackageId value is rejected before
			// anything is sent.
			if ((request.Package == null))
			{
				if ((request.PackageId.HasValue == false))
				{
					throw new Exception("Package not specified");
				}
			}
			if ((request.Package == null))
			{
				// Without a Package object, the existing package is referenced only by PackageId.
				e.Add(request, x => new
				{
					x.PackageId,
					x.Recipients,
					x.RecipientsToDelete,
					x.Questions,
					x.QuestionsToEdit,
					x.QuestionsToDelete,
					x.TemplatableProperties,
					x.Attachments,
					x.AttachmentsToDelete,
					x.Files});
			}
			else
			{
				// TemplateType and TemplateId come from the request itself but are placed inside
				// the Package shape.
				e.Add(request, x => new
				{
					Package = new
					{
						Id = x.Package.Id,
						x.Package.ForwardedFromIncomingRfiId,
						x.Package.Comment,
						x.Package.Name,
						x.Package.ClassificationLabel,
						x.Package.AcknowledgeDueActiveType,
						x.Package.AcknowledgeDueDaysAfterIssue,
						x.Package.AcknowledgeDueDate,
						x.Package.AcknowledgeDueReminderDaysCount,
						x.Package.ResponseDueActiveType,
						x.Package.ResponseDueDaysAfterIssue,
						x.Package.ResponseDueDate,
						x.Package.ResponseDueReminderDaysCount,
						x.TemplateType,
						x.TemplateId,
					},
					x.Recipients,
					x.RecipientsToDelete,
					x.Questions,
					x.QuestionsToEdit,
					x.QuestionsToDelete,
					x.TemplatableProperties,
					x.Attachments,
					x.AttachmentsToDelete,
					x.Files});
				// The project id is added as its own selection only when the package has a
				// project.
				if ((request.Package.Project != null))
				{
					e.Add(request, x => new
					{
						Id = x.Package.Project.Id,
					});
				}
			}
			// The result is the package id taken from the response.
			return this.m_client.Create<SaveRfiDraftRequest, System.Guid>(e, x => x.Response.PackageId, repositoryId, authenticationToken, true).Response.PackageId;
		}
	}
}
