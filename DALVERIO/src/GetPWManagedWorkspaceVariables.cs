/*
 * Lists the variables defined in managed workspace configuration blocks. For each block passed in,
 * the cmdlet asks PWWrapper for a native data buffer of that block's variables. It copies every
 * row into a ManagedWorkspaceVariable tagged with the block's name, ID and level, then frees the
 * buffer. ManagedWorkspaceConfigurationSettingsBlock objects, such as those emitted by
 * Get-PWManagedWorkspaces, are the expected input, and the collected variables go to the pipeline
 * one by one.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
#pragma warning disable IDE1006 // Naming Styles
namespace DALVERIO {




    [Cmdlet(VerbsCommon.Get, "PWManagedWorkspaceVariables", DefaultParameterSetName = "InputWorkspaces")]
    public class GetPWManagedWorkspaceVariables : PSCmdlet {

        /// <summary>
        /// Replaced by parameter binding before ProcessRecord runs, since the parameter is
        /// mandatory.
        /// </summary>
        ManagedWorkspaceConfigurationSettingsBlock[] inputWorkspaces = new ManagedWorkspaceConfigurationSettingsBlock[1];

        [Parameter(ParameterSetName = "InputWorkspaces", Position = 0, Mandatory = true,
            ValueFromPipeline = true)]
        public ManagedWorkspaceConfigurationSettingsBlock[] InputWorkspaces {
            get {
                return inputWorkspaces;
            }
            set {
                inputWorkspaces = value;
            }
        }

        /// <summary>
        /// Runs once per pipeline record, so the list and the no-variables message apply to each
        /// record separately, not to the whole pipeline.
        /// </summary>
        protected override void ProcessRecord() {
            var projectVariableList = new List<ManagedWorkspaceVariable>();
            foreach (var config in InputWorkspaces) {
                var cBlockVars = PWWrapper.workspace_selectConfBlockVars(config.ID);
                // A zero handle means no buffer came back; the block is skipped and there is
                // nothing to free.
                if (cBlockVars != IntPtr.Zero) {
                    var count = PWWrapper.workspace_getItemCountInDataBuffer(cBlockVars);
                    // Row i of the buffer is one variable, and every property read uses that same
                    // row index.
                    for (int i = 0; i < count; i++) {
                        var vars = new ManagedWorkspaceVariable();
                        vars.ID = PWWrapper.workspace_getDataBufferNumericProperty(cBlockVars, PWWrapper.WorkspaceDmsBufferVariablesProperty.eWorkspaceDmsBufferVariables_VariableId, i);
                        vars.Name = PWWrapper.workspace_getDataBufferStringProperty(cBlockVars, PWWrapper.WorkspaceDmsBufferVariablesProperty.eWorkspaceDmsBufferVariables_VariableName, i);
                        vars.Values = PWWrapper.workspace_getDataBufferStringProperty(cBlockVars, PWWrapper.WorkspaceDmsBufferVariablesProperty.eWorkspaceDmsBufferVariables_Values, i);
                        vars.ConfigurationBlockName = config.Name;
                        vars.ConfigurationBlockID = config.ID;
                        vars.ConfigurationBlockLevel = config.Level;

                        projectVariableList.Add(vars);
                    }
                    // Frees the native buffer only after every row has been copied into managed
                    // objects; the handle must not be read after this call.
                    PWWrapper.aaApi_DmsDataBufferFree(cBlockVars);
                }
            }
            // The message goes to the console, not the pipeline; an empty array is still written
            // and emits nothing.
            if (projectVariableList.Count == 0)
                Console.WriteLine("No variables defined in the given managed workspaces.");
            // Passing true enumerates the array, so each variable becomes a separate pipeline
            // object.
            WriteObject(projectVariableList.ToArray(), true);
        }
    }

    public class ManagedWorkspaceVariable {
        public string Name { get; set; }
        public int ID { get; set; }
        public string Description { get; set; }
        public int Flags { get; set; }
        public string Values { get; set; }
        public string ConfigurationBlockName { get; set; }
        public int ConfigurationBlockID { get; set; }
        public int ConfigurationBlockLevel { get; set; }
    }

    /// <summary>
    /// One configuration block linked to a project, together with the project's ID and name path;
    /// Get-PWManagedWorkspaceVariables reads its ID, Name and Level.
    /// </summary>
    public class ManagedWorkspaceConfigurationSettingsBlock {
        public string Name { get; set; }
        public int ID { get; set; }
        public string Description { get; set; }
        public int Level { get; set; }
        public int ProjectID { get; set; }
        public string FolderPath { get; set; }
    }


}
