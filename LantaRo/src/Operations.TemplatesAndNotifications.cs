using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Queue;
using System.Net;

namespace LantaRo
{
    public partial class Operations
    {
        #region Operations

        /// <summary>
        /// Copy project cover letter templates to target project based on the target details.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="bcKey1">The bc key1.</param>
        /// <param name="sourceProjectId">The source project identifier.</param>
        /// <param name="bcKey2">The bc key2.</param>
        /// <param name="targetProjectId">The target project identifier.</param>
        /// <param name="resetDefault">If the existing default setting needs to be reset.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        public void CopyProjectCoverLetterTemplates(Repository repository, string bcKey1, Guid sourceProjectId, string bcKey2, Guid targetProjectId, bool resetDefault, string authenticationToken = null)
        {
            // Get the cover letter templates for the source project.
            var coverLetterTemplates = m_client.Get(sourceProjectId.ToString(), (Project p) =>
                    new
                    {
                        CoverLetterTemplates = p.CoverLetterTemplates.Select(clt => new { clt = clt, File = clt.File })
                    }, bcKey1, authenticationToken);

            // Get the cover letter templates for the target project (for the unique project cover letter template name check).
            var tagetCoverLetterTemplatesResponse = m_client.Get(targetProjectId.ToString(), (Project p) =>
                        new
                        {
                            CoverLetterTemplates = p.CoverLetterTemplates.Select(clt => new { clt = clt, File = clt.File })
                        }, bcKey2, authenticationToken);

            // Notify the file storage service to prepare multipart upload for the cover letter templates' file copy.
            var uploadStartResponse = repository.Operations.UploadStart(bcKey2, coverLetterTemplates.CoverLetterTemplates.Length).ToArray();

            // Each source template is paired by position with one upload transaction. This assumes
            // UploadStart returns exactly one transaction per requested file, in the same order.
            // If it returns fewer, indexing past the end throws.
            var filesToBeUploaded = coverLetterTemplates.CoverLetterTemplates.Select((x, i) => new { SourceCoverLetterTemplate = x, UploadTransaction = uploadStartResponse[i] }).ToList();

            // Trigger multipart upload.
            Task.WaitAll(filesToBeUploaded.Select(x => Task.Run(async () =>
            {
                // Every file is downloaded and uploaded in its own task, and the method blocks
                // until all of them finish.
                byte[] fileContent;
                using (WebClient wc = new WebClient())
                {
                    // The whole source file is held in memory before it is split into chunks.
                    // WebClient is created per task because one instance cannot serve concurrent
                    // requests.
                    fileContent = wc.DownloadData(x.SourceCoverLetterTemplate.File.Url);
                }

                // The chunk number is 1-based and moves in step with i. The byte offset is
                // (currentChunk - 1) * Threshold.
                var currentChunk = 1;
                try
                {
                    // The chunk boundaries come from Threshold, not from the file length. For
                    // example, with a Threshold of 4 MB and a 10 MB file, there are three parts of
                    // 4, 4 and 2 MB. Any parts past the end of the file receive empty blocks.
                    for (var i = 0; i < x.UploadTransaction.Parts.Count(); ++i)
                    {
                        // Upload a chunk by calling the block blob service.
                        var block = fileContent.Skip((currentChunk - 1) * x.UploadTransaction.Threshold).Take(x.UploadTransaction.Threshold).ToArray();
                        // The block ID is the 1-based chunk number as six hex digits, so every ID
                        // in one blob has the same length, which block blob storage requires. For
                        // example, chunk 10 becomes "00000A".
                        await x.UploadTransaction.Parts[i].PutBlock(block, currentChunk.ToString("X6"), x.UploadTransaction.UploadStartTime, x.UploadTransaction.UploadTransactionId);
                        currentChunk++;
                    }
                }
                catch (StorageException ex)
                {
                    // A storage failure is written to the debug output and thrown again, so the
                    // copy stops before the upload end and create steps.
                    Debug.WriteLine("Failed to upload to the block blob service. Reason: " + ex.Message);
                    throw;
                }
            })).ToArray());

            // This is built after the uploads finish and before the upload end request, which
            // reads it through GetUniqueName. The order in which names are assigned follows
            // filesToBeUploaded.
            var existingNames = new HashSet<string>(tagetCoverLetterTemplatesResponse.CoverLetterTemplates.Select(x => x.File.Name));

            // Notify service to finish the multipart upload, and return a list of created file IDs.
            var uploadEndRespone = repository.Operations.UploadEndOperation.Execute(bcKey2,
                filesToBeUploaded.Select(x => new Operations.UploadEndOperationClass.UploadEndIn() { UploadTransactionId = x.UploadTransaction.UploadTransactionId, FileName = GetUniqueName(x.SourceCoverLetterTemplate.File.Name, existingNames) }).ToList());

            // Create project cover letter templates.
            var requests = filesToBeUploaded.Join(uploadEndRespone, outer => outer.UploadTransaction.UploadTransactionId, inner => inner.UploadTransactionId,
                            (i, r) => new { SourceCoverLetterTemplate = i.SourceCoverLetterTemplate, CopyedFile = r.File }).ToList().Select(x => repository.ProjectCoverLetterTemplates.CreateRequest(bcKey2,
                                targetProjectId, x.CopyedFile.Id, x.SourceCoverLetterTemplate.Description, x.SourceCoverLetterTemplate.IsDefault)).ToList();

            // Execute multipart creation.
            repository.ExecuteMultipartRequest(requests, authenticationToken);
        }

