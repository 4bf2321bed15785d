/*
 * Changes which members of one resource type a ProjectWise rich project folder carries, by calling
 * dmscli.dll directly. ProcessRecord first requires an active datasource. It then resolves the
 * folder path to a project ID and the type name to a numeric type ID. Next it either deletes the
 * type's entries (Inherit), deletes them and writes one entry with member ID 0 (None), or looks up
 * the named member and writes it. CommonProjectResourceMethods holds the two name-to-ID lookups;
 * the member lookup walks the datasource's full list of that kind and compares names
 * case-insensitively. Failures are written to the log, not raised as PowerShell errors.
 */
using System;
using System.Management.Automation;
using System.Runtime.InteropServices; //Needed for the following DLLImport statements


namespace DORSALIA
{
    using PWWrapper = DALVERIO.PWWrapper;

    /// <summary>
    /// The cmdlet sets, inherits or clears the resources of a given type on a rich project.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "PWRichProjectResource")]
    public class SetPWRichProjectResource : PSCmdlet
    {
        #region Custom DLL Import Functions

        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr aaApi_SelectProjectResourcesDataBuffer(Int32 projId, Int32 resType);

        /// <summary>
        /// A false return from this call or the delete below is logged by ProcessRecord as a
        /// failure for the current folder.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_CreateProjectResources(Int32 projId, Int32 resType, Int32 resId, Int32 flags);

        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_DeleteProjectResources(Int32 projId, Int32 resType, Int32 resId);

        #endregion

        /// <summary>
        /// Backing fields for the Inherit and None switches; both start false, so without either
        /// switch ProcessRecord takes the add-member path.
        /// </summary>
        private bool bInherit = false;
        private bool bNone = false;

        #region Cmdlet Parameters

        /// <summary>
        /// Bound from the pipeline, so ProcessRecord runs once for each incoming folder path.
        /// </summary>
        [Parameter(
                   Position = 0,
                   HelpMessage = "The rich project folder path to retrieve resource data for.",
                   Mandatory = true,
                   ValueFromPipeline = true)]
        public string FolderPath { get; set; }

        /// <summary>
        /// ValidateSet limits input, in any letter case, to the seven names that getResourceTypeID
        /// maps, so its -1 default is not reached through this parameter.
        /// </summary>
        [Parameter(
                   Position = 1,
                   HelpMessage = "Specific resource type.",
                   Mandatory = true)]
        [ValidateSet("application", "department", "environment", "storagearea", "view", "workflow", "workspaceprofile", IgnoreCase = true)]
        public string ResourceType { get; set; }


        /// <summary>
        /// Required even when Inherit or None is given, although only the add-member path reads it.
        /// </summary>
        [Parameter(
                   Position = 1,
                   HelpMessage = "Specific resource name.",
                   Mandatory = true)]
        public string ResourceMemberName { get; set; }


        [Parameter(HelpMessage = "When included, the resource will be set to inherit.")]
        public SwitchParameter Inherit
        {
            get { return bInherit; }
            set { bInherit = value; }
        }

        [Parameter(HelpMessage = "When included, the all resources for the resource type will be deleted and set to none.")]
        public SwitchParameter None
        {
            get { return bNone; }
            set { bNone = value; }
        }


        #endregion


