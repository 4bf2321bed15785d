/*
 * Creates a rich ProjectWise project from a template at a folder path, or upgrades existing
 * folders to a rich project type, then writes the resulting ProjectWiseFolder objects to the
 * pipeline. ProcessRecord handles piped folders first and falls back to NewFolderPath only when
 * none of them is non-null. On that path an existing folder is upgraded, while a missing one goes
 * through a temporary placeholder folder, a template copy, a move under the original parent and
 * removal of the placeholder. Both routes write the supplied properties and replicate user-list
 * security when UserListPrefix is set, and report problems as non-terminating errors.
 */
using static DALVERIO.CommonTypes;
using ECComponentAssembly;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace DALVERIO
{
  //
  // InputFolder =           InputFolder object created from cmdlet 'Get-PWFolders'
  // NewFolderPath =         New folder path
  // TemplateName =          Template name (cmdlet 'Get-PWProjectTemplates' for list of available templates)
  // StorageArea =           ProjectWise Storage Area
  // BlockSizeInSeconds =    Block size in seconds (Optional)
  // DoNotCopyDocuments =    Flag to skip copying documents from template folder (Optional)
  // UserListPrefix =        User list Prefix (e.g. UL-, UL-US PM, UL-US SCH)
  //
  // (Either InputFolder or NewFolderPath and TemplateName required)
  //

  [Cmdlet(VerbsCommon.New, "PWRichProject", DefaultParameterSetName = "InputFolder")]
  public class NewPWRichProject : Cmdlet
  {
    #region Parameters
    [Parameter(ParameterSetName = "InputFolder", Position = 0, ValueFromPipeline = true)]
    public ProjectWiseFolder[] InputFolder
    {
      get { return inputFolders; }
      set { inputFolders = value; }
    }
    /// <summary>
    /// The default is a one-element array holding null, so without piped input the loop below finds
    /// no folder and processing falls through to the NewFolderPath route.
    /// </summary>
    private ProjectWiseFolder[] inputFolders = new ProjectWiseFolder[1];

    // New folders

    [Parameter(Position = 1)]
    public string NewFolderPath { get; set; }

    [Parameter(Position = 2)]
    public string TemplateName { get; set; }

    [Parameter(Position = 3)]
    public string StorageArea { get; set; }

    [Parameter(Position = 4)]
    public double BlockSizeInSeconds { get; set; }

    [Parameter(Position = 5)]
    public SwitchParameter DoNotCopyDocuments { get; set; }

    [Parameter(Position = 6)]
    public string UserListPrefix { get; set; }

    /// <summary>
    /// Passed to security replication together with UserListPrefix and keeps its default value when
    /// not supplied.
    /// </summary>
    [Parameter(Position = 10)]
    public string UserListTemplatePrefix
    {
      get { return _userListTemplatePrefix; }
      set { _userListTemplatePrefix = value; }
    }

    [Parameter(Position = 7)]
    public Hashtable ProjectProperties { get; set; }

    // Upgrade

    [Parameter(Position = 8)]
    public SwitchParameter UpgradeIfExists { get; set; }

    [Parameter(Position = 9)]
    public string ProjectType { get; set; }

    private string _userListTemplatePrefix = "[TEMPLATE]";
    #endregion

    protected override void ProcessRecord()
    {
      if (InputFolder != null && InputFolder.Length > 0)
      {
        bool processedInputFolders = false;
        foreach (ProjectWiseFolder pwFolder in InputFolder)
        {
          if (pwFolder != null)
          {
            processedInputFolders = true;
            // Only existing folders that are not yet rich projects are considered; the others are
            // left untouched but are still written to output below.
            if (pwFolder.ProjectID > 0 && pwFolder.IsRichProject == false)
            {
              int prjId = pwFolder.ProjectID;
              // Without UpgradeIfExists, piped folders pass through unchanged.
              if (UpgradeIfExists)
              {
                if (!string.IsNullOrEmpty(ProjectType))
                {
                  if (ODSDataWrapper.UpgradeFolderToRichProject(prjId, ProjectType))
                  {
                    SortedList<string, string> propValues = new SortedList<string, string>();
                    if (ProjectProperties != null)
                    {
                      // Hashtable entries become string pairs: keys are compared by their ToString
                      // text, the first one enumerated wins, and a null value becomes an empty
                      // string. For example, keys 1 and "1" both map to "1", so only one of them
                      // is kept.
                      foreach (DictionaryEntry dEntry in ProjectProperties)
                        if (!propValues.ContainsKey(dEntry.Key.ToString()))
                          propValues.Add(dEntry.Key.ToString(), dEntry.Value == null ? string.Empty : dEntry.Value.ToString());
                    }

                    if (propValues.Count > 0)
                      if (!PWWrapper.SetRichProjectProperties(prjId, propValues))
                        OutputError("Error setting project properties.");


                    if (!string.IsNullOrEmpty(UserListPrefix))
                      SecurityReplication.ReplicateUserListSecurity(prjId, UserListPrefix, UserListTemplatePrefix);

                    // The object is marked rich before its ids are re-read, so it reports rich
                    // even if the select below fails.
                    pwFolder.IsRichProject = true;

                    // Re-selecting the project loads its new class and instance ids; index 0 is
                    // the single row this select returns.
                    if (1 == PWWrapper.aaApi_SelectProject(prjId))
                    {
                      pwFolder.ClassID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJ_PROP_RICH_CLASSID, 0);
                      pwFolder.InstanceID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJ_PROP_RICH_INSTANCEID, 0);
                    }
                  }
                  else
                  {
                    // A failed upgrade is reported with the last API error id, and the loop moves
                    // on to the next folder.
                    OutputError("Error upgrading folder {0} to project type '{1}', {2}", prjId, ProjectType, PWWrapper.aaApi_GetLastErrorId());
                  }
                }
                else
                {
                  // A missing ProjectType ends the record at once, so no folders are written to
                  // output.
                  OutputError("ProjectType parameter required for upgrade.");
                  return;
                }
              }
            }
          }
        }
        // Once any non-null folder was seen, all piped folders are written, upgraded or not, and
        // NewFolderPath is ignored.
        if (processedInputFolders)
        {
          if (InputFolder != null) WriteObject(InputFolder.ToArray(), true);
          return;
        }
      }

      if (string.IsNullOrEmpty(NewFolderPath))
      {
        OutputError("NewFolderPath parameter required to create or upgrade to project.");
        return;
      }

      // A positive id means the path already exists, which selects the upgrade route; otherwise a
      // new project is created.
      int nFolderID = PWWrapper.GetProjectNoFromPath(NewFolderPath);
      if (nFolderID > 0)
      {
        if (UpgradeIfExists)
        {
          if (!string.IsNullOrEmpty(ProjectType))
          {
            // The folder object is built before the upgrade, so it is written to output whether or
            // not the upgrade succeeds.
            ProjectWiseFolder prjFolder = new ProjectWiseFolder(nFolderID);
            if (ODSDataWrapper.UpgradeFolderToRichProject(nFolderID, ProjectType))
            {
              SortedList<string, string> propValues = new SortedList<string, string>();
              if (ProjectProperties != null)
              {
                foreach (DictionaryEntry dEntry in ProjectProperties)
                  if (!propValues.ContainsKey(dEntry.Key.ToString()))
                    propValues.Add(dEntry.Key.ToString(), dEntry.Value == null ? string.Empty : dEntry.Value.ToString());
              }

              if (propValues.Count > 0)
                if (!PWWrapper.SetRichProjectProperties(nFolderID, propValues))
                  OutputError("Error setting project properties.");


              if (!string.IsNullOrEmpty(UserListPrefix))
                SecurityReplication.ReplicateUserListSecurity(nFolderID, UserListPrefix, UserListTemplatePrefix);

              prjFolder.IsRichProject = true;

              if (1 == PWWrapper.aaApi_SelectProject(nFolderID))
              {
                prjFolder.ClassID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJ_PROP_RICH_CLASSID, 0);
                prjFolder.InstanceID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJ_PROP_RICH_INSTANCEID, 0);
              }
            }
            else
            {
              OutputError("Error upgrading folder '{0}' to project type '{1}', {2}", NewFolderPath, ProjectType, PWWrapper.aaApi_GetLastErrorId());
            }
            List<ProjectWiseFolder> lprjFolder = new List<ProjectWiseFolder>();
            lprjFolder.Add(prjFolder);
            WriteObject(lprjFolder.ToArray(), true);
          }
          else
          {
            OutputError("ProjectType parameter required for upgrade.");
          }
        }
        else
        {
          OutputError("-UpgradeIfExists flag required to upgrade existing folders.");
        }
      }
      else if (string.IsNullOrEmpty(StorageArea))
      {
        OutputError("StorageArea parameter required for new folder.");
      }
      else if (string.IsNullOrEmpty(TemplateName))
      {
        OutputError("TemplateName parameter required for new folder.");
      }
      else
      {
        // An unknown storage area is only logged, with no error record and no output.
        int saId = PWWrapper.GetStorageAreaId(StorageArea);
        if (saId < 1)
        {
          BPSUtilities.WriteLog("Invalid storage area '{0}'", StorageArea);
          return;
        }


        // Builds the requested path in the chosen storage area and returns the id of its last
        // folder, which serves only as a placeholder for the template copy.
        int nFutureFolderID = PWWrapper.BuildPathWithBackslashesOnly(NewFolderPath, -1, 0, saId);
        if (nFutureFolderID < 1)
        {
          OutputError("Error creating '{0}'. {1}", NewFolderPath, PWWrapper.aaApi_GetLastErrorId());
          return;
        }

        int newPrjId = 0;
        // Selecting the placeholder captures its parent id and permission string before it is
        // modified. Both are needed after the placeholder has been removed.
        if (1 == PWWrapper.aaApi_SelectProject(nFutureFolderID))
        {
          int nParentId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJ_PROP_PARENTID, 0);
          string sPermission = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.PJ_PROP_PERMISSION, 0);
          string random_guid = System.Guid.NewGuid().ToString();

          // The placeholder is modified with a fresh GUID string, and its path is read back
          // afterwards so the template project is created from the modified path.
          if (PWWrapper.aaApi_ModifyProject(nFutureFolderID, 0, 0, -1, random_guid, null))
          {
            string planFolderPath = PWWrapper.GetProjectNamePath2(nFutureFolderID);
            int iNewProjectId = 0;
            {
              // DoNotCopyDocuments is inverted here, so documents are copied from the template
              // unless the switch is set.
              iNewProjectId = CreateProject.CreateProjectFromTemplate(planFolderPath,
                          sPermission,
                          TemplateName, 0, saId,
                          0,
                          !DoNotCopyDocuments);
            }
            if (iNewProjectId > 0)
            {
              try
              {
                SortedList<string, string> propValues = new SortedList<string, string>();
                if (ProjectProperties != null)
                {
                  foreach (DictionaryEntry dEntry in ProjectProperties)
                    if (!propValues.ContainsKey(dEntry.Key.ToString()))
                      propValues.Add(dEntry.Key.ToString(), dEntry.Value == null ? string.Empty : dEntry.Value.ToString());
                }

                if (propValues.Count > 0)
                  if (!PWWrapper.SetRichProjectProperties(iNewProjectId, propValues))
                    OutputError("Error setting project properties.");

                if (!string.IsNullOrEmpty(UserListPrefix))
                  SecurityReplication.ReplicateUserListSecurity(iNewProjectId, UserListPrefix, UserListTemplatePrefix);

                // The new project is moved under the placeholder's parent. The placeholder is
                // removed only after a successful move, and a failed move leaves both in place.
                if (NewPWRichProjectsFromSpreadsheet.MoveFolder(iNewProjectId, nParentId))
                {
                  if (!NewPWRichProjectsFromSpreadsheet.RemoveFoldersProcess(nFutureFolderID))
                  {
                    OutputError("Error deleting temporary project {0}", PWWrapper.aaApi_GetLastErrorId());
                  }
                }
                else
                {
                  OutputError("Move from temporary parent failed.");
                }
                OutputInfo("Created path: '{0}'", PWWrapper.GetProjectNamePath2(iNewProjectId));

                // Applies the permission string captured from the placeholder to the new project;
                // the result of this call is not checked.
                PWWrapper.aaApi_ModifyProject(iNewProjectId, -1,
                                              -1,
                                              -1,
                                              null, sPermission);
                // Set only after every step in the try block finished without throwing, so an
                // exception suppresses output.
                newPrjId = iNewProjectId;
              }
              catch (Exception ex)
              {
                OutputError("Error: {0}\n{1}", ex.Message, ex.StackTrace);
              }
            }
            else
            {
              OutputError("Creation of new project in temporary folder failed {0}", PWWrapper.aaApi_GetLastErrorId());
            }
          }
          else
          {
            OutputError("Error creating project '{0}' from template '{1}'", NewFolderPath, TemplateName);
          }

          // Only a fully processed project is written; every failure path writes nothing.
          if (newPrjId > 0)
          {
            ProjectWiseFolder pWiseFolder = new ProjectWiseFolder(newPrjId);
            List<ProjectWiseFolder> lpWiseFolder = new List<ProjectWiseFolder>();
            lpWiseFolder.Add(pWiseFolder);
            WriteObject(lpWiseFolder.ToArray(), true);
          }
        }
      }
    }

    /// <summary>
    /// Formats the message with string.Format and reports it as a non-terminating InvalidData error
    /// whose id is the message text, so the pipeline keeps running.
    /// </summary>
    private void OutputError(string sMessage, params object[] args)
    {
      string message = string.Format(sMessage, args);
      WriteError(new ErrorRecord(new Exception(message), message, ErrorCategory.InvalidData, null));
    }

    private void OutputInfo(string sMessage, params object[] args)
    {
      string message = string.Format(sMessage, args);
      // Written as verbose output, which is shown only when the caller enables verbose messages.
      WriteVerbose(message);
    }
  }
}
