using System;
using System.Linq;

namespace DALVERIO
{
    /// <summary>
    /// Helpers shared by the cmdlets.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Returns the first document in the folder whose file name contains sFileName, ignoring
        /// case, or -1 when there is none.
        /// </summary>
        public static int GetDocumentID(int iFolderID, string sFileName)
        {
            // init to bad id
            int iDocID = -1;

            // get number of documents
            int iNumDocs = PWWrapper.aaApi_SelectDocumentsByProjectId(iFolderID);
            if (iNumDocs == 0)
            {
                return iDocID;
            }

            // loop through results and try and find file we are looking for
            for (int i = 0; i < iNumDocs; i++)
            {
                // get doc filename
                string strDocFilename = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.DOCUMENT_FILENAME, i);
                // The match is a substring match, so "Sheet" also matches "Sheet_10.ips";
                // selection order decides which one wins.
                if (strDocFilename.ToLower().Contains(sFileName.ToLower()))
                {
                    // if so, get id and exit out of loop
                    iDocID = PWWrapper.aaApi_GetDocumentId(i);
                    break;
                }
            }
            return iDocID;
        }
    }
}
