/*
 * For a piped document that has a file name but whose file size the API cannot read, builds a path
 * string from its storage bridge, storage area, folder long name and file name. The string is
 * written in a sorted list keyed by project id. A document with no file name, or with a readable
 * size, gives an empty list. The sorted lists are created anew for each record, so nothing carries
 * over between pipeline inputs. Any exception is logged, and nothing is written in that case.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using static DALVERIO.CommonTypes;

using System.Management.Automation;            // Windows Powershell assembly.
using System.Collections;                       // Arraylist namespace
using System.Globalization;                     // CultureInfo namespace

namespace DALVERIO {
    [Cmdlet(VerbsCommon.Search,"PWDocumentWithMissingFile")]
    public class SearchPWDocumentWithMissingFile : Cmdlet {
        /// <summary>
        /// Default value; pipeline binding replaces it for each input document.
        /// </summary>
        CommonTypes.ProjectWiseDocument PWDocument = new ProjectWiseDocument();

        [Parameter(Mandatory=true, Position=0, 
            HelpMessage="Document(s) to check if there is an associated file, if yes verify the physical file exists.",
            ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseDocument Document {
            get {
                return PWDocument;
            }

            set {
                PWDocument = value;
            }
        }

        protected override void ProcessRecord() {
            IntPtr hDataSource = PWWrapper.aaApi_GetActiveDatasource();
            // A zero handle means no active datasource; this is only logged and nothing is
            // written.
            if (hDataSource == IntPtr.Zero) {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }

            try {
                // Map project Ids to storage path of the document file.
                SortedList<int, string> listOfVaults = new SortedList<int, string>();
                
                // Map project Ids to physical path of the document.
                SortedList<int, string> listPhysicalPaths = new SortedList<int, string>();
                // Map storage ids to vault instance/vault connection name
                SortedList<int, string> mapStorageIDToVault = new SortedList<int, string>();
                
                int iProjectId = PWDocument.ProjectID;

                // A document with no file name, or whose file is there, produces an empty list
                // rather than an error.
                string sDocumentFile = (string.IsNullOrEmpty (PWDocument.FileName)? string.Empty : PWDocument.FileName);
                ulong iFileSize = 0;
                // Failure to read the file size is the test for a missing file; the && skips that
                // API call when there is no file name.
                if (sDocumentFile.Length > 0 && !PWWrapper.aaApi_GetDocumentFileSize64(PWDocument.ProjectID, PWDocument.DocumentID, ref iFileSize)) {
                    if (! (listPhysicalPaths.ContainsKey (PWDocument.ProjectID))) {
                        // Selecting the project fills the buffer that index 0 reads below for the
                        // long name and storage id.
                        int iReturn = PWWrapper.aaApi_SelectProject(PWDocument.ProjectID);
                        string sFolderPath = PWWrapper.aaApi_GetProjectStringProperty (PWWrapper.ProjectProperty.LongName, 0);
                        int iStorageId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.StorageID, 0);

                        string sBridgeName = string.Empty;
                        string sArea = string.Empty;

                        if (! (mapStorageIDToVault.ContainsKey (iStorageId))) {
                            // Selecting the storage lets the bridge and area be read at index 0.
                            PWWrapper.aaApi_SelectStorage (iStorageId);
                            sBridgeName = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.StorageBridge, 0);
                            sArea = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.StorageArea, 0);
                            mapStorageIDToVault.Add (iReturn, string.Concat (sBridgeName, ":", sArea));
                        }
                        // For a mapping of one document per folder.
                        listPhysicalPaths.Add(iReturn, sFolderPath);
                        // For example, bridge "B", area "A", folder "X\Y" and file "f.dwg" give
                        // "B/A/X\Y/f.dwg".
                        listOfVaults.Add (PWDocument.ProjectID, string.Format ("{0}/{1}/{2}/{3}", sBridgeName, sArea, sFolderPath, sDocumentFile));
                    }
                }

                // Written even when empty, one list per input document.
                WriteObject(listOfVaults);

            } catch (Exception ex) {
                BPSUtilities.WriteLog("ERROR: Failed to obtain document information.");
                BPSUtilities.WriteLog("--Detail: {0}", ex.ToString());


            }

            return;
        }   // End of ProcessRecord method.

    }
}
