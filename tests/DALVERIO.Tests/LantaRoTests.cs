/*
 * Exercises the transmittal repository client end to end: projects, purposes and attribute
 * templates, a file upload split around a direct blob write, and a draft package that is saved and
 * issued. A project is written straight through a gateway client. The other entities are made
 * through the repository's accessors with that project's id. Issuing is driven by polling the task
 * list and answering the confirmation task when it is reached. The package is then read back with
 * a projection to check what was issued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BRIRIBEX.Model.Enum;
using LantaRo;
using Microsoft.WindowsAzure.Storage.Blob;
using WSGSharp;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>
    /// LantaRo's transmittal jobs through Repository against the services stand-in; each test
    /// works in a repository of its own, logged on as tester@example.com.
    /// </summary>
    [Collection("Services")]
    public class LantaRoTests
    {
        private const string c_me = "tester@example.com";
        private readonly ServicesFixture m_services;
        /// <summary>
        /// xUnit builds a new instance for every test, so this id, and the repository under it, are
        /// new for each test.
        /// </summary>
        private readonly string m_repositoryId = "Proj--" + Guid.NewGuid().ToString("N");
        private readonly Repository m_repository;

        public LantaRoTests(ServicesFixture services)
        {
            m_services = services;
            m_repository = new Repository(services.BaseUrl, m_repositoryId, new Uri(services.BaseUrl), c_me, "secret");
        }

        /// <summary>
        /// Projects are made by the service, not through an accessor: this writes one to the
        /// gateway directly.
        /// </summary>
        private LantaRo.Project CreateProject(string name)
        {
            using (var client = new Client(m_services.BaseUrl, m_repositoryId, "BtsSchema", Repository.Version))
            {
                // Maps the Project class to the gateway's Proj class so Create knows where to
                // write. The lambda limits the request to Name and IsEnabled.
                client.RegisterType(typeof(LantaRo.Project), "Proj");
                return client.Create(new LantaRo.Project { Name = name, IsEnabled = true }, x => new { x.Name, x.IsEnabled }, null, m_repository.AuthHeaders);
            }
        }

        private LantaRo.File Upload(string name, byte[] content)
        {
            // The upload takes three steps in this order. The start call returns a blob URI and a
            // transaction id. The bytes go straight to that URI through the storage SDK. The end
            // call names the file and returns it.
            var upload = m_repository.Operations.UploadStart(m_repositoryId);
            new CloudBlockBlob(new Uri(upload.UploadUri)).UploadFromByteArrayAsync(content, 0, content.Length).GetAwaiter().GetResult();
            return m_repository.Operations.UploadEnd(m_repositoryId, upload.UploadTransactionId, name);
        }

        [Fact]
        public void PurposeByFilterAndProjectWithTemplates()
        {
            var project = CreateProject("Alpha");
            var purpose = m_repository.ProjectPurposes.Create(m_repositoryId, "For review", project.Id);
            m_repository.ProjectPurposes.Create(m_repositoryId, "For construction", project.Id);
            var set = m_repository.ProjectPackageItemAttributeTemplatesSets.Create(m_repositoryId, "Documents", PackageItemAttributeTemplatesSetType.TransmittalDocumentPropertyTemplateSet, project.Id);
            m_repository.ProjectSetItemAttributeTemplates.Create(m_repositoryId, "File name", AttributeDataType.String, FileSystemAttributeType.FileName, true, false, new List<PredefinedValue>(), set.Id, project.Id);

            // Two purposes exist, so the filter on Name has to pick the one made first.
            Assert.Equal(purpose.Id, m_repository.ProjectPurposes.Get(m_repositoryId, x => x.Name == "For review").Id);
            // The expand expression pulls the template sets and their templates in one read. The
            // single set must hold the single template made above.
            var read = m_repository.Projects.Get(m_repositoryId, project.Id, x => x.PackageItemAttributeTemplatesSets.Select(s => s.ItemAttributeTemplates));
            var template = Assert.Single(Assert.Single(read.PackageItemAttributeTemplatesSets).ItemAttributeTemplates);
            Assert.Equal(FileSystemAttributeType.FileName, template.FileSystemAttributeType);
        }

        [Fact]
        public async Task UploadGivesFileWithWhatWasSent()
        {
            var content = Encoding.UTF8.GetBytes("drawing A-101, revision 3");

            var file = Upload("A-101.pdf", content);

            Assert.Equal(content.Length, m_repository.Files.Get(m_repositoryId, file.Id).Size);
            using (var http = new HttpClient())
                Assert.Equal(content, await http.GetByteArrayAsync(file.Url));
        }

        [Fact]
        public void DraftWithItemAttributeAndRecipientIsIssued()
        {
            var project = CreateProject("Beta");
            var purpose = m_repository.ProjectPurposes.Create(m_repositoryId, "For review", project.Id);
            foreach (var person in new[] { new[] { "ann@example.com", "Ann", "Archer" }, new[] { "bob@example.com", "Bob", "Baker" }, new[] { c_me, "Anna", "Tester" } })
            {
                var account = m_repository.Accounts.Create(m_repositoryId, person[0], person[1], person[2]);
#pragma warning disable CS0618 // the accessor's create is the way to make a participant here
                m_repository.ProjectParticipants.Create(m_repositoryId, true, true, true, ProjectParticipantRole.TeamMember, "Engineer", account.Id, project.Id);
#pragma warning restore CS0618
            }
            var file = Upload("A-101.pdf", Encoding.UTF8.GetBytes("drawing"));

            // The search text is upper case. The test expects exactly one possible recipient,
            // which later turns out to be the first account, even though the logged-on user's own
            // first name also contains these letters.
            var recipient = Assert.Single(m_repository.Operations.GetPossibleRecipients(m_repositoryId, project.Id, false, "ANN"));
            var request = new Operations.SaveDraftRequest(null, "Transmittal 1", project.Id, purposeTemplateId: purpose.Id);
            var itemId = Guid.NewGuid();
            request.Items.Add(new Operations.DraftItem { Id = itemId, FileId = file.Id, Type = PackageItemType.Document });
            // The attribute is tied to the item by the id chosen above and to the template by
            // sequence number 0.
            request.Attributes.Add(new Operations.DraftAttribute { ItemId = itemId, TemplateSequenceNumber = 0, Value = "A-101" });
            request.Recipients.Add(new Operations.DraftRecipient { PersonEmail = recipient.PersonEmail, PersonRole = recipient.PersonRole, PersonRoleTitle = recipient.PersonRoleTitle });
            var packageId = m_repository.Operations.SaveDraft(m_repositoryId, request);

            var tasks = m_repository.Operations.BeginIssue(m_repositoryId, packageId);
            // Polls at most 20 times. An in-progress WaitingForConfirmation task is answered only
            // once every task before it in the list is Done, and the task list that answer returns
            // replaces the polled one.
            for (int i = 0; i < 20 && !tasks.All(x => x.State == IssueTaskState.Done); i++)
            {
                tasks = m_repository.Operations.CheckIssuingStatus(m_repositoryId, packageId);
                var waiting = tasks.FirstOrDefault(x => x.TaskType == IssueTaskType.WaitingForConfirmation && x.State == IssueTaskState.InProgress);
                if (waiting != null && tasks.TakeWhile(x => x != waiting).All(x => x.State == IssueTaskState.Done))
                    tasks = m_repository.Operations.RespondIssueTask(m_repositoryId, packageId, waiting.TaskType, waiting.TaskId, true, false);
            }

            // Every IssueTaskType value must appear once, in the order the enum declares them, and
            // all must be Done.
            Assert.Equal(Enum.GetValues<IssueTaskType>(), tasks.Select(x => x.TaskType));
            Assert.All(tasks, x => Assert.Equal(IssueTaskState.Done, x.State));
            // The projection reads just the fields checked below, including each item's file and
            // attributes.
            var package = m_repository.OutgoingPackages.Get(m_repositoryId, packageId, x => new { x.Name, x.IssueStatus, x.PackageRecipients, Items = x.Items.Select(i => new { i.File, i.Attributes }) });
            Assert.Equal(IssueStatus.Issued, package.IssueStatus);
            Assert.Equal("ann@example.com", Assert.Single(package.PackageRecipients).PersonEmail);
            var item = Assert.Single(package.Items);
            Assert.Equal("A-101.pdf", item.File.Name);
            Assert.Equal("A-101", Assert.Single(item.Attributes).Value);
        }
    }
}
