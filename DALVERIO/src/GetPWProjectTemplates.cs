/*
 * Lists the template projects found directly under the template root folder set in the ProjectWise
 * numeric settings, and writes each one to the pipeline as a ProjectWiseFolder.
 * GetTemplateProjectIds reads the root id, selects that folder's child projects and keeps the ids
 * whose container type marks them as templates. ProcessRecord then builds one folder object per
 * id.
 */
using static DALVERIO.CommonTypes;
using ECComponentAssembly;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace DALVERIO
{
  // Prerequisite: Log into PW
  // Returns: Template project folders
  [Cmdlet(VerbsCommon.Get, "PWProjectTemplates")]
  public class GetPWProjectTemplates : PSCmdlet
  {
    private List<int> GetTemplateProjectIds()
    {
      int iTemplatesRootFolderId = PWWrapper.GetPWNumericSetting((int)PWWrapper.PWSettings.PW_NMST_TEMPLATE_ROOTID);
      int nTemplatesCount = PWWrapper.aaApi_SelectChildProjects(iTemplatesRootFolderId);
      List<int> lTemplateProjectIds = new List<int>();
      for (int nIndex = 0; nIndex < nTemplatesCount; nIndex++)
      {
        // nIndex addresses rows of the child-project selection made above, so no other selection
        // may run between that call and this loop. Children of any other container type are
        // skipped.
        if ((int)PWWrapper.ProjectTypes.PWCT_TEMPLATE == PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.PJ_PROP_CONTAINERTYPE, nIndex))
          lTemplateProjectIds.Add(PWWrapper.aaApi_GetProjectId(nIndex));
      }
      return lTemplateProjectIds;
    }
    protected override void ProcessRecord()
    {
      List<ProjectWiseFolder> ltemplateFolders = new List<ProjectWiseFolder>();

      List<int> templateIds = GetTemplateProjectIds();

      foreach (int prjId in templateIds)
      {
        ProjectWiseFolder prjFolder = new ProjectWiseFolder(prjId);
        ltemplateFolders.Add(prjFolder);
      }
      WriteObject(ltemplateFolders.ToArray(), true);
    }
  }
}
