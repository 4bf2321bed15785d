/*
 * Creates and issues a document transmittal on a remote project service from piped documents. It
 * gets a token for the given user and picks the project's purpose with sequence number 0. Each
 * document is copied out to a local file, uploaded through an Azure blob, and added as a draft
 * item with a file-name attribute. Recipients found by e-mail are added, then the draft is saved
 * and issued. The token string built at the start goes to every later service call, and the draft
 * must be saved first because IssueTransmittal needs the package id it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Security;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.New, "PWDMTransmittal", DefaultParameterSetName = "InputDocument")]
    public class NewPWDMTransmittal : PSCmdlet
    {
        private CommonTypes.ProjectWiseDocument[] inputDocuments;

        [Parameter(ParameterSetName = "InputDocument", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocument { get => inputDocuments; set => inputDocuments = value; }

        [Parameter(Position = 1, Mandatory = true)]
        public string ConnectedProjectId { get; set; }

        [Parameter(Position = 2)]
        public string TransmittalName { get; set; }

        /// <summary>
        /// Defaults used when the parameters are omitted: acknowledgement is due 5 days after issue
        /// and response 10 days after.
        /// </summary>
        int _acknowledgementDays = 5;
        [Parameter(Position = 3)]
        public int AcknowledgementDays { get => _acknowledgementDays; set => _acknowledgementDays = value; }

        int _responseDays = 10;
        [Parameter(Position = 4)]
        public int ResponseDays { get => _responseDays; set => _responseDays = value; }

        [Parameter(Position = 5)]
        public string TransmittalComment { get; set; }

        [Parameter(Position = 6)]
        public string Classification { get; set; }

        [Parameter(Position = 7)]
        public string[] SendToEmails { get; set; }
        [Parameter(Position = 8)]
        public string ConnectedProjectUser { get; set; }
        [Parameter(Position = 9)]
        public SecureString ConnectedProjectPassword { get; set; }

        protected override void ProcessRecord()
        {
            List<CommonTypes.ProjectWiseDocument> docs = new List<CommonTypes.ProjectWiseDocument>();
            switch (ParameterSetName)
            {
                case "InputDocument":
                    docs.AddRange(InputDocument);
                    break;
                default:
                    ThrowTerminatingError(new ErrorRecord(new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents", ErrorCategory.InvalidOperation, null));
                    return;
            }

            // ProcessRecord runs once per pipeline record, so documents piped one at a time each
            // get their own transmittal, while an array passed to -InputDocument goes into a
            // single one.
            CreateTransmittal();
        }

        private void CreateTransmittal()
        {
            try
            {
                // The service base address comes from the DALVERIO_TRANSMITTAL_URL environment
                // variable when it is set, otherwise from the built-in default.
                var wrapper = new LantaRo.Repository(System.Environment.GetEnvironmentVariable("DALVERIO_TRANSMITTAL_URL") ?? @"https://connect-bts.bentley.com");


                WriteVerbose("1. Logging in...");

                string sPassword = string.Empty;
                // A null or empty SecureString leaves the password as an empty string instead of
                // converting it.
                if (ConnectedProjectPassword != null && ConnectedProjectPassword.Length > 0)
                    sPassword = SecureStringExt.ConvertToUnsecureString(ConnectedProjectPassword);

                // The value including the "Token " prefix is what every later repository call
                // receives as its authorization token.
                var imsToken = "Token " + ConnectionClientToken.GetToken(ConnectedProjectUser, sPassword);

                WriteVerbose("  -Successfully logged in.");


                WriteVerbose("2. Creating a transmittal...");

                // The purpose whose SequenceNumber is 0 supplies purposeTemplateId for the draft.
                var package_purpose = wrapper.ProjectPurposes.Get(ConnectedProjectId, x => x.SequenceNumber == 0, imsToken);

                // The default name uses the current UTC time in yyyy-MM-dd HH:mm:ss form, so two
                // runs within the same second get the same name.
                if (string.IsNullOrEmpty(TransmittalName))
                    TransmittalName = string.Format("Transmittal {0}", System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));

                // Both due types count days after issue. With the defaults, acknowledgement is due
                // at UtcNow plus 5 days and response at UtcNow plus 10, the issue date is one day
                // ahead, and reminders come 1, 2 and 1 days before those dates.
                var request = new LantaRo.Operations.SaveDraftRequest(
                        pckgId: null,
                        name: TransmittalName,
                        projectId: Guid.Parse(ConnectedProjectId),
                        classificationLabel: Classification,
                        purposeTemplateId: package_purpose.Id,
                        comment: TransmittalComment, // comment
                        issueDueDate: System.DateTime.UtcNow.AddDays(1),
                        issueReminderDaysBefore: 1,
                        acknowledgeDueType: BRIRIBEX.Model.Enum.ActiveDueDateType.DaysCountAfterIssue,
                        acknowledgeDueDate: System.DateTime.UtcNow.AddDays(AcknowledgementDays),
                        acknowledgeDaysAfterIssue: AcknowledgementDays,
                        acknowledgeReminderDaysBefore: 2,
                        responseDueType: BRIRIBEX.Model.Enum.ActiveDueDateType.DaysCountAfterIssue,
                        responseDueDate: System.DateTime.UtcNow.AddDays(ResponseDays),
                        responseDaysAfterIssue: ResponseDays,
                        responseReminderDaysBefore: 1,
                        projectItemAttributeTemplatesSetId: null,
                        coverletterTemplateId: null,
                        dxmRowId: null
                        );

                // First() takes the project's first item attribute template set and throws if
                // there is none; the outer catch turns that into a terminating error.
                var templates = wrapper.Projects.Get<IEnumerable<LantaRo.ProjectSetItemAttributeTemplate[]>>(ConnectedProjectId, new Guid(ConnectedProjectId), x => x.PackageItemAttributeTemplatesSets.Select(s => s.ItemAttributeTemplates), imsToken).PackageItemAttributeTemplatesSets.First().ItemAttributeTemplates;

                foreach (var doc in InputDocument)
                {
                    string sCopiedOutFileName = string.Empty;
                    // Documents that fail to copy out are reported and left out of the
                    // transmittal.
                    if (DALVERIO.PWWrapper.CopyOutDocument(doc.DocumentGUID, false, PWWrapper.FetchDocumentFlags.CheckOutAsReadOnly, ref sCopiedOutFileName))
                    {
                        WriteVerbose(string.Format("Copied out '{0}'", sCopiedOutFileName));
                        // The file is uploaded under the document's file name, and the local copy
                        // is deleted once the upload has returned.
                        var file = CreateFile(wrapper, ConnectedProjectId, doc.FileName, imsToken, sCopiedOutFileName);
                        WriteVerbose(string.Format("Uploaded file ID: {0}", file.Id));
                        System.IO.File.Delete(sCopiedOutFileName);

                        Guid? folderId = null;
                        // A fresh Guid identifies this draft item and is reused as ItemId, so the
                        // attribute added below attaches to this item.
                        var draftTransmittalId = Guid.NewGuid();
                        request.Items.Add(new LantaRo.Operations.DraftItem()
                        {
                            Id = draftTransmittalId,
                            FileId = file.Id,
                            FolderId = folderId,
                            Type = BRIRIBEX.Model.Enum.PackageItemType.Document,
                            ExternalId = doc.DocumentGUIDString
                        });

                        WriteVerbose("Added file to transmittal");

                        // Only a template named exactly "File name" gets a value, set to the name
                        // returned by the upload.
                        foreach (var s in templates)
                        {
                            if (s.Name == "File name")
                            {
                                request.Attributes.Add(new LantaRo.Operations.DraftAttribute()
                                {
                                    ItemId = draftTransmittalId,
                                    TemplateSequenceNumber = s.SequenceNumber,
                                    Value = file.Name
                                });
                            }
                        }
                    }
                    else
                        WriteError(new ErrorRecord(new Exception(string.Format("Failed to copy out '{0}'", doc.Name)), "Copy out failed", ErrorCategory.ReadError, doc));

                }
                // Without SendToEmails the draft has no recipients.
                foreach (var sEmail in SendToEmails ?? new string[0])
                {
                    try
                    {
                        WriteVerbose(string.Format("Looking for user '{0}'", sEmail));
                        // The possible-recipient list is fetched again for each address and
                        // matched by exact, case-sensitive equality; an address with no match is
                        // skipped without any message.
                        var recipient = wrapper.Operations.GetPossibleRecipients(ConnectedProjectId, Guid.Parse(ConnectedProjectId), true, null, imsToken).FirstOrDefault(x => x.PersonEmail == sEmail);
                        if (recipient != null)
                        {
                            request.Recipients.Add(new LantaRo.Operations.DraftRecipient()
                            {
                                ProjectLinkId = recipient.ProjectLinkId,
                                LinkInviteId = recipient.LinkInviteId,
                                PersonEmail = recipient.PersonEmail,
                                PersonRole = recipient.PersonRole,
                                PersonRoleTitle = recipient.PersonRoleTitle,
                                Comment = "Comment for recipient"
                            });
                            WriteVerbose("Added user.");
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure for one address is only reported verbosely, so the remaining
                        // addresses are still tried.
                        WriteVerbose(e.Message);
                    }
                }



                WriteVerbose("Saving draft...");
                // SaveDraft returns the package id that IssueTransmittal needs and that becomes
                // the cmdlet's output.
                var packageId = wrapper.Operations.SaveDraft(ConnectedProjectId, request, imsToken);
                WriteVerbose("Successfully created.");

                // Issuing the transmittal
                IssueTransmittal(wrapper, ConnectedProjectId, packageId, imsToken);
                WriteVerbose("Issued transmittal");
                WriteObject(packageId);

            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    Console.WriteLine(e.InnerException.Message);
                    Console.WriteLine(e.InnerException.StackTrace);
                }
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                ThrowTerminatingError(new ErrorRecord(e, "Error creating transmittal. Most common reason is duplicate file names in the same folder.", ErrorCategory.NotSpecified, null));
                return;
            }
        }


        /// <summary>
        /// Blocks on the asynchronous download, so the method returns only after the blob has been
        /// written to filePath.
        /// </summary>
        private static void DownloadBlob(Uri blobUri, string filePath)
        {
            var blob = new CloudBlockBlob(blobUri);
            using (var file = System.IO.File.OpenWrite(filePath))
                blob.DownloadToStreamAsync(file).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Posts a JSON issue request to a token service whose base address comes from
        /// DALVERIO_IMS_URL or a default, using Basic authentication built from "user:password" as
        /// UTF-8 then Base64. The reply's RequestedSecurityToken field is Base64-encoded again from
        /// its UTF-8 bytes before it is returned, and a non-success status throws from
        /// EnsureSuccessStatusCode.
        /// </summary>
        private static string GetAccessToken(string userName, string password)
        {
            // Issue request to IMS Active STS
            var imsRequest = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "rest/ActiveSTSService/json/IssueEx");
            imsRequest.Content = new System.Net.Http.StringContent(
                Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.FromObject(new
                {
                    AppliesTo = @"https://connect-bts.bentley.com",
                    RequestType = @"http://schemas.microsoft.com/idfx/requesttype/issue",
                    KeyType = @"http://schemas.microsoft.com/idfx/keytype/bearer"
                })),
                Encoding.UTF8, "application/json");

            var imsClient = new System.Net.Http.HttpClient();
            imsClient.BaseAddress = new Uri(System.Environment.GetEnvironmentVariable("DALVERIO_IMS_URL") ?? "https://ims.bentley.com");
            var authorizationHeader = string.Format("{0}:{1}", userName, password);
            authorizationHeader = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(authorizationHeader), Base64FormattingOptions.None);
            imsClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authorizationHeader);
            imsClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            var imsResponse = imsClient.SendAsync(imsRequest).Result;
            imsResponse.EnsureSuccessStatusCode();
            var imsContent = imsResponse.Content.ReadAsStringAsync().Result;
            var parsedContent = Newtonsoft.Json.Linq.JObject.Parse(imsContent);
            var imsAccessToken = parsedContent["RequestedSecurityToken"].ToString();


            var ImsAccessTokenStringToByte = System.Text.Encoding.UTF8.GetBytes(imsAccessToken);
            string referenceToken = Convert.ToBase64String(ImsAccessTokenStringToByte);
            return referenceToken;
        }

        /// <summary>
        /// Uploads in three calls that must run in order. UploadStart returns a blob URI and a
        /// transaction id, and the file is streamed to that blob. UploadEnd, given the same
        /// transaction id, then registers the file under name and returns it with the Id used for
        /// the draft item.
        /// </summary>
        private static LantaRo.File CreateFile(LantaRo.Repository wrapper, string repositoryId, string name, string imsToken, string sCopiedOutFileName)
        {
            var uploadInfo = wrapper.Operations.UploadStart(repositoryId, imsToken);

            LantaRo.File file;
            using (System.IO.Stream stream = new System.IO.FileStream(sCopiedOutFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                var blob = new Microsoft.WindowsAzure.Storage.Blob.CloudBlockBlob(new Uri(uploadInfo.UploadUri));
                blob.Properties.ContentType = "application/octet-stream"; // explicity setting the content type as REST API doesn't set the content type as well
                blob.UploadFromStreamAsync(stream).GetAwaiter().GetResult();
            }

            file = wrapper.Operations.UploadEnd(repositoryId, uploadInfo.UploadTransactionId, name, imsToken);

            return file;
        }

        /// <summary>
        /// Starts issuing, then polls every 3 seconds, approving any e-mail task waiting for
        /// approval, until every task type reports success; a failed task throws.
        /// </summary>
        private void IssueTransmittal(LantaRo.Repository wrapper, string projectId, Guid packageId, string imsToken)
        {
            WriteVerbose("2.1 Issuing the transmittal...");
            wrapper.Operations.BeginIssue(projectId, packageId, imsToken);

            // A task that errors or is cancelled ends the polling with an exception.
            while (true)
            {
                // The wait comes before each status check, so even the first check happens 3
                // seconds after BeginIssue.
                System.Threading.Thread.Sleep(3000);

                var tasks = wrapper.Operations.CheckIssuingStatus(projectId, packageId, imsToken);

                // check for error explicitly 
                foreach (var t in tasks)
                {
                    if (t.State == BRIRIBEX.Model.Enum.IssueTaskState.Failed || t.State == BRIRIBEX.Model.Enum.IssueTaskState.Canceled)
                        throw new Exception(string.Format("'{0}' failed with state '{1}'", t.TaskType, t.State));
                }

                // Passing true for both flags confirms sending the transmittal and the comment,
                // and null leaves the comment text empty.
                var emailTask = tasks.FirstOrDefault(x => x.TaskType == BRIRIBEX.Model.Enum.IssueTaskType.WaitingForConfirmation && x.State == BRIRIBEX.Model.Enum.IssueTaskState.InProgress);
                if (emailTask != null)
                {
                    wrapper.Operations.RespondIssueTask(
                        projectId,
                        packageId,
                        BRIRIBEX.Model.Enum.IssueTaskType.WaitingForConfirmation,
                        emailTask.TaskId,
                        //true to send transmittal otherwise false
                        true,
                        //true to send comment otherwise false
                        true,
                        // comment to be send. This param is omittable
                        null,
                        imsToken
                        );
                }
                else
                {
                    // Issuing counts as finished only when there is one task for each
                    // IssueTaskType value and all of them are Done; while any type has not yet
                    // appeared, polling continues. This and a failed or cancelled task are the
                    // only ways out of the loop.
                    if (tasks.Count == Enum.GetValues(typeof(BRIRIBEX.Model.Enum.IssueTaskType)).Length && tasks.All(x => x.State == BRIRIBEX.Model.Enum.IssueTaskState.Done))
                    {
                        WriteVerbose("  -Successfully issued.");
                        break;
                    }

                }
            }
        }

    }
}
