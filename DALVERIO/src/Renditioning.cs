/*
 * Wraps the native rendition service in rendsvcapi.dll for listing rendition profiles and
 * submitting one document for rendition, and defines the Get-PWRenditionProfiles cmdlet.
 * SubmitRenditionRequest picks a profile handle by name, then by project default, then by
 * rich-project default. It reads the profile's four default option handles and submits the
 * document's GUID with them. The cmdlet enumerates profiles into a data buffer, copies each record
 * into a RenditionProfile, filters by name if asked, and frees the buffer.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Text;

namespace DALVERIO
{

    public class Renditioning
    {
        /// <summary>
        /// Property ids used to read fields from each enumeration record. They differ from the bit
        /// values in RenditionProfileEnumFlags: for example, ID is property 3 but flag 4.
        /// </summary>
        public enum RenditionProfileProperties : int
        {
            Name = 1,
            Description = 2,
            ID = 3,
        }

        /// <summary>
        /// Bits telling aaRendsvc_EnumerateProfiles which fields to fill. The cmdlet ORs all three,
        /// giving 7.
        /// </summary>
        [System.Flags]
        public enum RenditionProfileEnumFlags : uint
        {
            Name = 1u,
            Description = 2u,
            ID = 4u
        }

        #region PInvoke
        /// <summary>
        /// Unicode imports: string arguments marshal as UTF-16, and StringBuilder outputs are
        /// filled in place up to the character count passed.
        /// </summary>
        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern void aaRendsvc_GetAtomName(IntPtr atomP, StringBuilder sbValue, int iMaxChars);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern void aaRendsvc_GetAtomDescription(IntPtr atomP, StringBuilder sbValue, int iMaxChars);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern void aaRendsvc_ReleaseAtom(IntPtr atomP);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr aaRendsvc_EnumerateProfiles(RenditionProfileEnumFlags flags, int iProjectIdOrNegativeOne);

        /// <summary>
        /// The profile id comes back through the ref argument. Callers here test that id rather
        /// than the bool result.
        /// </summary>
        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaRendsvc_GetDefaultProfileForProject(int iProjectId, ref int iRenditionProfileID);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr aaRendsvc_FindProfileByID(int profileID);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr aaRendsvc_FindProfileByName(string sProfileName);

        /// <summary>
        /// Takes a count of input files and a ref to the first GUID. SubmitRenditionRequest passes
        /// a count of 1 with a single GUID.
        /// </summary>
        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaRendsvc_Submit(int iNumInputFiles, ref System.Guid docGuid, short submitFlags,
               System.IntPtr presentationOptionAtomP, System.IntPtr renditionOptionAtomP,
               System.IntPtr filenameOptionAtomP, System.IntPtr destinationOptionAtomP,
               string sOutputFolderPattern);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr aaRendsvc_GetProfileDefaultPresentationOption(System.IntPtr renditionProfileHandleP);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr aaRendsvc_GetProfileDefaultRenditionOption(System.IntPtr renditionProfileHandleP);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr aaRendsvc_GetProfileDefaultFilenameOption(System.IntPtr renditionProfileHandleP);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr aaRendsvc_GetProfileDefaultDestinationOption(System.IntPtr renditionProfileHandleP);

        [DllImport("rendsvcapi.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaRendsvc_IsAtLeastOneProfileDefined();

        public static string GetAtomName(IntPtr atomP)
        {
            // Passes a capacity of 1024 characters as iMaxChars, so the native call writes at most
            // that many.
            StringBuilder sbValue = new StringBuilder(1024);
            aaRendsvc_GetAtomName(atomP, sbValue, sbValue.Capacity);
            return sbValue.ToString();
        }

        /// <summary>
        /// The profile is resolved as named profile, then project default, then rich-project
        /// default. For example, with a blank name, a project default of 0 and a rich-project
        /// default of 7, profile 7 is found by id. If every step fails, profilePointer stays
        /// IntPtr.Zero and is still passed to the option getters.
        /// </summary>
        public static bool SubmitRenditionRequest(string sDefaultProfileName, int iProjectId, int iDocumentId)
        {
            System.IntPtr profilePointer = System.IntPtr.Zero;
            int iProfileID = 0;

            // Find profile by name if name is not empty
            if (!string.IsNullOrEmpty(sDefaultProfileName))
            {
                profilePointer = aaRendsvc_FindProfileByName(sDefaultProfileName);
            }

            if (profilePointer == System.IntPtr.Zero)
            {
                if (!string.IsNullOrEmpty(sDefaultProfileName))
                {
                    BPSUtilities.WriteLog("Profile '{0}' not found", sDefaultProfileName);
                }

                // Not found or blank name then search for default profile
                if (aaRendsvc_GetDefaultProfileForProject(iProjectId, ref iProfileID))
                {
                }

                // Only iProfileID decides the next step, and the bool results of the default
                // lookups are ignored. An id below 1 counts as having no default.
                if (iProfileID < 1)
                {
                    BPSUtilities.WriteLog("Checking rich project for profile");
                    int iRichProjectId = PWWrapper.GetRichProjectId(iProjectId);
                    // A rich project id of 0 or less skips the second default lookup.
                    if (iRichProjectId > 0)
                    {
                        if (aaRendsvc_GetDefaultProfileForProject(iRichProjectId, ref iProfileID))
                        {
                        }
                    }
                }

                if (iProfileID > 0)
                {
                    profilePointer = aaRendsvc_FindProfileByID(iProfileID);
                }
            }

            // The GUID string built from the two ids must parse. new Guid throws otherwise, and
            // nothing in this method catches it.
            string sDocGuid = PWWrapper.GetGuidStringFromIds(iProjectId, iDocumentId);
            System.Guid docGuid = new System.Guid(sDocGuid);

            // Submits one GUID with the profile's default option handles and an empty output
            // folder pattern. Returns the service's bool.
            return aaRendsvc_Submit(1,
                       ref docGuid,
                       1, // submit flags
                       aaRendsvc_GetProfileDefaultPresentationOption(profilePointer),
                       aaRendsvc_GetProfileDefaultRenditionOption(profilePointer),
                       aaRendsvc_GetProfileDefaultFilenameOption(profilePointer),
                       aaRendsvc_GetProfileDefaultDestinationOption(profilePointer),
                string.Empty);


        }



        #endregion
    }

    /// <summary>
    /// Plain holder for one enumerated profile's id, name and description.
    /// </summary>
    public class RenditionProfile
    {
        public RenditionProfile()
        {

        }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Holds a profile name together with the names of its four default options.
    /// </summary>
    public class RenditionProfileDefaultOptions
    {
        public RenditionProfileDefaultOptions()
        {

        }

        public string ProfileName { get; set; }
        public string DefaultPresentationOptionName { get; set; }
        public string DefaultRenditionOptionName { get; set; }
        public string DefaultFilenameOptionName { get; set; }
        public string DefaultDestinationOptionName { get; set; }
    }

    /// <summary>
    /// Writes every rendition profile or, with -ProfileName, only those whose name matches ignoring
    /// case.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "PWRenditionProfiles")]
    public class GetPWRenditionProfiles : PSCmdlet
    {
        [Parameter(Position = 0)]
        public string ProfileName { get; set; }

        protected override void ProcessRecord()
        {

            // With no profiles defined, it logs and writes nothing to the pipeline.
            if (!Renditioning.aaRendsvc_IsAtLeastOneProfileDefined())
            {
                BPSUtilities.WriteLog("No rendition profiles defined.");
                return;
            }

            IntPtr profilePointer = System.IntPtr.Zero;
            if (!string.IsNullOrEmpty(ProfileName))
            {
                // Serves only as an existence check. An unknown name logs and returns before
                // enumerating, and the handle is not used afterwards.
                profilePointer = Renditioning.aaRendsvc_FindProfileByName(ProfileName);
                if (profilePointer == System.IntPtr.Zero)
                {
                    BPSUtilities.WriteLog("Rendition profile '{0}' not found", ProfileName);
                    return;
                }
            }

            #region EnumerateProfiles
            List<RenditionProfile> outputList = new List<RenditionProfile>();

            // Requests name, description and id, passing -1 as the project argument.
            IntPtr dmsDataBuffer = Renditioning.aaRendsvc_EnumerateProfiles(
               Renditioning.RenditionProfileEnumFlags.Name |
               Renditioning.RenditionProfileEnumFlags.Description |
               Renditioning.RenditionProfileEnumFlags.ID,
               -1 );

            // The record count is read once, when the loop starts.
            for (int iRec = 0, numRecs = PWWrapper.aaApi_DmsDataBufferGetCount(dmsDataBuffer); iRec < numRecs; iRec++)
            {
                RenditionProfile profile = new RenditionProfile();
                // The enum is cast to the int property index that the buffer getters take.
                profile.ID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(dmsDataBuffer, (int)Renditioning.RenditionProfileProperties.ID, iRec);
                profile.Name = PWWrapper.aaApi_DmsDataBufferGetStringProperty(dmsDataBuffer, (int)Renditioning.RenditionProfileProperties.Name, iRec);
                profile.Description = PWWrapper.aaApi_DmsDataBufferGetStringProperty(dmsDataBuffer, (int)Renditioning.RenditionProfileProperties.Description, iRec);

                if (!string.IsNullOrEmpty(ProfileName))
                {
                    // Both sides are lowered, so "PDF" matches "pdf". A null Name would throw
                    // NullReferenceException here.
                    if (profile.Name.ToLower() == ProfileName.ToLower())
                        outputList.Add(profile);
                }
                else
                    outputList.Add(profile);


            }

            // The buffer is freed only after every record has been read into managed objects.
            PWWrapper.aaApi_DmsDataBufferFree(dmsDataBuffer);
            #endregion

            // Passing true sends each profile down the pipeline as its own object instead of one
            // array.
            WriteObject(outputList.ToArray(), true);
        }
    }
}
