/*
 * Creates a workflow state from a name and an optional description, then writes it back as read
 * from the datasource. The create call fills the new id through ref. The state is then selected by
 * that id, and its name and description are read from row 0. A failed create is only logged, and
 * nothing is written.
 */
using System.Management.Automation;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.New, "PWState")]
    public class NewPWState : PSCmdlet
    {
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
        public string Name { get; set; }
        [Parameter(Position = 1, Mandatory = false, ValueFromPipeline = false)]
        public string Description { get; set; }

        protected override void ProcessRecord()
        {
            // Stays -1 until the create call sets it.
            int iStateId = -1;

            if (!PWWrapper.aaApi_CreateState(
                    ref iStateId,
                    Name,
                    Description))
            {
                BPSUtilities.WriteLog("ERROR: Failed to create new workflow state.");
                BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
            }
            else
            {
                PWState newState = new PWState();
                // A select result of -1 or 0 still writes a PWState, holding Id 0 and a null name
                // and description.
                switch (PWWrapper.aaApi_SelectState(iStateId))
                {
                    case -1:
                        BPSUtilities.WriteLog("ERROR: Failed to select workflow state.");
                        BPSUtilities.WriteLog("--Detail: {0}", PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                        break;
                    case 0:
                        break;
                    case 1:
                        newState.Id = iStateId;
                        newState.Name = PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.Name, 0);
                        newState.Description = PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.Description, 0);
                        break;
                }
                WriteObject(newState);
            }
        }
    }
}
