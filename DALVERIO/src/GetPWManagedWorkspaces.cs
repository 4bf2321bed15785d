/*
 * Lists the managed workspace configuration blocks attached to ProjectWise folders. Input folders
 * are collected into a list; when none arrive, every project returned by
 * PWSearch.GetAllProjectsInBranch becomes the input instead. Only folders that are rich projects
 * are queried. For each one, a native buffer of project-level workspace blocks is selected, each
 * row is copied into a ManagedWorkspaceConfigurationSettingsBlock with the project's ID and name
 * path, and the buffer is freed. All blocks are written to the pipeline as separate objects, and
 * errors in the query loop are logged through BPSUtilities rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation;
#pragma warning disable IDE1006 // Naming Styles
namespace DALVERIO {


    [Cmdlet(VerbsCommon.Get, "PWManagedWorkspaces", DefaultParameterSetName = "InputFolders")]
    public class GetPWManagedWorkspaces : PSCmdlet {

        /// <summary>
        /// Holds one null element until parameter binding replaces it.
        /// </summary>
        CommonTypes.ProjectWiseFolder[] inputFolders = new CommonTypes.ProjectWiseFolder[1];

        [Parameter(ParameterSetName = "InputFolders", Position = 0, Mandatory = true,
            ValueFromPipeline = true)]
        public CommonTypes.ProjectWiseFolder[] InputFolders {
            get {
                return inputFolders;
            }
            set {
                inputFolders = value;
            }
        }

        protected override void ProcessRecord() {
            var folderList = new List<CommonTypes.ProjectWiseFolder>();
            // Null or empty input leaves folderList empty, which triggers the all-projects
            // fallback below.
            try {
                if (InputFolders != null) {
                    if (InputFolders.Length != 0) {
                        folderList.AddRange(InputFolders);
                    }
                }
            }
            catch (Exception ex) {
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }

            Console.WriteLine("Pipeline...");
            // With no input folders, the command falls back to every project from the branch
            // search; this call sits outside any try block, so its exceptions reach the caller.
            if (folderList.Count == 0) {
                DataTable dtAllProjects = new DataTable();
                Console.WriteLine("Getting all projects...");
                dtAllProjects = PWSearchAssembly.PWSearch.GetAllProjectsInBranch(0, false);

                foreach (DataRow dr in dtAllProjects.Rows) {
                    // The unboxing cast succeeds only if the ProjectID column holds a boxed int.
                    CommonTypes.ProjectWiseFolder pwFolder = new CommonTypes.ProjectWiseFolder((int)dr["ProjectID"]);
                    folderList.Add(pwFolder);
                }
            }

            try {
                //Get all rich projects
                var richProjects = new List<CommonTypes.ProjectWiseFolder>();
                try {
                    // If IsRichProject throws for any folder, the whole filter is abandoned.
                    // richProjects stays empty, and only a debug message records the error.
                    richProjects = folderList.Where(folder => folder.IsRichProject).ToList();
                }
                catch (Exception ex) {
                    System.Diagnostics.Debug.WriteLine(string.Format("Error: {0}\n{1}", ex.Message, ex.StackTrace));
                }
                var configurationSettingsBlocks = new List<ManagedWorkspaceConfigurationSettingsBlock>();
                if (richProjects.Count == 0)
                    Console.WriteLine("No rich projects found");
                foreach (var project in richProjects) {
                    // The path is looked up once per project and shared by all of that project's
                    // blocks.
                    string path = PWWrapper.GetProjectNamePath2(project.ProjectID);
                    Guid sourceKey = new Guid();
                    // Selects the blocks associated with the project object type; a zero handle
                    // means there are none and the project is skipped.
                    IntPtr cBlocks = PWWrapper.aaApi_MwpSelectWorkspaceDataBuffer(PWWrapper.WorkspaceAssocObjectType.eWorkspaceAssocObject_Project, ref sourceKey, project.ProjectID, 0, 0);
                    if (cBlocks != IntPtr.Zero) {
                        var count = PWWrapper.aaApi_DmsDataBufferGetCount(cBlocks);
                        // Each row is one block. Numeric columns 1 and 3 fill ID and Level, and
                        // string columns 4 and 5 fill Name and Description, all read at row i.
                        for (int i = 0; i < count; i++) {
                            var block = new ManagedWorkspaceConfigurationSettingsBlock();
                            block.ID = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(cBlocks, 1, i);
                            block.Level = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(cBlocks, 3, i);
                            block.Name = PWWrapper.aaApi_DmsDataBufferGetStringProperty(cBlocks, 4, i);
                            block.Description = PWWrapper.aaApi_DmsDataBufferGetStringProperty(cBlocks, 5, i);
                            block.ProjectID = project.ProjectID;
                            block.FolderPath = path;

                            configurationSettingsBlocks.Add(block);
                        }
                        // Freed only after every row has been copied.
                        PWWrapper.aaApi_DmsDataBufferFree(cBlocks);
                    }
                }

                // Runs once per pipeline record, emitting each block as its own object.
                WriteObject(configurationSettingsBlocks.ToArray(), true);




            }
            catch (Exception ex) {
                // Any failure while querying or writing is logged, and the command carries on to
                // the next record.
                BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }




    }


}
