/*
 * Writes one set of rich project property values to piped rich projects, or to the rich project
 * resolved from FolderPath, then outputs the folders it wrote to. ProjectProperties is converted
 * to a string list first; if that list is empty, nothing is updated and an empty result is
 * written.
 */
using static DALVERIO.CommonTypes;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace DALVERIO
{
  [Cmdlet(VerbsData.Update, "PWRichProjectProperties")]
  public class UpdatePWRichProjectProperties : PSCmdlet
  {
    #region Parameters
    [Parameter(ParameterSetName = "InputFolder", Position = 0, ValueFromPipeline = true)]
    public ProjectWiseFolder[] InputFolder
    {
      get { return inputFolders; }
      set { inputFolders = value; }
    }
    private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

    [Parameter(Position = 1)]
    public string FolderPath { get; set; }

    [Parameter(Position = 2)]
    public Hashtable ProjectProperties { get; set; }

    #endregion

    protected override void ProcessRecord()
    {
      SortedList<string, string> propValues = new SortedList<string, string>();
      if (ProjectProperties != null)
      {
        // Keys are compared by their ToString text and the first occurrence is kept; null values
        // become empty strings.
        foreach (DictionaryEntry dEntry in ProjectProperties)
          if (!propValues.ContainsKey(dEntry.Key.ToString()))
            propValues.Add(dEntry.Key.ToString(), dEntry.Value == null ? string.Empty : dEntry.Value.ToString());
      }

      List<ProjectWiseFolder> fFolders = new List<ProjectWiseFolder>();

      if (propValues.Count > 0)
      {
        if (ParameterSetName == "InputFolder")
        {
          foreach (ProjectWiseFolder pFolder in inputFolders)
          {
            // Folders not flagged as rich are skipped and left out of the output; the results of
            // the writes are not checked.
            if (pFolder != null && pFolder.IsRichProject == true)
            {
              PWWrapper.SetRichProjectProperties(pFolder.ProjectID, propValues);
              fFolders.Add(pFolder);
            }
          }
        }
        else if (!string.IsNullOrEmpty(FolderPath))
        {
          int projectId = PWWrapper.GetProjectNoFromPath(FolderPath);
          if (projectId > 0)
          {
            // Properties go to the rich project resolved for the folder, and that project, not the
            // folder itself, is returned.
            int richProjectId = PWWrapper.GetRichProjectId(projectId);
            PWWrapper.SetRichProjectProperties(richProjectId, propValues);
            ProjectWiseFolder prjFolder = new ProjectWiseFolder(richProjectId);
            fFolders.Add(prjFolder);
          }
        }
      }

      WriteObject(fFolders.ToArray(), true);
    }
  }
}
