/*
 * Returns flat set documents as rows of a DataTable keyed by set id, each row holding the set
 * document's name, its folder id and path, and its document id. ProcessRecord picks one of three
 * mutually exclusive lookups from the parameters. With no FolderPath it walks every set in the
 * datasource and ignores SetName. With a FolderPath but no SetName it scans that folder's
 * documents for set files, and with both it looks up one named set document. The all-sets loop
 * relies on native state: aaApi_SelectAllSets makes a selection that aaApi_GetSetId and
 * aaApi_GetSetNumericProperty then read by index. Rows go out one at a time on the pipeline, while
 * failures write an error record and false.
 */
using System;
using System.Management.Automation;
using System.Text;

using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.Xml.Serialization;
using System.Data;

namespace DALVERIO
{
    [Cmdlet("Get", "PWDocumentFlatSet")]
    public class GetPWDocumentFlatSet : Cmdlet
    {
        /// <summary>
        /// Returns how many sets were selected; that count bounds the index loop below, so a zero
        /// or negative result leaves the loop empty.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 aaApi_SelectAllSets();

        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr aaApi_SelectSetDataBuffer(Int32 iSetID);

        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 aaApi_GetSetId(Int32 iIndex);

        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr aaApi_SelectSetMastersDataBuffer(Int32 iChildProjectId, Int32 iChildDocumentId);

        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr aaApi_SelectSetDataBufferByTypeMask(PWWrapper.TypeMask ulTypeMaskint, Int32 iSetID, Int32 iParentProjectId, Int32 iParentDocumentId, Int32 iChildProjectId, Int32 iChildDocumentId);

        /// <summary>
        /// When empty or omitted, the all-sets branch runs and SetName has no effect.
        /// </summary>
        [Parameter(ParameterSetName = "Default", Position = 0,ValueFromPipeline = true, HelpMessage = "Folder path of folder containing the flat set file.")]
        public String FolderPath { get; set; }

        /// <summary>
        /// Used only together with FolderPath, where it narrows the lookup to a single set
        /// document.
        /// </summary>
        [Parameter(ParameterSetName = "Default", Position=1, HelpMessage = "Name of flat set file.",
      Mandatory = false,
      ValueFromPipeline = false)]
        public string SetName { get; set; }

