using System.Collections;
using System.Collections.Generic;

namespace DALVERIO
{
    /// <summary>
    /// Folder moves and removals shared by the folder and rich-project cmdlets.
    /// </summary>
    public static class NewPWRichProjectsFromSpreadsheet
    {
        /// <summary>
        /// Moves a folder under a new parent; a parent of 0 moves it to the top level.
        /// </summary>
        public static bool MoveFolder(int iProjectId, int iNewParentId)
        {
            return PWWrapper.aaApi_SetParentProject(iProjectId, iNewParentId);
        }

        /// <summary>
        /// Removes a folder with its documents and subfolders, the deepest first; false when a
        /// folder could not be removed.
        /// </summary>
        public static bool RemoveFoldersProcess(int iProjectId)
        {
            ArrayList alFolders = PWWrapper.GetBranchProjectNos(iProjectId, true);
            for (int i = alFolders.Count - 1; i >= 0; i--)
            {
                int iFolderId = (int)alFolders[i];
                List<int> lstDocuments = new List<int>();
                int iCount = PWWrapper.aaApi_SelectDocumentsByProjectId(iFolderId);
                for (int j = 0; j < iCount; j++)
                    lstDocuments.Add(PWWrapper.aaApi_GetDocumentId(j));
                foreach (int iDocumentId in lstDocuments)
                    PWWrapper.aaApi_DeleteDocument(PWWrapper.DocumentDeleteMasks.IncludeVersions, iFolderId, iDocumentId);
                if (!PWWrapper.aaApi_DeleteProjectById(iFolderId))
                    return false;
            }
            return true;
        }
    }
}
