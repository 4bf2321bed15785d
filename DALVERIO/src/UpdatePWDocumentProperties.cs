using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.IO;

namespace DALVERIO {
    /// <summary>
    /// <para type="synopsis">Updates the ProjectWise Documents based on information in the passed in ProjectWiseDocument objects.</para>
    /// </summary>
    /// <remarks>Compares ‘old’ versions of properties like document name and asks ProjectWise to rename it to the new name.</remarks>
    /// <example>
    /// <para type="description">Install the ProjectWise Powershell module on your PC, restart Powershell.</para>
    /// <code>Install-Module -Name DALVERIO</code>
    /// <para>Connect to Project Wise, ensure the proper environment is set.</para>
    /// <code>$env:PWENVFILE=[full name of Environment file]</code>
    /// <code>Connect-PWCmdlet -Dc [DC name] -Datasource [PWWorkspace Alias]</code>
    /// <para>Get an array of ProjectWiseDocuments contained in a folder</para>
    /// <code>$docArray=Get-PWDocumentsBySearch -FolderPath [Folder Path] </code>
    /// <para>change the descriptions of the documents</para>
    /// <code>$docArray | foreach { $_.Description=”New Description” }</code>
    /// <para>Now update them</para>
    /// <code>$docArray | Update-PWDocumentProperties</code>
    /// </example>
    [Cmdlet(VerbsData.Update,
        "PWDocumentProperties",
        DefaultParameterSetName = "InputDocument")]
    public class UpdatePWDocumentProperties : PSCmdlet {
        private CommonTypes.ProjectWiseDocument[] inputDocuments;
        /// <summary>
        /// <para type="description">Array of ProjectWiseDocument objects</para>
        /// </summary>
        [Parameter(ParameterSetName = "InputDocument",
            Position = 0,
            Mandatory = true,
            ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument[] InputDocument {
            get { return inputDocuments; }
            set { inputDocuments = value;  }
        }

        [Parameter(Mandatory = false)]
        public SwitchParameter ReturnBoolean { get; set; }

        /// <summary>
        /// Bit flags for the modify mask. All, 1279, is 1024 + 255, which includes bits that have
        /// no named member here.
        /// </summary>
        private enum DocumentModifyMasks : uint {
            Default = 0,
            FileType = 1,
            ItemType = 2,
            Application = 4,
            Department = 8,
            FileName = 16,
            Description = 32,
            WorkspaceProfile = 1024,
            ItemFlags = 2048,
            MimeType = 4096,
            FileRevision = 8192,
            Name = 16384,
            Version = 32768,
            Guid = 2147483648,
            All = 1279,
        }

        private int UpdateDocument() {
            // using the InputDocument, update the properties on each doc
            int iCount = 0;
            int iMaxCount = inputDocuments.Length;
            int iModCounter = 0;
            foreach (CommonTypes.ProjectWiseDocument pwDoc in inputDocuments) {
                bool bOK = true;
                WriteVerbose(string.Format("Updating {0}/{1}", ++iCount, iMaxCount));
                // Ordinal comparison, so a change of case alone triggers an update, unlike
                // Rename-PWDocuments.
                if (pwDoc.OldDescription != pwDoc.Description) {
                    Guid docGUID = pwDoc.DocumentGUID;
                    if (!PWWrapper.aaApi_GUIDModifyDocument(ref docGUID, 0, 0, 0, 0, 0, null, null, pwDoc.Description)) {
                        bOK = false;
                        BPSUtilities.WriteLog("Error updating '{0}'. Error: {1}", pwDoc.Name, PWWrapper.aaApi_GetLastErrorId());
                    } else {
                        WriteVerbose(string.Format("Updated '{0}' document description to '{1}'", pwDoc.Name, pwDoc.Description));
                    }
                }
                if (pwDoc.OldName != pwDoc.Name) {
                    Guid docGUID = pwDoc.DocumentGUID;
                    if (!PWWrapper.aaApi_GUIDModifyDocument(ref docGUID, 0, 0, 0, 0, 0, null, pwDoc.Name, null)) {
                        bOK = false;
                        BPSUtilities.WriteLog("Error updating document name for '{0}'. Error: {1}", pwDoc.OldName, PWWrapper.aaApi_GetLastErrorId());
                    } else {
                        WriteVerbose(string.Format("Updated document '{0}' name to '{1}'", pwDoc.OldName, pwDoc.Name));
                    }
                }
                if (pwDoc.OldFileName != pwDoc.FileName) {
                    Guid docGUID = pwDoc.DocumentGUID;
                    if (!PWWrapper.aaApi_GUIDModifyDocument(ref docGUID, 0, 0, 0, 0, 0, pwDoc.FileName, null, null)) {
                        bOK = false;
                        BPSUtilities.WriteLog("Error updating filename for '{0}'. Error: {1}", pwDoc.Name, PWWrapper.aaApi_GetLastErrorId());
                    } else {
                        WriteVerbose(string.Format("Updated '{0}' file name to '{1}'", pwDoc.Name, pwDoc.FileName));
                    }
                }
                // have to use the find by pid and did
                if (pwDoc.OldVersion != pwDoc.Version) {
                    PWWrapper.DocumentParameters iDoc = new PWWrapper.DocumentParameters();
                    iDoc.Description = string.Empty;
                    iDoc.FileName = string.Empty;
                    iDoc.Name = string.Empty;
                    iDoc.MimeType = string.Empty;
                    iDoc.Revision = string.Empty;
                    iDoc.GuidDoc = System.Guid.NewGuid();
                    iDoc.Version = pwDoc.Version;
                    iDoc.ProjectId = pwDoc.ProjectID;
                    iDoc.DocumentId = pwDoc.DocumentID;
                    iDoc.ulMask = (uint)DocumentModifyMasks.Version;
                    if (!PWWrapper.aaApi_ModifyDocument2(ref iDoc)) {
                        bOK = false;
                        BPSUtilities.WriteLog("Error updating version for '{0}'. Error: {1}", pwDoc.Name, PWWrapper.aaApi_GetLastErrorId());
                    } else {
                        WriteVerbose(string.Format("Updated '{0}' version to '{1}'", pwDoc.Name, pwDoc.Version));
                    }
                }
                // A document is counted only if every attempted change succeeded. Documents with
                // no changes also count as successes.
                if (bOK)
                    iModCounter++;

            }
            return iModCounter;
        }

        protected override void ProcessRecord() {
            List<CommonTypes.ProjectWiseDocument> pwDocs = new List<CommonTypes.ProjectWiseDocument>();

            // determine which parameter was used to call for documents and build loops and such
            switch (ParameterSetName) {
                case "InputDocument": {
                    pwDocs.AddRange(InputDocument);
                    break;
                }
                default:
                    ThrowTerminatingError(new ErrorRecord(
                        new ArgumentException("Bad ParameterSetName"), "Unable To Find Input Documents",
                        ErrorCategory.InvalidOperation, null));
                    return;
            }

            int iCountEdited = UpdateDocument();
            WriteVerbose(string.Format("Updated {0} documents successfully of {1} passed in.", iCountEdited, inputDocuments.Length));
            // ReturnBoolean is true only when every passed document succeeded; otherwise the input
            // objects are written back, with Old* values unchanged.
            if (ReturnBoolean) {
                if (iCountEdited == inputDocuments.Length)
                    WriteObject(true);
                else
                    WriteObject(false);
            } else  {
                WriteObject(inputDocuments, true);
            }
        }
    }
}
