/*
 * Name-to-id and id-to-name helpers for workflows and states, plus a routine that returns a
 * workflow's states in link order. The lookups select all rows of a kind and scan them by index.
 * They tell apart a failed select (logged, -1), an empty set (0) and a match (its id).
 * GetWorkflowStatesInOrder puts the workflow's states into a map keyed by id and attaches previous
 * and next ids from the state links. It then walks the next ids from the state whose previous id
 * is 0.
 */
using System;
using System.Management.Automation;
using Bentley.ProjectWise.PowerShell.Common;
using System.Collections;
using System.Collections.Generic;

namespace DALVERIO
{
    public class CommonWorkflowStateMethods
    {
        /// <summary>
        /// Returns -1 when the select fails or no name matches, and 0 when there are no workflows.
        /// Otherwise it returns the id of the first case-insensitive match. A caller cannot tell a
        /// failed select from an unknown name by the value alone.
        /// </summary>
        public static int getWorkflowIDByName(string sWorkflowName)
        {
            int iWorkflowID = -1;
            int count = PWWrapper.aaApi_SelectAllWorkflows();
            switch (count)
            {
                case -1:
                    BPSUtilities.WriteLog("ERROR: Failed to select all workflows.");
                    BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    break;
                case 0:
                    iWorkflowID = 0;
                    break;
                default:
                    for (int i = 0; i < count; i++)
                    {
                        string sTempWorkflowName = PWWrapper.aaApi_GetWorkflowStringProperty(
                                PWWrapper.WorkflowProperty.Name, i);
                        // A null name from the API, or a null argument, makes ToLower throw.
                        if (sTempWorkflowName.ToLower().Equals(sWorkflowName.ToLower()))
                        {
                            iWorkflowID = PWWrapper.aaApi_GetWorkflowId(i);
                            break;
                        }
                    }
                    break;
            }

            return iWorkflowID;
        }

        /// <summary>
        /// Same scheme as getWorkflowIDByName, applied to all states.
        /// </summary>
        public static int getStateIDByName(string sStateName)
        {
            int iStateID = -1;
            int count = PWWrapper.aaApi_SelectAllStates();
            switch (count)
            {
                case -1:
                    BPSUtilities.WriteLog("ERROR: Failed to select all states.");
                    BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    break;
                case 0:
                    iStateID = 0;
                    break;
                default:
                    for (int i = 0; i < count; i++)
                    {
                        string sTempStateName = PWWrapper.aaApi_GetStateStringProperty(
                                PWWrapper.StateProperty.Name, i);
                        if (sTempStateName.ToLower().Equals(sStateName.ToLower()))
                        {
                            iStateID = PWWrapper.aaApi_GetStateId(i);
                            break;
                        }
                    }
                    break;
            }

            return iStateID;
        }

        /// <summary>
        /// Selects one state by id and reads its name from row 0 of that selection. Returns an
        /// empty string when the select fails or finds nothing.
        /// </summary>
        public static string getStateNameByID(int iStateID)
        {
            string sStateName = string.Empty;

            int result = PWWrapper.aaApi_SelectState(iStateID);
            switch (result)
            {
                case -1:
                    BPSUtilities.WriteLog("ERROR: Failed to select state.");
                    BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                    break;
                case 0:
                    break;
                default:
                    sStateName = PWWrapper.aaApi_GetStateStringProperty(
                                PWWrapper.StateProperty.Name, 0);
                    break;
            }

            return sStateName;
        }

        public static List<PWState> GetWorkflowStatesInOrder(string sWorkflowName)
        {
            List<PWState> PWWorkflowStates = new List<PWState>();
            int iWorkflowId = -1;
            // Resolved through PWWrapper.GetWorkflowId rather than getWorkflowIDByName.
            iWorkflowId = PWWrapper.GetWorkflowId(sWorkflowName);

            int iWorkflowStatesCount = -1;
            iWorkflowStatesCount = PWWrapper.aaApi_SelectStatesByWorkflow(iWorkflowId);

            // Keyed by state id, so a duplicate row is kept once and each link finds its state
            // directly.
            SortedList<int, PWState> WorkflowStatesList = new SortedList<int, PWState>();
            for (int i = 0; i < iWorkflowStatesCount; i++)
            {
                string statename = PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.Name, i);
                int stateid = PWWrapper.aaApi_GetStateId(i);
                PWState workflowState = new PWState();
                workflowState.Name = statename;
                workflowState.Id = stateid;
                if (!WorkflowStatesList.ContainsKey(stateid))
                    WorkflowStatesList.Add(stateid, workflowState);
            }

            // Links are selected with -1 as the state id, and each link's current, previous and
            // next ids are read from that result.
            int iWorkflowStateLinkCount = PWWrapper.aaApi_SelectWorkflowStateLinks(iWorkflowId, -1);
            int iStartingStateID = -1;
            for (int i = 0; i < iWorkflowStateLinkCount; i++)
            {
                int iCurrentStateID = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(PWWrapper.WorkflowStateProperty.CurrentState, i);
                int iPreviousStateID = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(PWWrapper.WorkflowStateProperty.PreviousStateID, i);
                int iNextStateID = PWWrapper.aaApi_GetWorkflowStateLinkNumericProperty(PWWrapper.WorkflowStateProperty.NextStateID, i);
                if (WorkflowStatesList.ContainsKey(iCurrentStateID))
                {
                    WorkflowStatesList[iCurrentStateID].iPrevious = iPreviousStateID;
                    WorkflowStatesList[iCurrentStateID].iNext = iNextStateID;
                    // A link with previous 0 marks the head. If several do, the last one read
                    // wins.
                    if (iPreviousStateID == 0)
                        iStartingStateID = iCurrentStateID;
                }
            }

            // Walks from the head along iNext until it reaches 0 or an id not in the map. For
            // example, links 10 (prev 0, next 20), 20 (prev 10, next 30) and 30 (prev 20, next 0)
            // give order 10, 20, 30. States not reached from the head are left out, and with no
            // head the list is empty.
            if (iStartingStateID > 0)
            {
                while (iStartingStateID > 0)
                {
                    if (WorkflowStatesList.ContainsKey(iStartingStateID))
                    {
                        PWWorkflowStates.Add(WorkflowStatesList[iStartingStateID]);
                        iStartingStateID = WorkflowStatesList[iStartingStateID].iNext;
                    }
                    else
                    {
                        iStartingStateID = 0;
                    }
                }
            }

            return PWWorkflowStates;
        }
    }
}
