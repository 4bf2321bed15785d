// Stand-in for the datasource client API (PWWrapper): managed workspaces. A configuration block is
// a row of dms_cfgblock attached to an object (a folder, for the project association) at a level;
// its variables are rows of dms_cfgvar, each with its values as one text. Both are read through
// data buffers (Buffers.cs).
using System;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        public enum WorkspaceAssocObjectType { eWorkspaceAssocObject_Project = 1 }

        /// <summary>The value is the index of the column in s_workspaceVariableColumns.</summary>
        public enum WorkspaceDmsBufferVariablesProperty
        {
            eWorkspaceDmsBufferVariables_VariableId = 1, eWorkspaceDmsBufferVariables_VariableName = 2,
            eWorkspaceDmsBufferVariables_Values = 3
        }

        /// <summary>The module reads block buffers by the literal ids 1 (id), 3 (level), 4 (name) and 5 (description).</summary>
        private static readonly string[] s_workspaceColumns = { null, "o_blockno", "o_objectno", "o_level", "o_name", "o_desc" };
        private static readonly string[] s_workspaceVariableColumns = { null, "o_varno", "o_name", "o_values" };

        /// <summary>The configuration blocks attached to an object, in level and name order; a zero handle when it has none.</summary>
        public static IntPtr aaApi_MwpSelectWorkspaceDataBuffer(WorkspaceAssocObjectType type, ref Guid sourceKey, int objectId, int reserved1, int reserved2)
        {
            return NewBuffer(SelectInto("workspace", "select * from dms_cfgblock where o_assoctype = @p0 and o_objectno = @p1 order by o_level, o_name", (int)type, objectId),
                "workspace", s_workspaceColumns);
        }

        /// <summary>The variables of a configuration block, by name; a zero handle when it has none.</summary>
        public static IntPtr workspace_selectConfBlockVars(int blockId)
        {
            return NewBuffer(SelectInto("workspace variable", "select * from dms_cfgvar where o_blockno = @p0 order by o_name", blockId),
                "workspace variable", s_workspaceVariableColumns);
        }

        public static int workspace_getItemCountInDataBuffer(IntPtr buffer)
        {
            return aaApi_DmsDataBufferGetCount(buffer);
        }

        public static int workspace_getDataBufferNumericProperty(IntPtr buffer, WorkspaceDmsBufferVariablesProperty property, int index)
        {
            return aaApi_DmsDataBufferGetNumericProperty(buffer, (int)property, index);
        }

        public static string workspace_getDataBufferStringProperty(IntPtr buffer, WorkspaceDmsBufferVariablesProperty property, int index)
        {
            return aaApi_DmsDataBufferGetStringProperty(buffer, (int)property, index);
        }
    }
}
