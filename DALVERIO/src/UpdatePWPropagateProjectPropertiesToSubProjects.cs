/*
 * Copies rich project property values from a parent project onto its child projects. ProcessRecord
 * requires a logged-in user and gathers candidate folders from piped rich projects and from
 * FolderPath. It records them in lists keyed by project id or path, noting each folder's parent
 * and the property values each folder holds now. It then resolves each folder's parent to a rich
 * project id and, when that id is among the gathered folders, writes its values onto the child.
 * Only the accepted piped folders are written to output.
 */
using static DALVERIO.CommonTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace DALVERIO
{
  [Cmdlet(VerbsData.Update, "PWPropagateProjectPropertiesToSubProjects", DefaultParameterSetName = "InputFolders")]
  public class UpdatePWPropagateProjectPropertiesToSubProjects : Cmdlet
  {
    #region Parameters
    [Parameter(ParameterSetName = "InputFolders", Position = 0, ValueFromPipeline = true)]
    public ProjectWiseFolder[] InputFolders
    {
      get { return inputFolders; }
      set { inputFolders = value; }
    }
    private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

    [Parameter(Position = 1)]
    public string FolderPath { get; set; }
    #endregion

    protected override void ProcessRecord()
    {
      int iUserId = PWWrapper.aaApi_GetCurrentUserId();
      // A current user id of 0 means no session, so the cmdlet logs and stops without output.
      if (iUserId == 0)
      {
        BPSUtilities.WriteLog("You need to log into ProjectWise prior to running this cmdlet.");
        return;
      }

      // update properties to subprojects

      SortedList<int, int> parentList = new SortedList<int, int>();						// ProjectId : Parent
      // Path keys ignore case, so the same folder supplied twice with different casing is
      // processed once.
      SortedList<string, int> foldersToProcess = new SortedList<string, int>(StringComparer.CurrentCultureIgnoreCase);		// Path : ProjectId
      SortedList<int, SortedList<string, string>> propertyValues = new SortedList<int, SortedList<string, string>>();	// ProjectId : Properties

      List<ProjectWiseFolder> fFolders = new List<ProjectWiseFolder>();
      if (InputFolders != null && InputFolders.Length > 0)
      {
        foreach (ProjectWiseFolder pwFolder in InputFolders)
        {
          if (pwFolder != null)
          {
            if (pwFolder.ProjectID > 0 && pwFolder.IsRichProject)
            {
              fFolders.Add(pwFolder);

              string fPath = pwFolder.FullPath;
              if (string.IsNullOrEmpty(fPath)) fPath = PWWrapper.GetProjectNamePath2(pwFolder.ProjectID);
              if (!foldersToProcess.ContainsKey(fPath)) foldersToProcess.Add(fPath, pwFolder.ProjectID);

              if (!parentList.ContainsKey(pwFolder.ProjectID)) parentList.Add(pwFolder.ProjectID, pwFolder.ParentID);
              // Properties already carried by the folder object are used as given; otherwise they
              // are read from the server.
              if (pwFolder.ProjectProperties.Count > 0)
              {
                SortedList<string, string> properties = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
                foreach (KeyValuePair<string, string> kpPair in pwFolder.ProjectProperties)
                {
                  if (!properties.ContainsKey(kpPair.Key)) properties.Add(kpPair.Key, kpPair.Value);
                }
                if (!propertyValues.ContainsKey(pwFolder.ProjectID)) propertyValues.Add(pwFolder.ProjectID, properties);
              }
              else
              {
                if (!propertyValues.ContainsKey(pwFolder.ProjectID))
                {
                  SortedList<string, string> properties = PWWrapper.GetProjectPropertyValuesInList(pwFolder.ProjectID);
                  propertyValues.Add(pwFolder.ProjectID, properties);
                }
              }
            }
          }
        }
      }

      // The default input is a one-element array holding null, so without piped folders FolderPath
      // is required.
      if (foldersToProcess.Count == 0 && string.IsNullOrEmpty(FolderPath))
      {
        BPSUtilities.WriteLog("Please provide valid FolderPath and try again.");
        return;
      }

      if (!string.IsNullOrEmpty(FolderPath))
      {
        int parentId = PWWrapper.GetProjectNoFromPath(FolderPath);
        if (parentId < 1)
        {
          BPSUtilities.WriteLog("ERROR: Failed to resolve folder path '{0}'", FolderPath);
          return;
        }
        // The FolderPath project's own parent is recorded so that this project can itself receive
        // values from its rich parent.
        if (1 == PWWrapper.aaApi_SelectProject(parentId))
        {
          int grandParentId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJ_PROP_PARENTID, 0);
          string parentPath = PWWrapper.GetProjectNamePath2(parentId);

          if (!foldersToProcess.ContainsKey(parentPath)) foldersToProcess.Add(parentPath, parentId);
          if (!parentList.ContainsKey(parentId)) parentList.Add(parentId, grandParentId);
          if (!propertyValues.ContainsKey(parentId))
          {
            SortedList<string, string> properties = PWWrapper.GetProjectPropertyValuesInList(parentId);
            propertyValues.Add(parentId, properties);
          }
        }
      }
      foreach (string foldername in foldersToProcess.Keys)
      {
        int subPrjId = foldersToProcess[foldername];
        if (parentList.ContainsKey(subPrjId))
        {
          int parentPrjId = parentList[subPrjId];
          if (parentPrjId > 0)
          {
            int richParentPrjId = PWWrapper.GetRichProjectId(parentPrjId);
            if (richParentPrjId > 0)
            {
              // Values come from the snapshot gathered above, so properties written in this loop
              // are not seen when a deeper folder is processed. A folder whose resolved rich
              // parent was not supplied is skipped. For example, with folders 7 and 12 supplied,
              // if 12's parent 7 resolves to rich project 7, then 12 gets the values collected for
              // 7.
              if (propertyValues.ContainsKey(richParentPrjId))
              {
                PWWrapper.SetRichProjectProperties(subPrjId, propertyValues[richParentPrjId]);
              }
            }
          }
        }
      }

      // The FolderPath project is not included in the output, even when it was updated.
      WriteObject(fFolders.ToArray(), true);
    }
  }
}
