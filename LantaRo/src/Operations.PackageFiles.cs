/*
 * Wraps remote operations on packages, RFI files, invite notifications and project lookup. Each
 * method fills a request object and hands it to m_client.Create with two lambdas, one picking
 * request fields and one picking response fields. It also passes a repository id (null for the
 * invite and project calls) and the optional authentication token. It returns part of
 * response.Response, or null when Response is null, so callers must handle null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WSGSharp;

namespace LantaRo
{
	public partial class Operations
	{
		public Operations.PendingInviteNotification GetSinglePendingInviteNotification(string authenticationToken = default(string))
		{
			// The first lambda wraps the whole request, since this request sets no fields, and no
			// repository id is sent.
			var response = m_client.Create(new Operations.GetSinglePendingInviteNotificationRequest(), x => new{x}, x => new{x.Response}, null, authenticationToken);
			if (response.Response == null) return null;
			return response.Response.PendingInviteNotification;
		}
		/// <summary>
		/// isIncoming and targetPath go into the request next to packageId, and the first lambda
		/// lists all three fields.
		/// </summary>
		public ICollection<Operations.ItemResponse> ImportPackageResponses(string repositoryId, Guid packageId, string targetPath, bool isIncoming, string authenticationToken = default(string))
		{
			var response = m_client.Create
				(new Operations.ImportPackageResponsesRequest{PackageId=packageId, IsIncoming=isIncoming, TargetPath=targetPath},
				x=> new{x.PackageId, x.IsIncoming, x.TargetPath},
				x=> new{Items=
				from i in x.Response.Responses
				select new{i, i.ResponseType, Files=
				from a in i.Files
				select a}}
				, repositoryId, authenticationToken);
			if (response.Response != null) return response.Response.Responses;
			return null;
		}
		public ICollection<Operations.PackageItemInfo> ImportPackageContents(string repositoryId, Guid packageId, string targetPath, bool isIncoming, string authenticationToken = default(string))
		{
			var response = m_client.Create
				(new Operations.ImportPackageContentsRequest{PackageId=packageId, IsIncoming=isIncoming, TargetPath=targetPath},
				x=> new{x.PackageId, x.IsIncoming, x.TargetPath},
				x=> new{Items=
				from i in x.Response.Items
				select new{i, i.File, ItemAttributes=
				from a in i.ItemAttributes
				select a}}
				, repositoryId, authenticationToken);
			if (response.Response != null) return response.Response.Items;
			return null;
		}
		/// <summary>
		/// Differs from GetRfiQuestionFile only in its request type, and both select Response.File
		/// by fileId.
		/// </summary>
		public File GetRfiAnswerFile(string repositoryId, Guid fileId, string authenticationToken = default(string))
		{
			var response = m_client.Create
				(new Operations.GetRfiAnswerFileRequest{FileId=fileId},
				x=> new{x.FileId},
				x=> x.Response.File
				, repositoryId, authenticationToken);
			if (response.Response != null) return response.Response.File;
			return null;
		}
		public File GetRfiQuestionFile(string repositoryId, Guid fileId, string authenticationToken = default(string))
		{
			var response = m_client.Create
				(new Operations.GetRfiQuestionFileRequest{FileId=fileId},
				x=> new{x.FileId},
				x=> x.Response.File
				, repositoryId, authenticationToken);
			if (response.Response != null) return response.Response.File;
			return null;
		}
		public File GetPackageContentsFile(string repositoryId, Guid packageId, bool isIncoming, string authenticationToken = default(string))
		{
			var response = m_client.Create
				(new Operations.GetPackageContentsFileRequest{PackageId=packageId, IsIncoming=isIncoming},
				x=> new{x.PackageId, x.IsIncoming},
				x=> x.Response.ContentsFile
				, repositoryId, authenticationToken);
			if (response.Response != null) return response.Response.ContentsFile;
			return null;
		}
		public File GetPackageResponsesFile(string repositoryId, Guid packageId, string authenticationToken = default(string))
		{
			// The type arguments are written out here: Guid is the type of the request-field
			// lambda, File is the type of the response lambda.
			var response = m_client.Create<Operations.GetPackageResponsesFileRequest,
				System.Guid,
				File>
				(new Operations.GetPackageResponsesFileRequest{PackageId=packageId},
				x=> x.PackageId,
				x=> x.Response.ResponsesFile
				, repositoryId, authenticationToken);
			if (response.Response != null) return response.Response.ResponsesFile;
			return null;
		}
		public Operations.GetProjectByBcKeyOut GetProjectByBcKey(Guid key, string authenticationToken = default(string))
		{
			// This lookup takes only a Guid key and sends no repository id, like the invite call.
			var response = m_client.Create
				(new Operations.GetProjectByBcKeyOperationRequest{Key=key},
				x=> x.Key,
				x=> new{x.Response.Project, x.Response.ManagerEmail}
				, null, authenticationToken);
			// Project and ManagerEmail are copied into a new GetProjectByBcKeyOut, so callers get
			// one object holding both.
			if (response.Response != null) return new Operations.GetProjectByBcKeyOut(response.Response.Project, response.Response.ManagerEmail);
			return null;
		}
	}
}
