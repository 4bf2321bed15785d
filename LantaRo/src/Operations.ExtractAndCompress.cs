/*
 * Sends package extraction and compression requests to a repository through the shared m_client.
 * Each method builds one request object around a package id and passes it to m_client.Create,
 * together with a selector of the fields to send, a selector of the value to return, the
 * repository id, an optional authentication token and a true flag. The two check methods return
 * what that call yields, and the others discard it. CompressSubmit carries a compression's success
 * flag, result blob uri, task id and log error id for a given compress type.
 */
using System.Linq;

namespace LantaRo {
	public partial class Operations {
		public void AddExtractedFilesToPackage(string repositoryId, System.Guid packageId, System.Guid compressedFileId, System.Guid? folderId = null, string authenticationToken = null) {
			// Folder is set on the request and named in the sent fields only when folderId has a
			// value; the else branch leaves both out.
			if(folderId.HasValue) {
				m_client.Create(new AddExtractedFilesToPackageRequest() { Package = new OutgoingPackage() { Id = packageId }, CompressedFile = new File() { Id = compressedFileId }, Folder = new OutgoingPackageFolder() { Id = folderId.Value } }, x => new { x.Package, x.CompressedFile, x.Folder }, x => x.Package.Id, repositoryId, authenticationToken, true);
			}
			else {
				m_client.Create(new AddExtractedFilesToPackageRequest() { Package = new OutgoingPackage() { Id = packageId }, CompressedFile = new File() { Id = compressedFileId } }, x => new { x.Package, x.CompressedFile }, x => x.Package.Id, repositoryId, authenticationToken, true);
			}
		}

		/// <summary>
		/// Single() throws InvalidOperationException unless Statuses holds exactly one entry, so
		/// this overload expects one status back for the one compressed file.
		/// </summary>
		public CheckAddedExtractedFilesToPackageResponse.Info CheckAddedExtractedFilesToPackage(string repositoryId, System.Guid packageId, System.Guid compressedFileId, string authenticationToken = null) {
			return
				m_client.Create(new CheckAddedExtractedFilesToPackageRequest() 
				{ Package = new OutgoingPackage() { Id = packageId }, CompressedFile = new File() { Id = compressedFileId } }, x => new { x.Package, x.CompressedFile }, x => x.Response, repositoryId, authenticationToken, true).Response.Statuses.Single();
		}

		/// <summary>
		/// The field selector sends UserEmail under the name UserUri.
		/// </summary>
		public CheckAddedExtractedFilesToPackageResponse CheckAddedExtractedFilesToPackage(string repositoryId, System.Guid packageId, string userEmail, System.DateTime? afterDate = null, string authenticationToken = null) {
			return
				m_client.Create(new CheckAddedExtractedFilesToPackageRequest() { Package = new OutgoingPackage() { Id = packageId }, UserEmail = userEmail, AfterDate = afterDate }, 
				x => new { x.Package, UserUri = x.UserEmail, x.AfterDate }, x => x.Response, repositoryId, authenticationToken, true).Response;
		}

		/// <summary>
		/// Unlike the extraction requests, the sent fields flatten the package to its Id, and this
		/// method differs from CompressResponses only in its CompressType.
		/// </summary>
		public void CompressDocuments(string repositoryId, System.Guid packageId, string authenticationToken = null) {
			m_client.Create(new CompressOperation() { Package = new OutgoingPackage() { Id = packageId }, CompressType = BRIRIBEX.Model.Enum.CompressType.PackageDocumentsFile },
																					  x => new { x.Package.Id, x.CompressType }, x => x.Package.Id, repositoryId, authenticationToken, true);
		}

		public void CompressResponses(string repositoryId, System.Guid packageId, string authenticationToken = null) {
			m_client.Create(new CompressOperation() { Package = new OutgoingPackage() { Id = packageId }, CompressType = BRIRIBEX.Model.Enum.CompressType.PackageResponsesFile },
																					  x => new { x.Package.Id, x.CompressType }, x => x.Package.Id, repositoryId, authenticationToken, true);
		}

		/// <summary>
		/// taskId and logErrorId default to null but stay listed among the sent fields.
		/// </summary>
		public void CompressSubmit(string repositoryId, System.Guid packageId, bool success, string blobUri, BRIRIBEX.Model.Enum.CompressType compressType, System.Guid? taskId = null, string logErrorId = null, string authenticationToken = null) {
			m_client.Create(new CompressSubmitOperation() { Package = new OutgoingPackage() { Id = packageId }, Success = success, CompressType = compressType, ResultBlobUri = blobUri, TaskId = taskId, LogErrorId = logErrorId },
																					  x => new { x.Package.Id, x.Success, x.CompressType, x.ResultBlobUri, x.TaskId, x.LogErrorId }, x => x.Package.Id, repositoryId, authenticationToken, true);
		}
	}
}
