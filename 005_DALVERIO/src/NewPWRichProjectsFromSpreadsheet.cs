namespace DALVERIO
{
    /// <summary>
    /// Folder moves shared by the folder and rich-project cmdlets.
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
    }
}