        protected override void ProcessRecord()
        {
            // Every native call below needs an active datasource session; without one the cmdlet
            // only logs and returns.
            IntPtr iptrActiveDS = PWWrapper.aaApi_GetActiveDatasource();
            if (iptrActiveDS == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            try
            {
                Int32 iProjectId = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
                Int32 resType = -1;

                string sResourceType = ResourceType;
                // Null is turned into an empty string so the single empty check further down
                // covers both cases.
                string sResourceName = ResourceMemberName == null ? string.Empty : ResourceMemberName;

                resType = CommonProjectResourceMethods.getResourceTypeID(sResourceType);

                Int32 resId = 0;
                Int32 flags = 0;
                // Both switches start by removing the type's existing entries; when both are given
                // the None write also runs, so None wins.
                if ((bInherit == true) || (bNone == true))
                {
                    // The delete gets -1 in place of a member ID; if it fails, nothing more is
                    // written for this folder.
                    if (aaApi_DeleteProjectResources(iProjectId, resType, -1) == false)
                    {
                        BPSUtilities.WriteLog(string.Format("Failed to set resource type '{0}' to inherit.", sResourceType));
                        return;
                    }

                    // None follows the delete with one create call using member ID 0 and flags 0;
                    // this write is the only thing that separates None from Inherit.
                    if (bNone == true)
                    {
                        if (aaApi_CreateProjectResources(iProjectId, resType, resId, flags) == false)
                        {
                            BPSUtilities.WriteLog(string.Format("Failed to set resource type '{0}' to none.", sResourceType));
                        }
                    }
                }
                else
                {
                    // The add path needs a name; without one it logs and returns before any lookup
                    // or write.
                    if (sResourceName == string.Empty)
                    {
                        BPSUtilities.WriteLog("A resource name needs to be included.");
                        return;
                    }
                    // A name that matches nothing, or any workspaceprofile name, comes back as -1
                    // and is still passed to the create call.
                    resId = CommonProjectResourceMethods.getResourceMemberID(sResourceType, sResourceName);
                    if (aaApi_CreateProjectResources(iProjectId, resType, resId, flags) == false)
                    {
                        BPSUtilities.WriteLog(string.Format("Failed to add resource member '{0}' to resource type '{1}' to none.", sResourceName, sResourceType));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the lookups or native calls lands here; the full exception
                // text goes to the log and nothing is rethrown.
                BPSUtilities.WriteLog("Error encountered attempting to add to userlist owners.");
                BPSUtilities.WriteLog("Detail: {0}", ex.ToString());
            }
        }
    }

    /// <summary>
    /// Static lookups that turn the user-facing names into the numeric IDs the native resource
    /// calls take.
    /// </summary>
    public class CommonProjectResourceMethods
    {

        /// <summary>
        /// Lower-cases the name and maps the seven ValidateSet names to 1 through 7 in that order.
        /// For example, "StorageArea" becomes "storagearea" and then 4. Any other text gives -1,
        /// and a null name throws from ToLower.
        /// </summary>
        public static int getResourceTypeID(string sResourceType)
        {
            int result = -1;
            switch (sResourceType.ToLower())
            {
                case "application":
                    result = 1;
                    break;
                case "department":
                    result = 2;
                    break;
                case "environment":
                    result = 3;
                    break;
                case "storagearea":
                    result = 4;
                    break;
                case "view":
                    result = 5;
                    break;
                case "workflow":
                    result = 6;
                    break;
                case "workspaceprofile":
                    result = 7;
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Selects the whole list for the type, then scans it by row index, comparing each name
        /// case-insensitively with the requested one and taking the ID at the matching row. The
        /// list loops keep scanning after a match, so with duplicate names the last match's ID is
        /// returned. No match, workspaceprofile or an unknown type all return -1.
        /// </summary>
        public static int getResourceMemberID(string sResourceType, string sResourceMemberName)
        {
            int result = -1;
            int iCount = -1;
            int i = 0;
            string sMember = string.Empty;
            switch (sResourceType.ToLower())
            {
                case "application":
                    iCount = PWWrapper.aaApi_SelectAllApplications();
                    i = 0;
                    while (i < iCount)
                    {
                        // The property and ID getters read the list selected just above by row
                        // index, so the select must run before the loop.
                        sMember = PWWrapper.aaApi_GetApplicationStringProperty(PWWrapper.ApplicationProperty.Name, i);
                        if (sMember.ToLower().Equals(sResourceMemberName.ToLower()))
                        {
                            result = PWWrapper.aaApi_GetApplicationId(i);
                        }
                        i++;
                    }
                    break;
                case "department":
                    iCount = PWWrapper.aaApi_SelectAllDepartments();
                    i = 0;
                    while (i < iCount)
                    {
                        sMember = PWWrapper.aaApi_GetDepartmentStringProperty(PWWrapper.DepartmentProperty.Name, i);
                        if (sMember.ToLower().Equals(sResourceMemberName.ToLower()))
                        {
                            result = PWWrapper.aaApi_GetDepartmentId(i);
                        }
                        i++;
                    }
                    break;
                case "environment": // access environment list, environment name is 5
                    iCount = PWWrapper.aaApi_SelectAllEnvs(false);
                    i = 0;
                    while (i < iCount)
                    {
                        sMember = PWWrapper.aaApi_GetEnvStringProperty(PWWrapper.EnvironmentProperty.Name, i);
                        if (sMember.ToLower().Equals(sResourceMemberName.ToLower()))
                        {
                            result = PWWrapper.aaApi_GetEnvId(i);
                        }
                        i++;
                    }
                    break;
                case "storagearea":
                    iCount = PWWrapper.aaApi_SelectAllStorages();
                    i = 0;
                    while (i < iCount)
                    {
                        sMember = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.nName, i);
                        if (sMember.ToLower().Equals(sResourceMemberName.ToLower()))
                        {
                            result = PWWrapper.aaApi_GetStorageId(i);
                        }
                        i++;
                    }
                    break;
                case "view":
                    // The views select takes this GUID by reference and returns a data buffer that
                    // this method must free.
                    Guid view_1 = new Guid("2073fbc1-2fbf-496f-9de0-015ab4010e94");
                    IntPtr dmsDataBufferViews = PWWrapper.aaApi_SelectAllViews(ref view_1);
                    // A failed select is logged and leaves result at -1.
                    if (dmsDataBufferViews == IntPtr.Zero)
                    {
                        BPSUtilities.WriteLog("Failed to select all Views.");
                        break;
                    }

                    iCount = PWWrapper.aaApi_DmsDataBufferGetCount(dmsDataBufferViews);
                    i = 0;
                    while (i < iCount)
                    {
                        // For row i of the buffer, property index 4 supplies the name compared
                        // here and index 1 the ID returned.
                        sMember = PWWrapper.aaApi_DmsDataBufferGetStringProperty(dmsDataBufferViews, 4, i);
                        if (sMember.ToLower().Equals(sResourceMemberName.ToLower()))
                        {
                            result = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(dmsDataBufferViews, 1, i);
                            // Unlike the other cases, this stops at the first match; the break
                            // leaves only the while loop, so the buffer is still freed below.
                            break;
                        }
                        i++;
                    }
                    PWWrapper.aaApi_DmsDataBufferFree(dmsDataBufferViews);
                    break;
                case "workflow":
                    iCount = PWWrapper.aaApi_SelectAllWorkflows();
                    i = 0;
                    while (i < iCount)
                    {
                        sMember = PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.Name, i);
                        if (sMember.ToLower().Equals(sResourceMemberName.ToLower()))
                        {
                            result = PWWrapper.aaApi_GetWorkflowId(i);
                        }
                        i++;
                    }
                    break;
                // No lookup is made for this type, so it always yields -1.
                case "workspaceprofile":
                    break;
                default:
                    break;
            }
            return result;
        }
    }
}