        #region Helper

        /// <summary>
        /// This returns a name not yet in existingNames and records it there, so the set is changed
        /// on every call.
        /// </summary>
        private string GetUniqueName(string name, HashSet<string> existingNames)
        {
            var nameMatch = s_nameChecker.Match(name).Groups[2];
            // The numeric suffix already on the name is the starting counter, and a name without
            // one starts at 0. Group 2 must therefore match digits only, or int.Parse throws.
            var i = !string.IsNullOrWhiteSpace(nameMatch.Value) ? int.Parse(nameMatch.Value) : 0;
            var newName = name;
            if (existingNames.Contains(newName))
            {
                do
                {
                    // Each retry rebuilds from the original name, so the counter rises instead of
                    // nesting suffixes. Only the first s_nameChecker match is replaced, because
                    // the count argument is 1.
                    newName = s_nameChecker.Replace(name, string.Format("({0})$3", ++i), 1);
                }
                while (existingNames.Contains(newName));
            }

            // The chosen name is added to the set, so later files in the same batch cannot take
            // it. Two sources that are both named "a.docx" become "a.docx" and then the next
            // suffixed name.
            existingNames.Add(newName);
            return newName;
        }

        #endregion

        /// <summary>
        /// Disables the project.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        public void DisableProject(string repositoryId, Guid id, string authenticationToken = null)
        {
            // The Create call is used to post an operation. The Project.Id is both the key
            // selector and the response selector, so no project data beyond the ID is sent.
            m_client.Create<Operations.DisableProjectOperation, Guid, Guid>(new Operations.DisableProjectOperation() { Project = new Project { Id = id } }, x => x.Project.Id, x => x.Project.Id, repositoryId, authenticationToken, true);
        }

        /// <summary>
        /// Enables the project.
        /// </summary>
        /// <param name="repositoryId">The Repository identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        public void EnableProject(string repositoryId, Guid id, string authenticationToken = null)
        {
            // This mirrors DisableProject and sends only the project ID.
            m_client.Create<Operations.EnableProjectOperation, Guid, Guid>(new Operations.EnableProjectOperation() { Project = new Project { Id = id } }, x => x.Project.Id, x => x.Project.Id, repositoryId, authenticationToken, true);
        }

        /// <summary>
        /// Generates the attribute template XLS file.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="attributeTemplateIndex">The Excel template index.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>The attribute template file.</returns>
        public File GenerateAttributeTemplateXls(string repositoryId, Guid projectId, int attributeTemplateIndex = 0, string authenticationToken = null)
        {
            // Only the project and template index are sent. The returned File comes from the
            // response.
            return m_client.Create(new Operations.GenerateAttributeTemplateXlsRequest() { Project = new Project { Id = projectId }, AttributeTemplateIndex = attributeTemplateIndex }, x => new { x = x, Project = x.Project }, x => new { Response = x.Response, File = x.Response.File }, repositoryId, authenticationToken, true).Response.File;
        }

        /// <summary>
        /// Generates the package attribute template XLS file.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>The attribute template file.</returns>
        public File GeneratePackageAttributeTemplateXls(string repositoryId, Guid packageId, string authenticationToken = null)
        {
            // The same request type is used as for projects, but only Package is set, so the
            // service picks the package variant.
            return m_client.Create(new Operations.GenerateAttributeTemplateXlsRequest() { Package = new OutgoingPackage { Id = packageId } }, x => new { x = x, Package = x.Package }, x => new { Response = x.Response, File = x.Response.File }, repositoryId, authenticationToken, true).Response.File;
        }

