using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management.Automation;
using BRIRIBEX.Model.Enum;

namespace DALVERIO
{
    /// <summary>
    /// Connected projects: projects of the cloud transmittal service that datasource folders (rich
    /// projects) are linked to. A connected project's id is also its repository id on the service.
    /// The link of a folder to its connected project is kept in the datasource.
    /// </summary>
    public static class ConnectedProjectAdapter
    {
        /// <summary>The transmittal service's address, as the service directory gives it (as in ConnectionClientToken).</summary>
        private static string TransmittalServiceUrl
        {
            get { return new Bentley.Connect.Client.API.V1.ConnectClientAPI().GetBuddiUrl("BTSSvc.URL"); }
        }

        /// <summary>
        /// Puts the module's folder, where the native client libraries are, first in the PATH of
        /// the process when it is not there yet.
        /// </summary>
        public static void InitializePath()
        {
            string folder = Path.GetDirectoryName(typeof(ConnectedProjectAdapter).Assembly.Location);
            string path = System.Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            if (!path.Split(Path.PathSeparator).Contains(folder))
                System.Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
        }

        /// <summary>
        /// The connected project the folder is linked to, or the empty Guid.
        /// </summary>
        public static Guid GetConnectedProjectId(int projectId)
        {
            return PWWrapper.GetConnectedProjectGuid(projectId);
        }

        /// <summary>
        /// Lower-case letters and digits, drawn at random.
        /// </summary>
        public static string GetRandomString(int length)
        {
            return DALVERIO.GetRandomString.GetARandomString(length, DALVERIO.GetRandomString.LOWER_CASE + "0123456789");
        }

        /// <summary>
        /// Signs in (the signed-in user, or else the account given) and opens the transmittal
        /// service.
        /// </summary>
        private static LantaRo.Repository Open(string user, string password, out string token)
        {
            string serialized = ConnectionClientToken.GetToken(user, password);
            if (string.IsNullOrEmpty(serialized))
                throw new InvalidOperationException("Could not sign in to the connected project service.");
            token = "Token " + serialized;
            return new LantaRo.Repository(TransmittalServiceUrl);
        }

        /// <summary>
        /// A new connected project on the service, with its name, number and properties. With
        /// bMakeUnique the name gets a time stamp and the number is made of the time stamp and
        /// random characters.
        /// </summary>
        public static Guid CreateProject(string name, string number, Dictionary<string, string> properties, bool bEnabled, bool bClassificationRequired, bool bMakeUnique,
            string user, string password)
        {
            string stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (bMakeUnique)
                name = string.Format("{0} ({1})", name, stamp);
            if (bMakeUnique || string.IsNullOrEmpty(number))
                number = string.Format("{0}_{1}", stamp, GetRandomString(10));

            string token;
            LantaRo.Repository service = Open(user, password, out token);
            Guid id = Guid.NewGuid();
            string repositoryId = id.ToString();
            service.Operations.GetOrCreateProjectByBcKey(id, null, token);
            service.Projects.Update(repositoryId, id, new LantaRo.Project { Name = name, Code = number, IsEnabled = bEnabled, IsClassificationRequired = bClassificationRequired },
                x => new { x.Name, x.Code, x.IsEnabled, x.IsClassificationRequired }, token);
            foreach (KeyValuePair<string, string> property in properties ?? new Dictionary<string, string>())
                service.ProjectAttributes.Create(repositoryId, property.Key, AttributeDataType.String, property.Value, id, token);
            BPSUtilities.WriteLog("Created connected project '{0}' ({1}), number '{2}'", name, id, number);
            return id;
        }

        /// <summary>
        /// A new connected project for the folder, linked to it. With no name the folder's name is
        /// taken.
        /// </summary>
        public static Guid AssociatePWProjectWithNewConnectProject(int projectId, string user, string password, string name, string number,
            Dictionary<string, string> properties, bool bMakeUnique)
        {
            if (string.IsNullOrEmpty(name))
                name = PWWrapper.GetProjectNamePath2(projectId).Split('\\').Last();
            Guid id = CreateProject(name, number, properties, true, false, bMakeUnique, user, password);
            if (!PWWrapper.SetConnectedProjectGuid(projectId, id))
                throw new InvalidOperationException(PWWrapper.aaApi_GetLastErrorMessage());
            BPSUtilities.WriteLog("'{0}' is linked to connected project {1}", PWWrapper.GetProjectNamePath2(projectId), id);
            return id;
        }