        protected override void ProcessRecord()
        {
            IntPtr dbh = PWWrapper.aaApi_GetActiveDatasource();

            if (dbh == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
            }
            else
            {
                try
                {
                    // Create table for returning flat set file information
                  
                    DataTable dt = new DataTable();

                    // SetID is the primary key, so adding a second row with the same value would
                    // throw; the branches check Rows.Contains first to skip repeats. Columns.Add
                    // with only a name creates string columns, so the Int32 ids are stored as
                    // text.
                    dt.PrimaryKey = new DataColumn[1] { dt.Columns.Add("SetID") };
                    dt.Columns.Add("SetDocumentName");
                    dt.Columns.Add("SetProjectID");
                    dt.Columns.Add("FolderPath");
                    dt.Columns.Add("SetDocumentItemID");
                    

                    // Declared once for all three branches; the FolderPath and SetName tests make
                    // the branches exclusive, so only one branch assigns these per record.
                    Int32 iSetId = -1;
                    IntPtr setBuffer = IntPtr.Zero;
                    if (String.IsNullOrEmpty(FolderPath))
                    {
                        // Get all flat set files
                        Int32 iResult = aaApi_SelectAllSets();
                        

                        for (int i = 0; i < iResult; i++)
                        {

                            // The set id and the numeric properties are all read by the same index
                            // i from the selection made by aaApi_SelectAllSets, so these calls
                            // must follow it.
                            iSetId = aaApi_GetSetId(i);

                            Int32 iSetNumber = PWWrapper.aaApi_GetSetNumericProperty(PWWrapper.SetProperty.SetNumber, i);
                            Int32 iNumMembers = PWWrapper.aaApi_GetSetNumericProperty(PWWrapper.SetProperty.SetNumMembers, i);


                            // Only sets whose member-count property returns 2 get a row; every
                            // other set is passed over without output.
                            if (iNumMembers == 2)
                            {
                                // The parent project and document ids identify the set document
                                // itself, which supplies the row's name and folder.
                                Int32 iSetProjectID = PWWrapper.aaApi_GetSetNumericProperty(PWWrapper.SetProperty.SetParentProjectID, i);
                                Int32 iSetDocumentID = PWWrapper.aaApi_GetSetNumericProperty(PWWrapper.SetProperty.SetParentDocumentID, i);

                                // Select Document Data Buffer
                                IntPtr docBuffer = PWWrapper.aaApi_SelectDocumentDataBuffer(iSetProjectID, iSetDocumentID);

                                // Get document information from buffer
                                string textSetName = string.Empty;
                                string textFolderPath = string.Empty;

                                // If the document buffer cannot be selected, the row is still
                                // added, with an empty name and folder path.
                                if (docBuffer != IntPtr.Zero)
                                {
                                    // Get document name
                                    StringBuilder sFolderPath = new StringBuilder(256);
                                    // The path is written into a 256-character buffer with
                                    // backslash separators; if the call returns false the folder
                                    // path stays empty.
                                    if (PWWrapper.aaApi_GetProjectNamePath2(iSetProjectID, false, '\\', sFolderPath, 256))
                                    {
                                        textFolderPath = sFolderPath.ToString();
                                    }

                                    textSetName = PWWrapper.aaApi_DmsDataBufferGetStringProperty(docBuffer, Convert.ToInt32(PWWrapper.DocumentProperty.Name), 0);

                                    // Free memory
                                    PWWrapper.aaApi_DmsDataBufferFree(docBuffer);
                                }

                                // Populate return object
                                if (dt.Rows.Count > 0)
                                {
                                    // Skips a set id already in the table, since Rows.Add would
                                    // throw on a duplicate primary key; the document buffer has
                                    // already been freed by this point.
                                    if (dt.Rows.Contains(iSetId))
                                    {
                                        
                                        continue;
                                    }
                                }
                                

                                DataRow dr = dt.NewRow();
                                dr["SetID"] = iSetId;
                                dr["SetDocumentName"] = textSetName;
                                dr["SetProjectID"] = iSetProjectID;
                                dr["FolderPath"] = textFolderPath;
                                dr["SetDocumentItemID"] = iSetDocumentID;


                                dt.Rows.Add(dr);

                            }

                        }


                    }

                    Int32 iProjectID = -1;
                    // The folder is resolved once here for both folder-based branches below; an
                    // unknown path writes an error and false and stops before any table is
                    // written.
                    if (!String.IsNullOrEmpty(FolderPath))
                    {
                        WriteVerbose(string.Format("Looking for project {0}.", FolderPath));

                        iProjectID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
                        if (iProjectID == -1)
                        {
                            Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex, "Failed to select project.", ErrorCategory.InvalidResult, FolderPath));
                            WriteObject(false);
                            return;
                        }
                        WriteVerbose(string.Format("Project ID of folder containing set file to obtain member information of: '{0}'", iProjectID.ToString()));
                    }

                    if (!String.IsNullOrEmpty(FolderPath) && String.IsNullOrEmpty(SetName))
                    {
                        // Get set file from folder
                        IntPtr docBuffer = PWWrapper.aaApi_SelectDocumentDataBuffer(iProjectID, 0);
                        // The folder's project id is passed with a document id of 0, and the
                        // result is read as a multi-row buffer whose count drives the loop. A zero
                        // handle adds nothing, and the empty table is still written below.
                        if (docBuffer == IntPtr.Zero)
                        {
                        }
                        else
                        {
                            Int32 iCount = PWWrapper.aaApi_DmsDataBufferGetCount(docBuffer);
                            for (int i = 0; i < iCount; i++)
                            {
                                Int32 iSetNumber = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(docBuffer, Convert.ToInt32(PWWrapper.DocumentProperty.SetNumber), i);
                                // A positive set number marks the row as a set document; all other
                                // documents in the folder are ignored.
                                if (iSetNumber > 0)
                                {
                                    
                                    // Set file found
                                    iSetId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(docBuffer, Convert.ToInt32(PWWrapper.DocumentProperty.SetID), i);
                                    // The set data buffer is only checked for existence; a set
                                    // whose details cannot be selected is left out of the table
                                    // and the scan goes on.
                                    setBuffer = aaApi_SelectSetDataBuffer(iSetId);
                                    if (setBuffer == IntPtr.Zero)
                                    {
                                        // Something terribly wrong if set detail information can't be obtained even though set file information was found in the folder   
                                        continue;
                                    }

                                    // Populate return object
                                    if (dt.Rows.Count > 0)
                                    {
                                        if (dt.Rows.Contains(iSetId))
                                        {

                                            continue;
                                        }
                                    }


                                    // Name and document id come from row i of the folder buffer,
                                    // while the folder columns reuse the caller's FolderPath text
                                    // and the resolved project id.
                                    DataRow dr = dt.NewRow();
                                    dr["SetID"] = iSetId;
                                    dr["SetDocumentName"] = PWWrapper.aaApi_DmsDataBufferGetStringProperty(docBuffer, Convert.ToInt32(PWWrapper.DocumentProperty.Name), i);
                                    dr["SetProjectID"] = iProjectID;
                                    dr["FolderPath"] = FolderPath;
                                    dr["SetDocumentItemID"] = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(docBuffer, Convert.ToInt32(PWWrapper.DocumentProperty.DocumentID), i);


                                    dt.Rows.Add(dr);

                                    // Free memory 
                                    PWWrapper.aaApi_DmsDataBufferFree(setBuffer);
                                    

                                }
                                
                            }

                            // Freed only after the loop, because every iteration reads row i from
                            // it.
                            PWWrapper.aaApi_DmsDataBufferFree(docBuffer);

                        }
                    }

                    if (!String.IsNullOrEmpty(FolderPath) && !String.IsNullOrEmpty(SetName))
                    {
                        // Obtain set id of flat set document
                        IntPtr buffer = PWWrapper.aaApi_SelectDocumentDataBufferByNameProp(iProjectID, null, SetName, null, null);
                        if (buffer == IntPtr.Zero)
                        {
                            Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex, "Failed to obtain doc informaton. Verify folder and setname are correct.", ErrorCategory.InvalidResult, SetName));
                            WriteObject(false);

                            return;
                        }

