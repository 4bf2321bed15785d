using System;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// <para type="synopsis">Creates a new ProjectWise flat set file.</para>
    /// <para type="description">This command will create a new ProjectWise flat set file.</para>
    /// <para type="examples">
    /// <para>Creates a new ProjectWise flatset file.</para>
    /// <para>PS C:\</para>
    /// <code>New-PWDocumentFlatSet -FolderPath "Locations:ProcessingDirectory\Shapefile" -SetName "NewFlatSet" -SetDescription "New Flat Set Description" -SetMemberName "Countries.shp" -SetMemberPath "Locations:ProcessingDirectory\Shapefile" -CheckOut "$true"</code>
    /// </para>
    /// <para></para>
    /// </summary>

    [Cmdlet(VerbsCommon.New, "PWDocumentFlatSet")]
    public class NewPWFlatSet : Cmdlet
    {
        /// <summary>
        /// <para type="description">Specifies the folder path in which to create the new set file.</para>
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = true,
           HelpMessage = "Folder path of folder where the new flat set file will be created.")]
        public string FolderPath { get; set; }

        /// <summary>
        /// <para type="description">Specifies the name of the new set file.</para>
        /// </summary>
        [Parameter(Position = 1, HelpMessage = "Name of new set file.", Mandatory = true, ValueFromPipeline = false)]
        public string SetName { get; set; }

        /// <summary>
        /// <para type="description">Specifies the description of the new set file.</para>
        /// </summary>
        [Parameter(Position = 1, HelpMessage = "Description of new flat set file.", Mandatory = false, ValueFromPipeline = false)]
        public string SetDescription { get; set; }

        /// <summary>
        /// <para type="description">Specifies the name of the member to be added to the new set file.</para>
        /// </summary>
        [Parameter(Position = 1, HelpMessage = "Name of the document to be added to the new flat set file.", Mandatory = true, ValueFromPipeline = false)]
        public string SetMemberName { get; set; }

        /// <summary>
        /// <para type="description">Specifies the path of the member to be added to the new set file.</para>
        /// </summary>
        [Parameter(Position = 1, HelpMessage = "Folder path of the member to be added to the new flat set file.", Mandatory = true, ValueFromPipeline = false)]
        public string SetMemberPath { get; set; }

        /// <summary>
        /// <para type="description">Specifies the department the member is in that is to be added to the new set file.</para>
        /// </summary>
        [Parameter(Position = 1, HelpMessage = "Department attribute value of the member to be added to the new flat set file.", Mandatory = false, ValueFromPipeline = false)]
        public string SetMemberDepartment { get; set; }

        /// <summary>
        /// <para type="description">Specifies whether to checkout the member being added to the new set file.</para>
        /// </summary>
        [Parameter(HelpMessage = "When included, the member will be set to checkout.", Mandatory = false, ValueFromPipeline = false)]
        public SwitchParameter CheckOut
        {
            get { return bCheckOut; }
            set { bCheckOut = value; }
        }
        /// <summary>
        /// Backing field for CheckOut; false by default, and passed straight to the flat set
        /// creation.
        /// </summary>
        private bool bCheckOut = false;

        /// <summary>
        /// This method gets called once for each cmdlet in the pipeline when the pipeline starts executing
        /// </summary>
        protected override void ProcessRecord()
        {
            // make sure we are logged in
            if (PWWrapper.aaApi_GetActiveDatasource() == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            try
            {                
                // get folder id of where the new set will be created
                int iFolderID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
                // Unlike the other cmdlets, this resolves names with aaApi_GetProjectIdByNamePath,
                // which reports failure as -1.
                if (iFolderID == -1)
                {
                    // failed to select folder
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    this.WriteError(new ErrorRecord(ex, "Failed to select project.", ErrorCategory.NotSpecified, this.FolderPath));
                    this.WriteObject(false);
                    return;
                }
                this.WriteVerbose(string.Format("Project ID of folder to create new flat set file in: '{0}'", iFolderID.ToString()));

                // get department id
                int iDocSetDocId = -1;
                int iDocSetObjId = -1;
                int iDepartmentId = -1;
                // A department name that matches nothing leaves the id at -1 without an error, and
                // that value goes to the create call.
                if (!string.IsNullOrEmpty(SetMemberDepartment))
                {
                    // get all departments
                    int iNumDepartments = PWWrapper.aaApi_SelectAllDepartments();
                    for (int i = 0; i < iNumDepartments; i++)
                    {
                        string strDepartmentName = PWWrapper.aaApi_GetDepartmentStringProperty(PWWrapper.DepartmentProperty.DEPARTMENT_NAME, i);
                        // Department names are compared case-insensitively; the first match wins.
                        if (this.SetMemberDepartment.ToLower().Equals(strDepartmentName.ToLower()))
                        {
                            // found matching department
                            iDepartmentId = PWWrapper.aaApi_GetDepartmentId(i);
                            break;
                        }
                    }
                }

                // get description
                string strSetDesc = string.IsNullOrEmpty(this.SetDescription) ? string.Empty : this.SetDescription;

                // get member info for flat set
                int iMemFolderId = PWWrapper.aaApi_GetProjectIdByNamePath(this.SetMemberPath);
                if (iMemFolderId == -1)
                {
                    // failed to select folder
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    this.WriteError(new ErrorRecord(ex, "Failed to select member project.", ErrorCategory.NotSpecified, this.SetMemberPath));
                    this.WriteObject(false);
                    return;
                }
                this.WriteVerbose(string.Format("Project ID of folder containing set member to be added to the new flat set file: '{0}'", iMemFolderId.ToString()));

                // get the member ID to be added to the set
                int iMemDocId = -1;
                // The member is looked up by name in its own folder; a zero handle means no such
                // document.
                IntPtr hBuffer = PWWrapper.aaApi_SelectDocumentDataBufferByNameProp(iMemFolderId, null, SetMemberName, null, null);
                if (hBuffer == IntPtr.Zero)
                {
                    // failed to select document
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    this.WriteError(new ErrorRecord(ex, "Failed to select member file.", ErrorCategory.NotSpecified, this.SetMemberName));
                    this.WriteObject(false);
                    return;
                }
                // DOCUMENT_DOC_NO from the first row is taken as the member id, so a name matching
                // several rows uses the first one.
                iMemDocId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(hBuffer, Convert.ToInt32(PWWrapper.DocumentProperty.DOCUMENT_DOC_NO), 0);
                this.WriteVerbose(string.Format("Document ID of set member to be added to the new flat set file: '{0}'", iMemDocId.ToString()));
                // The buffer is only freed on this path; the early returns above exit before it is
                // allocated.
                PWWrapper.aaApi_DmsDataBufferFree(hBuffer);

                this.WriteVerbose(string.Format("Preparing to create new flat set file: '{0}'", this.SetName));
                // The set gets exactly one member; the new document and object ids come back
                // through the ref arguments but are not used.
                if (!PWWrapper.aaApi_CreateFlatSet(iFolderID, ref iDocSetDocId, ref iDocSetObjId, iDepartmentId, this.SetName,
                                                    strSetDesc, iMemFolderId, iMemDocId, bCheckOut))
                {
                    // failed to create new flat set
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    this.WriteError(new ErrorRecord(ex, "Failed to create flat set file.", ErrorCategory.NotSpecified, this.SetName));
                    this.WriteObject(false);
                    return;
                }
                this.WriteVerbose(string.Format("Completed creating new flat set file: '{0}'", this.SetName));
            }
            catch (Exception ex)
            {
                this.WriteError(new ErrorRecord(ex, "Failed to create flat set file.", ErrorCategory.NotSpecified, this.SetName));
                this.WriteObject(false);
                return;
            }
            // true is written only when no failure path has returned, so callers get exactly one
            // boolean.
            this.WriteObject(true);
        }
    }
}
