/*
 * Runs one end-to-end scenario in order: it builds a storage area, a rich project folder and two
 * documents, links the folder to a connected project, adds internal and external users, sends a
 * transmittal and writes an outgoing-transmittal report. It then reads the results back through
 * the repository client and the workbook. The constructor points both service URLs at the
 * fixture's base address, so the module's cmdlets and the direct client reach the same host. The
 * last part deletes one stored file and checks the two errors that a second transmittal produces.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using BRIRIBEX.Model.Enum;
using ClosedXML.Excel;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>Connected projects and transmittals, against the services stand-in.</summary>
    [Collection("Module")]
    public class TransmittalTests : IClassFixture<ServicesFixture>
    {
        /// <summary>
        /// Sign-in arguments appended to each connected-project command; the password is turned
        /// into a secure string inside the PowerShell command itself.
        /// </summary>
        private const string c_signIn = "-ConnectedProjectUser issuer@example.com -ConnectedProjectPassword (ConvertTo-SecureString secret -AsPlainText -Force)";
        private readonly ModuleFixture m_module;
        private readonly ServicesFixture m_services;

        public TransmittalTests(ModuleFixture module, ServicesFixture services)
        {
            m_module = module;
            m_services = services;
            // Set before any command runs, so that the module's transmittal and IMS calls both go
            // to the fixture's host.
            System.Environment.SetEnvironmentVariable("DALVERIO_TRANSMITTAL_URL", services.BaseUrl);
            System.Environment.SetEnvironmentVariable("DALVERIO_IMS_URL", services.BaseUrl);
        }

        [Fact]
        public void FolderLinkedToConnectedProjectSendsTransmittalAndReportsIt()
        {
            string files = Directory.CreateDirectory(Path.Combine(m_module.Folder, "J29Files")).FullName;
            File.WriteAllText(Path.Combine(files, "A-101.txt"), "plan A-101, revision 3");
            File.WriteAllText(Path.Combine(files, "B-201.txt"), "section B-201");
            RichProjectTests.NewProjectType("J29Site");
            m_module.Run("New-PWStorageArea J29S localhost '{0}'", Path.Combine(m_module.Folder, "J29S"));
            m_module.Run(@"New-PWFolder 'J29\Bridge' J29S; New-PWRichProject -InputFolder (Get-PWFolders -FolderPath 'J29\Bridge' -JustOne) -UpgradeIfExists -ProjectType J29Site");
            m_module.Run(@"New-PWDocument -FolderPath 'J29\Bridge' -FilePath '{0}'; New-PWDocument -FolderPath 'J29\Bridge' -FilePath '{1}'", Path.Combine(files, "A-101.txt"), Path.Combine(files, "B-201.txt"));
            // Adds two users that the 'j29*' match picks up later; only the one with an email
            // shows up among the possible recipients asserted below.
            Assert.True(global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement("insert into dms_user (o_username, o_type, o_email) values ('j29ann', 'P', 'ann@example.com'), ('j29bob', 'P', null)"));

            // The single pipeline result is the connected project's Guid, used both as the context
            // id and as the project id in the client calls below.
            Guid id = (Guid)m_module.Run(@"Get-PWFolders -FolderPath 'J29\Bridge' -JustOne | Add-PWConnectedProject -ConnectedProjectName Bridge -Location Leeds " + c_signIn).Single().BaseObject;
            Assert.Equal(id, (Guid)m_module.Run(@"Get-PWFolders -FolderPath 'J29\Bridge' -JustOne | Get-PWConnectedProjectId").Single().BaseObject);
            m_module.Run(@"Get-PWUsersByMatch -UserName 'j29*' | Add-PWUsersToConnectedProject -FolderPath 'J29\Bridge' -Receive " + c_signIn);
            m_module.Run(@"Add-PWExternalUsersToConnectedProject 'J29\Bridge' 'cy@example.org' -Review -Issue " + c_signIn);
            // Sends every document found in the folder to one recipient; the returned Guid is the
            // package id that OutgoingPackages is queried with.
            var packageId = (Guid)m_module.Run(@"New-PWDMTransmittal -InputDocument (Get-PWDocumentsBySearch -FolderPath 'J29\Bridge') -ConnectedProjectId {0} -TransmittalName 'For construction' -SendToEmails ann@example.com " + c_signIn, id).Single().BaseObject;
            string report = Path.Combine(m_module.Folder, "J29Report.xlsx");
            // This command takes the password as plain text, unlike c_signIn, and writes an .xlsx
            // file that ClosedXML opens further down.
            m_module.Run(@"Get-PWOutgoingTransmittalsReport -FolderPath 'J29\Bridge' -OutputFileName '{0}' -ConnectedProjectUser issuer@example.com -ConnectedProjectPassword secret", report);

            var service = new LantaRo.Repository(m_services.BaseUrl, id.ToString(), new Uri(m_services.BaseUrl), "tester@example.com", "secret");
            var project = service.Projects.Get(id.ToString(), id);
            Assert.Equal("Bridge", project.Name);
            Assert.True(project.IsEnabled);
            var people = service.Operations.GetPossibleRecipients(id.ToString(), id, true).OrderBy(x => x.PersonEmail).ToArray();
            // -Receive gives the recipient role, and -Review with -Issue gives two role titles
            // joined by a comma.
            Assert.Equal(new[] { "ann@example.com|Document Recipient", "cy@example.org|Document Reviewer, Document Issuer" }, people.Select(x => x.PersonEmail + "|" + x.PersonRoleTitle));
            var package = service.OutgoingPackages.Get(id.ToString(), packageId, x => new { x.Name, x.IssueStatus, x.PackageRecipients, Items = x.Items.Select(i => i.File) });
            Assert.Equal(IssueStatus.Issued, package.IssueStatus);
            Assert.Equal("ann@example.com", Assert.Single(package.PackageRecipients).PersonEmail);
            // Downloads each item's file URL so that content, not only names, is compared; results
            // are sorted because item order is not asserted.
            using (var http = new HttpClient())
                Assert.Equal(new[] { "A-101.txt|plan A-101, revision 3", "B-201.txt|section B-201" },
                    package.Items.Select(x => x.File.Name + "|" + http.GetStringAsync(x.File.Url).Result).OrderBy(x => x));

            using (var workbook = new XLWorkbook(report))
            {
                // Data is expected from row 2, and the check on row 3 below shows that exactly one
                // transmittal was reported.
                var row = workbook.Worksheet("Transmittals").Row(2);
                Assert.Equal(new[] { @"J29\Bridge", id.ToString(), packageId.ToString(), "For construction", "Issued" }, Enumerable.Range(1, 5).Select(i => row.Cell(i).GetString()));
                // Column 6 is not checked; the file names are split and sorted because their order
                // inside the cell is not fixed.
                Assert.Equal("A-101.txt; B-201.txt", string.Join("; ", row.Cell(7).GetString().Split("; ").OrderBy(x => x)));
                Assert.Equal("ann@example.com", row.Cell(8).GetString());
                Assert.True(workbook.Worksheet("Transmittals").Row(3).IsEmpty());
            }
            // The service-account token decodes to markup that carries the user name between tags.
            Assert.Contains(">other@example.com<", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(ConnectionClientToken.GetServiceAccountToken("other@example.com", "secret"))));

            // A document without its file is reported, and a draft without recipients fails the service's data check.
            File.Delete(Directory.GetFiles(Path.Combine(m_module.Folder, "J29S"), "B-201.txt", SearchOption.AllDirectories).Single());
            m_module.Run(@"New-PWDMTransmittal -InputDocument (Get-PWDocumentsBySearch -FolderPath 'J29\Bridge') -ConnectedProjectId {0} -TransmittalName Draft " + c_signIn, id);
            // The copy-out error comes first, then the validation failure, because this draft has
            // no -SendToEmails.
            Assert.Equal(new[] { "Failed to copy out 'B-201.txt'", "'DataValidation' failed with state 'Failed'" }, m_module.Errors.Select(e => e.Exception.Message));
        }
    }
}
