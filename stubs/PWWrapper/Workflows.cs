// Stand-in for the datasource client API (PWWrapper): workflows (dms_workflow), states (dms_state)
// and the states of each workflow in their order (dms_wfstate). A state's previous and next
// states are its neighbours in that order; the workflow's first state is its default state.
using System;
using System.Collections.Generic;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        /// <summary>Every workflow of the stand-in serves documents and folders alike; the type is not kept.</summary>
        public enum WorkflowTypes { WFTYPE_STANDARD = 0, DocumentAndProject = 1 }

        public enum WorkflowProperty { Name = 2, WF_NAME = 2, WF_WORKFLOW_NAME = 2, WORKFLOW_Name = 2, aaAPI_WF_NAME = 2, Description = 3 }
        private static readonly string[] s_workflowColumns = { "o_workflowno", "o_workflowno", "o_wfname", "o_wfdesc" };

        public enum StateProperty { Name = 2, STATE_Name = 2, StateName = 2, State_Name = 2, aaAPI_ST_NAME = 2, Description = 3 }
        private static readonly string[] s_stateColumns = { "o_stateno", "o_stateno", "o_statename", "o_statedesc" };

        /// <summary>Properties of a workflow's state link; the caller reads each link's state as its DefaultStateID, the first link's being the default.</summary>
        public enum WorkflowStateProperty
        {
            StateId = 1, CurrentState = 1, State = 1, DefaultStateID = 1,
            PreviousStateID = 2, PreviousStateId = 2, PreviousState = 2,
            NextStateID = 3, NextStateId = 3, NextState = 3,
        }
        private static readonly string[] s_workflowStateColumns = { null, "o_stateno", "o_prevstateno", "o_nextstateno" };

        public static int aaApi_SelectWorkflow(int workflowId)
        {
            return SelectInto("workflow", "select * from dms_workflow where o_workflowno = @p0", workflowId);
        }

        public static int aaApi_SelectAllWorkflows()
        {
            return SelectInto("workflow", "select * from dms_workflow order by o_wfname");
        }

        public static int aaApi_GetWorkflowId(int index)
        {
            return SelectedInt("workflow", "o_workflowno", index);
        }

        public static string aaApi_GetWorkflowStringProperty(WorkflowProperty property, int index)
        {
            return SelectedString("workflow", s_workflowColumns[(int)property], index);
        }

        public static int GetWorkflowId(string name)
        {
            return ScalarInt("select o_workflowno from dms_workflow where lower(o_wfname) = lower(@p0)", name);
        }

        public static string GetWorkflowName(int workflowId)
        {
            return Convert.ToString(Scalar("select o_wfname from dms_workflow where o_workflowno = @p0", workflowId));
        }

        public static SortedList<int, string> GetWorkflowsById()
        {
            return IdNameList("select o_workflowno, o_wfname from dms_workflow");
        }

        public static SortedList<string, int> GetWorkflowsByName()
        {
            return NameIdList("select o_workflowno, o_wfname from dms_workflow");
        }

        /// <summary>Creates a workflow of a name not yet taken (case ignored); its id comes back in workflowId.</summary>
        public static bool aaApi_CreateWorkflow(ref int workflowId, WorkflowTypes type, string name, string description)
        {
            int id = CreateNamed("dms_workflow", "o_wfname", "o_wfdesc", name, description);
            if (id > 0)
                workflowId = id;
            return id > 0;
        }

        /// <summary>Inserts a row of a name not yet taken in the table; its id, or 0 with the last error set.</summary>
        private static int CreateNamed(string table, string nameColumn, string descriptionColumn, string name, string description)
        {
            if (Db == null)
                return 0;
            if (string.IsNullOrEmpty(name) || ScalarInt(string.Format("select count(*) from {0} where lower({1}) = lower(@p0)", table, nameColumn), name) > 0)
            {
                SetError(string.IsNullOrEmpty(name) ? ERR_INVALID : ERR_EXISTS, name);
                return 0;
            }
            Execute(Db, string.Format("insert into {0} ({1}, {2}) values (@p0, @p1)", table, nameColumn, descriptionColumn), name, description ?? "");
            Ok();
            return ScalarInt("select last_insert_rowid()");
        }

        public static int aaApi_SelectState(int stateId)
        {
            return SelectInto("state", "select * from dms_state where o_stateno = @p0", stateId);
        }

        public static int aaApi_SelectAllStates()
        {
            return SelectInto("state", "select * from dms_state order by o_statename");
        }

        /// <summary>The states of a workflow in their order.</summary>
        public static int aaApi_SelectStatesByWorkflow(int workflowId)
        {
            return SelectInto("state", "select s.* from dms_state s join dms_wfstate w on w.o_stateno = s.o_stateno where w.o_workflowno = @p0 order by w.o_seq", workflowId);
        }

        public static int aaApi_GetStateId(int index)
        {
            return SelectedInt("state", "o_stateno", index);
        }

        public static string aaApi_GetStateStringProperty(StateProperty property, int index)
        {
            return SelectedString("state", s_stateColumns[(int)property], index);
        }

        public static int GetStateId(string name)
        {
            return ScalarInt("select o_stateno from dms_state where lower(o_statename) = lower(@p0)", name);
        }

        public static SortedList<int, string> GetStatesById()
        {
            return IdNameList("select o_stateno, o_statename from dms_state");
        }

        public static SortedList<string, int> GetStatesByName()
        {
            return NameIdList("select o_stateno, o_statename from dms_state");
        }

        public static bool aaApi_CreateState(ref int stateId, string name, string description)
        {
            int id = CreateNamed("dms_state", "o_statename", "o_statedesc", name, description);
            if (id > 0)
                stateId = id;
            return id > 0;
        }

        /// <summary>
        /// The links of a workflow's states (one state, or all for -1) in their order: each state
        /// with its previous and next state (0 at the ends) and the workflow's default state.
        /// </summary>
        public static int aaApi_SelectWorkflowStateLinks(int workflowId, int stateId)
        {
            return SelectInto("link", "select * from (select o_workflowno, o_stateno, o_seq, lag(o_stateno, 1, 0) over w as o_prevstateno, " +
                "lead(o_stateno, 1, 0) over w as o_nextstateno from dms_wfstate where o_workflowno = @p0 " +
                "window w as (order by o_seq)) where @p1 = -1 or o_stateno = @p1 order by o_seq", workflowId, stateId);
        }

        public static int aaApi_GetWorkflowStateLinkNumericProperty(WorkflowStateProperty property, int index)
        {
            return SelectedInt("link", s_workflowStateColumns[(int)property], index);
        }

        /// <summary>
        /// Puts a state into a workflow: after the previous state when one is given, else before
        /// the next state when one is given, else at the end.
        /// </summary>
        public static bool aaApi_AddStateToWorkflow(int workflowId, int stateId, int previousStateId, int nextStateId)
        {
            if (Db == null)
                return false;
            if (ScalarInt("select (select count(*) from dms_workflow where o_workflowno = @p0) * (select count(*) from dms_state where o_stateno = @p1)", workflowId, stateId) == 0)
                return SetError(ERR_NOT_FOUND);
            if (ScalarInt("select count(*) from dms_wfstate where o_workflowno = @p0 and o_stateno = @p1", workflowId, stateId) > 0)
                return SetError(ERR_EXISTS);
            object place = previousStateId != 0 ? Scalar("select o_seq + 1 from dms_wfstate where o_workflowno = @p0 and o_stateno = @p1", workflowId, previousStateId)
                : nextStateId != 0 ? Scalar("select o_seq from dms_wfstate where o_workflowno = @p0 and o_stateno = @p1", workflowId, nextStateId)
                : Scalar("select coalesce(max(o_seq), 0) + 1 from dms_wfstate where o_workflowno = @p0", workflowId);
            if (place == null)
                return SetError(ERR_NOT_FOUND);
            Execute(Db, "update dms_wfstate set o_seq = o_seq + 1 where o_workflowno = @p0 and o_seq >= @p1", workflowId, place);
            Execute(Db, "insert into dms_wfstate (o_workflowno, o_stateno, o_seq) values (@p0, @p1, @p2)", workflowId, stateId, place);
            return Ok();
        }

        public static bool RemoveStateFromWorkflow(int workflowId, int stateId)
        {
            return Db != null && (Execute(Db, "delete from dms_wfstate where o_workflowno = @p0 and o_stateno = @p1", workflowId, stateId) > 0 ? Ok() : SetError(ERR_NOT_FOUND));
        }

        /// <summary>Deletes a workflow that no folder or document follows, with its state links.</summary>
        public static bool DeleteWorkflowByName(string name)
        {
            int id = GetWorkflowId(name);
            if (id == 0)
                return SetError(ERR_NOT_FOUND, name);
            if (ScalarInt("select (select count(*) from dms_proj where o_workflowno = @p0) + (select count(*) from dms_doc where o_workflowno = @p0)", id) > 0)
                return SetError(ERR_INVALID, name + " is in use.");
            Execute(Db, "delete from dms_wfstate where o_workflowno = @p0; delete from dms_workflow where o_workflowno = @p0", id);
            return Ok();
        }

        /// <summary>Deletes a state that is in no workflow and that no folder or document is in.</summary>
        public static bool DeleteStateByName(string name)
        {
            int id = GetStateId(name);
            if (id == 0)
                return SetError(ERR_NOT_FOUND, name);
            if (ScalarInt("select (select count(*) from dms_wfstate where o_stateno = @p0) + (select count(*) from dms_proj where o_stateno = @p0) + " +
                "(select count(*) from dms_doc where o_stateno = @p0)", id) > 0)
                return SetError(ERR_INVALID, name + " is in use.");
            Execute(Db, "delete from dms_state where o_stateno = @p0", id);
            return Ok();
        }
    }
}
