/*
 * Reads and sets a folder's default rendition profile. Both cmdlets need an active datasource,
 * return with no output when no rendition profiles exist, and turn FolderPath into a project id.
 * Setting finds the id for ProfileName by scanning all enumerated profiles, ignoring case, and
 * passes it to the native set call. Getting asks the native layer for the folder's profile id and
 * scans the same enumeration for the matching entry. The enumeration buffer is freed after the
 * scan.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Runtime;
using System.Runtime.InteropServices;

using PWWrapper;

namespace DALVERIO
{
    #region Set-PWFolderRenditionProfile
    [Cmdlet(VerbsCommon.Set, "PWFolderRenditionProfile")]
    public class SetPWFolderRenditionProfile : PSCmdlet
    {
        #region Parameters
        /// <summary>
        /// Imported directly from rendsvcapi.dll. The code treats a false return as failure.
        /// </summary>
        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaRendsvc_SetDefaultProfileForProject(int projectID, int profileID);


        [Parameter(Mandatory = true, Position = 0, HelpMessage = "FolderPath to assign default rendition profile.")]
        public string FolderPath { get; set; }

        [Parameter(Mandatory = true, Position = 1, HelpMessage = "Rendition Profile name to apply to folder.")]
        public string ProfileName { get; set; }

        #endregion

        protected override void ProcessRecord()
        {
            StringBuilder sDSName = new StringBuilder(256);

            // A false return from the datasource name query is taken to mean there is no session.
            // The 256-character buffer is not read afterwards.
            if (!PWWrapper.aaApi_GetActiveDatasourceName(sDSName, 256))
            {
                Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                WriteError(new ErrorRecord(ex, "Not logged into to a ProjectWise datasource.", ErrorCategory.NotSpecified, "PWLogin"));
                WriteObject(false);
                return;
            }

            // Ends with only a log line and no pipeline output when no profiles are defined.
            if (Renditioning.aaRendsvc_IsAtLeastOneProfileDefined() == false)
            {
                BPSUtilities.WriteLog("No rendition profiles defined.");
                return;
            }

            int nProjectID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
            if (nProjectID == -1)
            {
                Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                WriteError(new ErrorRecord(ex, "Failed to select project.", ErrorCategory.NotSpecified, FolderPath));
                WriteObject(false);
                return;
            }

            IntPtr pProfile = IntPtr.Zero;
            // A name that the native lookup cannot find also ends the command with a log line and
            // no result object.
            if (!String.IsNullOrEmpty(ProfileName))
            {
                pProfile = Renditioning.aaRendsvc_FindProfileByName(ProfileName);

                if (pProfile == IntPtr.Zero)
                {
                    BPSUtilities.WriteLog("Rendition profile '{0}' not found", ProfileName);
                    return;
                }
            }

            // now loop through each profile to get them
            IntPtr pBuffer = Renditioning.aaRendsvc_EnumerateProfiles((Renditioning.RenditionProfileEnumFlags.Name |
                                                 Renditioning.RenditionProfileEnumFlags.Description |
                                                 Renditioning.RenditionProfileEnumFlags.ID), -1/*all profiles*/);
            bool gotAtLeastOne = true;

            // Profiles from the enumeration are walked by index. The code reads property 3 into ID
            // and property 1 into Name for each entry.
            int bufferCount = PWWrapper.aaApi_DmsDataBufferGetCount(pBuffer);
            for (int i = 0; i < bufferCount; ++i)
            {
                RenditionProfile profile = new RenditionProfile();

                profile.ID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pBuffer, 3, i);
                profile.Name = PWWrapper.aaApi_DmsDataBufferGetStringProperty(pBuffer, 1, i);

                // Names are compared after lower-casing, so a profile called PDF Out matches pdf
                // out. The first match is assigned and the loop stops.
                if (profile.Name.ToLower().Equals(ProfileName.ToLower()))
                {
                    if (aaRendsvc_SetDefaultProfileForProject(nProjectID, profile.ID) == false)
                    {
                        // The buffer is freed before the early return, so this path does not leave
                        // it allocated.
                        PWWrapper.aaApi_DmsDataBufferFree(pBuffer);
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to assign default rendition profile to project.", ErrorCategory.NotSpecified, FolderPath));
                        WriteObject(false);
                        return;
                    }
                    else
                        break;
                }
                continue;
            }

            PWWrapper.aaApi_DmsDataBufferFree(pBuffer);
            WriteObject(true);
        }

    }

    #endregion
    
    #region Get-PWFolderRenditionProfile
    [Cmdlet(VerbsCommon.Get, "PWFolderRenditionProfile")]
    public class GetPWFolderRenditionProfile : PSCmdlet
    {
        #region Parameters
        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaRendsvc_GetDefaultProfileForProject(int projectID, out int profileID);

        [Parameter(Mandatory = true, Position = 0, HelpMessage = "FolderPath to assign default rendition profile.")]
        public string FolderPath { get; set; }

        #endregion

        protected override void ProcessRecord()
        {
            StringBuilder sDSName = new StringBuilder(256);

            if (!PWWrapper.aaApi_GetActiveDatasourceName(sDSName, 256))
            {
                Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                WriteError(new ErrorRecord(ex, "Not logged into to a ProjectWise datasource.", ErrorCategory.NotSpecified, "PWLogin"));
                WriteObject(false);
                return;
            }

            if (Renditioning.aaRendsvc_IsAtLeastOneProfileDefined() == false)
            {
                BPSUtilities.WriteLog("No rendition profiles defined.");
                return;
            }

            int nProjectID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
            if (nProjectID == -1)
            {
                Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                WriteError(new ErrorRecord(ex, "Failed to select project.", ErrorCategory.NotSpecified, FolderPath));
                WriteObject(false);
                return;
            }

            int nProfileID = -1;

            // On success nProfileID holds the folder's default profile id. A false return ends the
            // command with an error and false.
            if (aaRendsvc_GetDefaultProfileForProject(nProjectID, out nProfileID) == false)
            {
                Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                WriteError(new ErrorRecord(ex, "Failed to assign default rendition profile to project.", ErrorCategory.NotSpecified, FolderPath));
                WriteObject(false);
                return;
            }

            // Starts as an empty profile, so if no enumerated id equals nProfileID an empty
            // RenditionProfile is written.
            RenditionProfile retVal = new RenditionProfile();

            // now loop through each profile to get them
            IntPtr pBuffer = Renditioning.aaRendsvc_EnumerateProfiles((Renditioning.RenditionProfileEnumFlags.Name |
                                                 Renditioning.RenditionProfileEnumFlags.Description |
                                                 Renditioning.RenditionProfileEnumFlags.ID), -1/*all profiles*/);
            bool gotAtLeastOne = true;

            int bufferCount = PWWrapper.aaApi_DmsDataBufferGetCount(pBuffer);
            for (int i = 0; i < bufferCount; ++i)
            {
                RenditionProfile profile = new RenditionProfile();

                profile.ID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pBuffer, 3, i);
                profile.Name = PWWrapper.aaApi_DmsDataBufferGetStringProperty(pBuffer, 1, i);

                // Matching is by id only, and the loop stops at the first profile whose id equals
                // the folder's default.
                if (profile.ID == nProfileID)
                {
                    retVal = profile;
                    break;
                }
            }
            PWWrapper.aaApi_DmsDataBufferFree(pBuffer);

            WriteObject(retVal, true);
        }
    }
    #endregion
}