        /// <summary>
        /// Generates the cover letter.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        public void GenerateCoverLetter(string repositoryId, Guid id, string authenticationToken = null)
        {
            // Only the package ID is sent, and the result is discarded.
            m_client.Create<Operations.GenerateCoverLetterOperation, Guid, Guid>(new Operations.GenerateCoverLetterOperation() { Package = new OutgoingPackage { Id = id } }, x => x.Package.Id, x => x.Package.Id, repositoryId, authenticationToken, true);
        }

        /// <summary>
        /// Generate notification.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="ticket">The ticket encrypted by the encryption services.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>The notification settings.</returns>
        public Operations.GenerateNotificationOperationResponse GenerateNotification(string repositoryId, string ticket, string authenticationToken = null)
        {
            // The encrypted ticket string is passed through unchanged.
            return m_client.Create<Operations.GenerateNotificationOperationRequest, string, Operations.GenerateNotificationOperationResponse>(
                new Operations.GenerateNotificationOperationRequest() { EncryptedTicket = ticket }, x => x.EncryptedTicket, x => x.Response, repositoryId,
                authenticationToken, true).Response;
        }

        /// <summary>
        /// Generate notification.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="type">The notification type.</param>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="participantId">The participant identifier.</param>
        /// <param name="answerId">The answer identifier.</param>
        /// <param name="advRespId">The adverse response identifier.</param>
        /// <param name="comment">The package comment.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>The notification settings.</returns>
        public Operations.GenerateNotificationOperationResponse GenerateNotification(string repositoryId, BRIRIBEX.Model.Enum.NotificationType type, Guid packageId, Guid? participantId = null, Guid? answerId = null, Guid? advRespId = null, string comment = null, string authenticationToken = null)
        {
            // The request carries a plain ticket, not an encrypted one. Only the optional
            // identifiers that are supplied get set on it below.
            var request = new Operations.GenerateNotificationOperationRequest() { Ticket = new Operations.GenerateNotificationTicket { NotificationType = type, Package = packageId, Comment = comment } };

            // Leaving Participant unset when no value is given lets the ticket keep its default.
            if (participantId != null)
            {
                request.Ticket.Participant = participantId.Value;
            }

            if (answerId != null)
            {
                request.Ticket.Answer = answerId.Value;
            }

            if (advRespId != null)
            {
                request.Ticket.AdvResponse = advRespId.Value;
            }

            // The anonymous selector sends only the Ticket.
            return m_client.Create(
                request, x => new { Ticket = x.Ticket }, x => x.Response, repositoryId,
                authenticationToken, true).Response;
        }

        /// <summary>
        /// Gets the default notification setting for a repository and notification type.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="type">The notification type.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>The notification settings.</returns>
        public NotificationSetting GetDefaultNotificationSetting(string repositoryId, BRIRIBEX.Model.Enum.NotificationType type, string authenticationToken = null)
        {
            // The notification type is the only input, and just the setting is read from the
            // response.
            return m_client.Create<Operations.GetDefaultNotificationSettingOperationRequest, BRIRIBEX.Model.Enum.NotificationType, NotificationSetting>(
                new Operations.GetDefaultNotificationSettingOperationRequest() { NotificationType = type }, x => x.NotificationType, x => x.Response.NotificationSetting, repositoryId,
                authenticationToken, true).Response.NotificationSetting;
        }

        /// <summary>
        /// Gets the external participants.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="projectLinkId">The project link identifier.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>The external participants of the project.</returns>
        public IEnumerable<Operations.ParticipantInfo> GetExternalParticipants(string repositoryId, Guid projectId, Guid projectLinkId, string authenticationToken = null)
        {
            // Both the project ID and the project link ID are sent. Only the participant list is
            // read from the response.
            return m_client.Create(
                    new Operations.GetParticipantsRequest() { Project = new Project { Id = projectId }, ProjectLink = new ProjectLink { Id = projectLinkId } }, x => new { Project = x.Project, ProjectLink = x.ProjectLink }, x => x.Response.Participants, repositoryId,
                    authenticationToken, true).Response.Participants;
        }

        #endregion
    }
}