        /// <summary>
        /// Makes the people with these emails participants of the connected project, with the
        /// rights the switches give; an administrator is its document controller.
        /// </summary>
        public static void AddUsersToProject(Guid connectedProjectId, List<string> emails, bool bReview, bool bIssue, bool bReceive, bool bAdmin,
            string user, string password)
        {
            string token;
            LantaRo.Repository service = Open(user, password, out token);
            string[] titles = { bReview ? "Document Reviewer" : null, bIssue ? "Document Issuer" : null, bReceive ? "Document Recipient" : null, bAdmin ? "Project Administrator" : null };
            string roleTitle = string.Join(", ", titles.Where(x => x != null));
            var participants = emails.Distinct(StringComparer.OrdinalIgnoreCase).Select(x => new LantaRo.Operations.ProjectParticipantToCreate
            {
                Email = x,
                CanReview = bReview,
                CanIssue = bIssue,
                CanReceive = bReceive,
                Role = bAdmin ? ProjectParticipantRole.DocumentController : ProjectParticipantRole.TeamMember,
                RoleTitle = roleTitle
            });
            foreach (var created in service.Operations.CreateProjectParticipants(connectedProjectId.ToString(), participants, true, token))
            {
                if (created.Item2 == null)
                    BPSUtilities.WriteLog("'{0}' was not added to connected project {1}", created.Item1.Email, connectedProjectId);
                else
                    BPSUtilities.WriteLog("'{0}' is a participant of connected project {1} ({2})", created.Item1.Email, connectedProjectId, roleTitle);
            }
        }

        /// <summary>
        /// Writes the transmittals sent from the connected projects of the folders to an XLSX
        /// workbook, one row per transmittal; folders without a connected project are skipped.
        /// bSizeColumns sizes the columns to their contents.
        /// </summary>
        public static void DMTransmittalsReportProcess(SortedList<int, int> projectIds, string outputFileName, string user, string password, SwitchParameter openFile,
            bool bSizeColumns)
        {
            DataTable table = new DataTable("Transmittals");
            foreach (string column in new[] { "FolderPath", "ConnectedProjectId", "TransmittalId", "Transmittal", "IssueStatus", "IssuedDate", "Documents", "Recipients" })
                table.Columns.Add(column);

            LantaRo.Repository service = null;
            string token = null;
            foreach (int projectId in projectIds.Keys)
            {
                Guid connectedProjectId = GetConnectedProjectId(projectId);
                string path = PWWrapper.GetProjectNamePath2(projectId);
                if (connectedProjectId == Guid.Empty)
                {
                    BPSUtilities.WriteLog("'{0}' is not a connected project", path);
                    continue;
                }
                if (service == null)
                    service = Open(user, password, out token);
                var packages = service.OutgoingPackages.GetAll(connectedProjectId.ToString(), x => new { x.Id, x.Name, x.IssueStatus, x.IssuedDate, x.Items, x.PackageRecipients }, 0, 0, token).ToList();
                foreach (LantaRo.OutgoingPackage package in packages)
                {
                    table.Rows.Add(path, connectedProjectId.ToString(), package.Id.ToString(), package.Name, package.IssueStatus.ToString(),
                        package.IssuedDate.HasValue ? package.IssuedDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty,
                        string.Join("; ", (package.Items ?? new LantaRo.OutgoingPackageItem[0]).Select(x => x.Name)),
                        string.Join("; ", (package.PackageRecipients ?? new LantaRo.OutgoingPackageRecipient[0]).Select(x => x.PersonEmail)));
                }
                BPSUtilities.WriteLog("'{0}': {1} transmittals", path, packages.Count);
            }

            DataSet report = new DataSet();
            report.Tables.Add(table);
            bool written = bSizeColumns ? XLSXDataSetTools.DataSetToXLSX(report, outputFileName) : XLSXDataSetTools.DataSetToXLSXFast(report, outputFileName);
            if (written && openFile)
                Process.Start(new ProcessStartInfo(outputFileName) { UseShellExecute = true });
        }
    }
}