                        // As in the other lookups, row 0 is taken, so the first matching document
                        // supplies both the set id and the document id, and both are read before
                        // the buffer is freed.
                        iSetId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(buffer, Convert.ToInt32(PWWrapper.DocumentProperty.SetID), 0);
                        Int32 iSetDocumentItemID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(buffer, Convert.ToInt32(PWWrapper.DocumentProperty.DocumentID), 0);
                        PWWrapper.aaApi_DmsDataBufferFree(buffer);

                        // Get flat set document information
                        setBuffer = aaApi_SelectSetDataBuffer(iSetId);
                        // Here a missing set buffer ends the cmdlet with an error and false,
                        // unlike the folder scan, which skips that set.
                        if (setBuffer == IntPtr.Zero)
                        {
                            Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex, "Failed to select set.", ErrorCategory.InvalidResult, SetName));
                            WriteObject(false);
                            return;
                        }

                        // Populate return object
                        string textSetName = SetName;
                        // The row's name is the SetName the caller passed, not a name read back
                        // from the datasource.
                        DataRow dr = dt.NewRow();
                        dr["SetID"] = iSetId;
                        dr["SetDocumentName"] = textSetName;
                        dr["SetProjectID"] = iProjectID;
                        dr["FolderPath"] = FolderPath;
                        dr["SetDocumentItemID"] = iSetDocumentItemID;


                        dt.Rows.Add(dr);
                        PWWrapper.aaApi_DmsDataBufferFree(setBuffer);
                    }
                    WriteVerbose(string.Format("Completed obtaining flat set file information.", new object[]
                    {
                       
                    }));
                    // The second argument makes PowerShell enumerate the table, so each DataRow
                    // goes down the pipeline on its own and an empty table emits nothing.
                    WriteObject(dt,true);
                }
                catch (Exception ex)
                {
                    // Catches any exception from the native calls or the table; rows gathered so
                    // far are dropped, because the table is written only at the end of the try.
                    WriteError(new ErrorRecord(ex, "Failed to obtain flat set file member information.", ErrorCategory.InvalidResult, SetName));
                    WriteObject(false);
                }
            }
        }
    }
}
