using static DALVERIO.CommonTypes;
using System;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// Cmdlet for retrieving the Connect ID for a connected project
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWConnectedProjectId", DefaultParameterSetName = "InputFolder")]
    public class GetConnectedProjectId : Cmdlet
    {
        /// <summary>
        /// Project wise name and project number
        /// </summary>
        [Parameter(ParameterSetName = "InputFolder", Position = 0, Mandatory = true, ValueFromPipeline = true)]
        public ProjectWiseFolder[] InputFolder
        {
            get => inputFolders;
            set => inputFolders = value; 
        }

        #region Privates
        /// <summary>
        /// Project wise input folders
        /// </summary>
        private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];
        #endregion

        /// <summary>
        /// This method gets called once for each cmdlet in the pipeline when the pipeline starts executing
        /// </summary>
        protected override void ProcessRecord()
        {
            // the project wise wrapper can be down, initialize it

            ConnectedProjectAdapter.InitializePath();

            // Nothing is written for a null or empty input array.
            if (InputFolder != null)
                if (InputFolder.Length > 0)
                {
                    // Null, non-positive or non-rich folders are skipped silently, with no error.
                    foreach (ProjectWiseFolder pwFolder in InputFolder)
                        if (pwFolder != null && pwFolder.ProjectID > 0 && pwFolder.IsRichProject)
                        {
                            // return the result
                            Guid ConnectId = ConnectedProjectAdapter.GetConnectedProjectId(pwFolder.ProjectID);
                            // The empty Guid means the project is not connected to a cloud
                            // project.
                            if (ConnectId == default(Guid))
                            {
                                WriteError(new ErrorRecord(new Exception("Not a connected project"), "Not a connected project", ErrorCategory.InvalidArgument, null));
                                // The first unconnected folder ends the loop, so later folders in
                                // the same array get no output at all.
                                break;
                            }
                            else
                            {
                                WriteObject(ConnectId);
                            }
                        }

                }
        }
    }
}
