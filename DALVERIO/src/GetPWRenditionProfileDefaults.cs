/*
 * Produces, for rendition profiles, an object holding the profile name and the names of its
 * default presentation, rendition, filename and destination options. ProcessRecord picks one
 * source of profiles: a ProfileName looked up by name, else piped profiles looked up by ID, else
 * every profile enumerated from a data buffer. Each profile handle found is read through the four
 * default-option getters, and each result is passed through Renditioning.GetAtomName. Results
 * gather in a list local to each ProcessRecord call and are written to the pipeline one object at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWRenditionProfileDefaults", DefaultParameterSetName = "InputProfiles")]
    public class GetPWRenditionProfileDefaults : PSCmdlet
    {
        /// <summary>
        /// Backing field bound per pipeline record; it stays null when nothing is piped and no
        /// positional value is given.
        /// </summary>
        private RenditionProfile[] inputProfiles;

        /// <summary>
        /// Optional, so running with no input and no ProfileName falls through to the enumerate-all
        /// branch.
        /// </summary>
        [Parameter(ParameterSetName = "InputProfiles", Position = 0, Mandatory = false, ValueFromPipeline = true)]
        public RenditionProfile[] InputProfiles
        {
            get
            {
                return inputProfiles;
            }

            set
            {
                inputProfiles = value;
            }
        }

        [Parameter(Position = 1)]
        public string ProfileName
        { get; set; }

        protected override void ProcessRecord()
        {
            List<RenditionProfileDefaultOptions> njRenditionDefaults = new List<RenditionProfileDefaultOptions>();

            // With no profiles defined, nothing is written to the pipeline for this record.
            if (!Renditioning.aaRendsvc_IsAtLeastOneProfileDefined())
            {
                BPSUtilities.WriteLog("No renditioning profiles defined.");
                return;
            }

            // A given ProfileName wins over piped profiles. An unknown name, seen as a zero
            // handle, is logged and the method returns with no output.
            if (!string.IsNullOrEmpty(ProfileName))
            {
                IntPtr iItemId = IntPtr.Zero;
                iItemId = Renditioning.aaRendsvc_FindProfileByName(ProfileName);

                if (iItemId == IntPtr.Zero)
                {
                    BPSUtilities.WriteLog("Rendition profile '{0}' not found", ProfileName);
                    return;
                }

                // Each default-option getter's result is turned into a name by
                // Renditioning.GetAtomName. The same four reads appear in all three branches, so a
                // change to one should be made to all.
                RenditionProfileDefaultOptions renditionDefaults = new RenditionProfileDefaultOptions();
                renditionDefaults.ProfileName = ProfileName;
                renditionDefaults.DefaultPresentationOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultPresentationOption(iItemId));
                renditionDefaults.DefaultRenditionOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultRenditionOption(iItemId));
                renditionDefaults.DefaultFilenameOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultFilenameOption(iItemId));
                renditionDefaults.DefaultDestinationOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultDestinationOption(iItemId));
                njRenditionDefaults.Add(renditionDefaults);
            }
            else if (this.ParameterSetName == "InputProfiles" && this.inputProfiles != null)
            {
                foreach (RenditionProfile nproj in inputProfiles)
                {
                    IntPtr iItemId = IntPtr.Zero;
                    iItemId = Renditioning.aaRendsvc_FindProfileByID(nproj.ID);

                    if (iItemId == IntPtr.Zero)
                    {
                        BPSUtilities.WriteLog("Rendition profile '{0}' not found", nproj.Name);
                        continue;
                    }

                    RenditionProfileDefaultOptions renditionDefaults = new RenditionProfileDefaultOptions();
                    renditionDefaults.ProfileName = nproj.Name;
                    renditionDefaults.DefaultPresentationOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultPresentationOption(iItemId));
                    renditionDefaults.DefaultRenditionOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultRenditionOption(iItemId));
                    renditionDefaults.DefaultFilenameOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultFilenameOption(iItemId));
                    renditionDefaults.DefaultDestinationOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultDestinationOption(iItemId));
                    njRenditionDefaults.Add(renditionDefaults);
                }
            }
            else
            {
                List<RenditionProfile> njRions = new List<RenditionProfile>();
                // With neither a name nor piped profiles, all profiles are enumerated with their
                // name, description and ID.
                IntPtr li = Renditioning.aaRendsvc_EnumerateProfiles(Renditioning.RenditionProfileEnumFlags.Name | Renditioning.RenditionProfileEnumFlags.Description | Renditioning.RenditionProfileEnumFlags.ID, -1);

                // Buffer properties 3, 1 and 2 are read into ID, Name and Description for row i.
                for (int i = 0, iC = PWWrapper.aaApi_DmsDataBufferGetCount(li); i < iC; i++)
                {
                    RenditionProfile nItem = new RenditionProfile();
                    nItem.ID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(li, 3, i);
                    nItem.Name = PWWrapper.aaApi_DmsDataBufferGetStringProperty(li, 1, i);
                    nItem.Description = PWWrapper.aaApi_DmsDataBufferGetStringProperty(li, 2, i);

                    njRions.Add(nItem);
                }
                // Freed once every row is copied, so the lookups below use only njRions.
                PWWrapper.aaApi_DmsDataBufferFree(li);

                foreach (RenditionProfile nproj in njRions)
                {
                    IntPtr iItemId = IntPtr.Zero;
                    iItemId = Renditioning.aaRendsvc_FindProfileByID(nproj.ID);

                    if (iItemId == IntPtr.Zero)
                    {
                        BPSUtilities.WriteLog("Rendition profile '{0}' not found", nproj.Name);
                        continue;
                    }

                    RenditionProfileDefaultOptions renditionDefaults = new RenditionProfileDefaultOptions();
                    renditionDefaults.ProfileName = nproj.Name;
                    renditionDefaults.DefaultPresentationOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultPresentationOption(iItemId));
                    renditionDefaults.DefaultRenditionOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultRenditionOption(iItemId));
                    renditionDefaults.DefaultFilenameOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultFilenameOption(iItemId));
                    renditionDefaults.DefaultDestinationOptionName = Renditioning.GetAtomName(Renditioning.aaRendsvc_GetProfileDefaultDestinationOption(iItemId));
                    njRenditionDefaults.Add(renditionDefaults);
                }
            }

            // Enumerated so each result is a separate pipeline object; an empty list writes
            // nothing.
            WriteObject(njRenditionDefaults.ToArray(), true);
        }
    }
}
