/*
 * Lists every workflow state in the datasource as PWState objects with id, name and description. A
 * select count of 0 or less leaves the list empty, so nothing is written. The list is enumerated,
 * so each state goes to the pipeline separately.
 */
using System.Collections.Generic;
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWStates")]
    public class GetPWStates : PSCmdlet
    {
        protected override void ProcessRecord()
        {
            List<PWState> PWStates = new List<PWState>();
            int iCount = PWWrapper.aaApi_SelectAllStates();
            if (iCount > 0)
            {
                for (int i = 0; i < iCount; i++)
                {
                    PWState PWState = new PWState();
                    PWState.Id = PWWrapper.aaApi_GetStateId(i);
                    PWState.Name = PWWrapper.aaApi_GetStateStringProperty(
                        PWWrapper.StateProperty.Name, i);
                    PWState.Description = PWWrapper.aaApi_GetStateStringProperty(
                        PWWrapper.StateProperty.Description, i);

                    PWStates.Add(PWState);
                }
            }
            WriteObject(PWStates, true);
        }
    }
}
