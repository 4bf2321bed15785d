/*
 * Two cmdlets act on flat sets, which are set documents stored in a datasource folder. One removes
 * a single member, matched by file name, and the other deletes the whole set. Both check for an
 * active datasource, turn FolderPath into a project id, and look up the set document by name in
 * that folder to get its project id and document id. They then call the native set API. Each
 * failure writes an error record and false, and buffers from the native layer are freed as soon as
 * their properties have been copied out.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

using static PWWrapper.PWWrapper;

namespace DALVERIO
{
    #region Remove-PWDocumentFlatSetMember

    /// <summary>
    /// Removes the first member of the named set whose file name matches SetMemberName, ignoring
    /// case, and reports the outcome as a boolean on the pipeline.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "PWDocumentFlatSetMember")]
    public class RemovePWFlatSetMember : Cmdlet
    {
        #region Parameters

        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = false, HelpMessage = "Folder path of folder containing the flat set file.")]
        public string FolderPath { get; set; }

        [Parameter(Mandatory = true, Position = 1, ValueFromPipeline = false, HelpMessage = "Name of flat set file.")]
        public string SetName { get; set; }

        [Parameter(Mandatory = true, Position = 2, ValueFromPipeline = false, HelpMessage = "Name of flat set member to be removed.")]
        public string SetMemberName { get; set;}
        #endregion

        /// <summary>
        /// Without an active datasource it only writes a log line and returns, with no result
        /// object. The later failure paths write false as well.
        /// </summary>
        protected override void ProcessRecord()
        {
            IntPtr pDatasourceName = PWWrapper.aaApi_GetActiveDatasource();
            if (pDatasourceName == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }
            
            try
            {

                // A result of -1 means the folder path did not resolve. The native layer's last
                // error id supplies the message text here and in every later failure branch.
                int nProjectID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
                if (nProjectID == -1)
                {
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    WriteError(new ErrorRecord(ex, "Failed to select project.", ErrorCategory.NotSpecified, FolderPath));
                    WriteObject(false);
                    return;
                }

                WriteVerbose(String.Format("Project ID of folder containing set file: '{0}'", nProjectID.ToString()));


                // Stays -1 until the set's buffer is read. The name lookup below is limited to the
                // resolved folder, and its other filters are passed as null.
                Int32 nSetDocId = -1;

                // ********************** Get Set Id *****************
                IntPtr pBuffer = PWWrapper.aaApi_SelectDocumentDataBufferByNameProp(nProjectID, null, SetName, null, null);

                if (pBuffer == IntPtr.Zero)
                {
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    WriteError(new ErrorRecord(ex, "Failed to obtain set id.", ErrorCategory.NotSpecified, SetName));
                    WriteObject(false);
                    return; 
                }

                // Index 0 reads the first document in the lookup buffer. The set's own project id
                // is kept apart from nProjectID because the member delete takes both.
                int nSetProjectID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pBuffer, System.Convert.ToInt32(DocumentProperty.ProjectId), 0);
                nSetDocId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pBuffer, System.Convert.ToInt32(DocumentProperty.DocumentId), 0);
                
                // The pointer is zeroed after the free so the same variable can be reused for each
                // member's buffer inside the loop.
                PWWrapper.aaApi_DmsDataBufferFree(pBuffer);
                pBuffer = IntPtr.Zero;


                // ********************** Get Set Member Info *****************
                Int32 nSetMemberCount = PWWrapper.aaApi_SelectSet((int)nSetDocId);
                // The per-member reads below take only an index and no set id, so they depend on
                // this call having selected the set first. A count of -1 is a failure, while 0 is
                // allowed and just skips the loop.
                if (nSetMemberCount == -1)
                {
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    WriteError(new ErrorRecord(ex, "Failed to select flat set file.", ErrorCategory.NotSpecified, SetName));
                    WriteObject(false);
                    return;
                }

                if (nSetMemberCount == 0)
                {
                    WriteVerbose("No set members found for set file.");
                }

                // For each index from 0 to count-1 it reads the member's document id, its project
                // id and the member id of the set entry itself.
                for (Int32 nSetMemberIndex = 0; nSetMemberIndex < nSetMemberCount; ++nSetMemberIndex)
                {
                    Int32 nSetDocumentId = PWWrapper.aaApi_GetSetNumericProperty(SetProperty.DocumentId, nSetMemberIndex);
                    Int32 nSetDocumentProjectId = PWWrapper.aaApi_GetSetNumericProperty(SetProperty.ProjectId, nSetMemberIndex);
                    Int32 nSetMemberId = PWWrapper.aaApi_GetSetNumericProperty(SetProperty.Id, nSetMemberIndex);

                    // Each member's file name comes from its own document buffer. That buffer is
                    // freed before comparing, so an early return or break never leaves it
                    // allocated. The folder id comes first, then the document id.
                    pBuffer = PWWrapper.aaApi_SelectDocumentDataBuffer(nSetDocumentProjectId, nSetDocumentId);

                    if (pBuffer == IntPtr.Zero)
                    {
                        Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        WriteError(new ErrorRecord(ex, "Failed to seleect member information.", ErrorCategory.NotSpecified, SetMemberName));
                        WriteObject(false);
                        return; 
                    }

                    string sFilename = PWWrapper.aaApi_DmsDataBufferGetStringProperty(pBuffer, System.Convert.ToInt32(DocumentProperty.Filename), 0);
                    PWWrapper.aaApi_DmsDataBufferFree(pBuffer);
                    pBuffer = IntPtr.Zero;

                    // Both sides are lower-cased, so a member file named A.DWG matches
                    // SetMemberName a.dwg. The comparison is against the file name property, not
                    // the document name.
                    if (sFilename.ToLower().Equals(SetMemberName.ToLower()))
                    {
                        WriteVerbose(String.Format("Preparing to remove '{0}' from set file '{1}'.", SetMemberName, SetName));
                        // The arguments are, in order: set document id, member id, folder id from
                        // FolderPath, the set's own project id, then the member's document id and
                        // project id.
                        if (!PWWrapper.aaApi_DeleteSetMember((int)nSetDocId, nSetMemberId, nProjectID, nSetProjectID, nSetDocumentId, nSetDocumentProjectId))
                        {
                            Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                            WriteError(new ErrorRecord(ex, "Failed to remove flat set member.", ErrorCategory.NotSpecified, SetName));
                            WriteObject(false);
                            return;
                        }
                        // Stopping at the first match means only one member is removed, even when
                        // several members share the file name.
                        break;
                    }
                }
                
                WriteVerbose(String.Format("Successfully removed flat set member: '{0}'", SetMemberName));
                WriteObject(true);

            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try, including from the wrapper calls, is
                // reported as one error record, and false is written.
                WriteError(new ErrorRecord(ex, "Failed to obtain flat set file member information.", ErrorCategory.NotSpecified, SetName));
                WriteObject(false);
                return;
            }
        }
    }

    #endregion
    
    #region Remove-PWDocumentFlatSet

    /// <summary>
    /// Deletes a whole set document found by name in the given folder. FolderPath accepts pipeline
    /// input, so ProcessRecord runs once for each piped folder path, all with the same SetName.
    /// </summary>
    [Cmdlet(VerbsCommon.Remove, "PWDocumentFlatSet")]
    public class RemovePWFlatSet : Cmdlet
    {
        #region Parameters

        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, HelpMessage = "Folder path of folder containing the flat set file.")]
        public string FolderPath { get; set; }

        [Parameter(Mandatory = true, Position = 1, ValueFromPipeline = false, HelpMessage = "Name of flat set file.")]
        public string SetName { get; set;}
        #endregion

        protected override void ProcessRecord()
        {
            IntPtr pDatasourceName = PWWrapper.aaApi_GetActiveDatasource();
            if (pDatasourceName == IntPtr.Zero)
            {
                BPSUtilities.WriteLog("Not logged into to a ProjectWise datasource.");
                return;
            }
            
            try
            {
                int nProjectID = PWWrapper.aaApi_GetProjectIdByNamePath(FolderPath);
                if (nProjectID == -1)
                {
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    WriteError(new ErrorRecord(ex, "Failed to select project.", ErrorCategory.NotSpecified, FolderPath));
                    WriteObject(false);
                    return;
                }

                WriteVerbose(String.Format("Project ID of folder containing set file to be deleted: '{0}'", nProjectID.ToString()));

                Int32 nSetDocId = -1;

                // ********************** Get Set Id *****************
                IntPtr pBuffer = PWWrapper.aaApi_SelectDocumentDataBufferByNameProp(nProjectID, null, SetName, null, null);

                if (pBuffer == IntPtr.Zero)
                {
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    WriteError(new ErrorRecord(ex, "Failed to obtain set id.", ErrorCategory.NotSpecified, SetName));
                    WriteObject(false);
                    return; 
                }

                // Both ids come from index 0 of the name lookup buffer. The buffer is freed before
                // the delete call, so the failure path below has nothing left to release.
                int nSetProjectID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pBuffer, System.Convert.ToInt32(DocumentProperty.ProjectId), 0);
                nSetDocId = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(pBuffer, System.Convert.ToInt32(DocumentProperty.DocumentId), 0);
                
                PWWrapper.aaApi_DmsDataBufferFree(pBuffer);
                pBuffer = IntPtr.Zero;


                // Takes the folder id from FolderPath, then the set's own project id, then the set
                // document id. A false result is treated as failure.
                if(PWWrapper.aaApi_DeleteSet(nProjectID, nSetProjectID, nSetDocId) == false)
                {
                    Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    WriteError(new ErrorRecord(ex, "Failed to delete flat set file.", ErrorCategory.NotSpecified, SetName));
                    WriteObject(false);
                    return;
                }
                
                WriteVerbose(String.Format("Successfully deleted flat set file: '{0}'", SetName));
                WriteObject(true);

            }
            catch (Exception ex)
            {
                WriteError(new ErrorRecord(ex, "Failed to delete flat set file.", ErrorCategory.NotSpecified, SetName));
                WriteObject(false);
                return;
            }
        }
    }

    #endregion
    
}
