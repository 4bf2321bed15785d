using System;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// <para type="synopsis">Sets the ProjectWise current session.</para>
    /// <para type="description">This command will set the ProjectWise current session.</para>
    /// <para type="examples">
    /// <para>Sets the current ProjectWise session.</para>
    /// <para>PS C:\</para>
    /// <code>Set-PWDSSession</code>
    /// </para>
    /// <para></para>
    /// </summary>

    [Cmdlet(VerbsCommon.Set, "PWDSSession")]
    public class SetPWDSSession : PSCmdlet
    {
        /// <summary>
        /// <para type="description">ProjectWise session to set.</para>
        /// </summary>
        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
        public IntPtr PWDSSession { get; set; }

        /// <summary>
        /// This method gets called once for each cmdlet in the pipeline when the pipeline starts executing
        /// </summary>
        protected override void ProcessRecord()
        {
            // The handle must come from Get-PWCurrentDSSession; a made-up value is only rejected
            // if the API itself rejects it.
            if (!PWWrapper.aaApi_SetCurrentSession(this.PWDSSession))
            {
                // failed to set session
                Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                // Failure writes both an error record and false, so scripts can test the output
                // without catching errors.
                this.WriteError(new ErrorRecord(ex, "Failed to set current ProjectWise session information.", ErrorCategory.NotSpecified, "ProjectWise Session"));
                this.WriteObject(false);
            } 
            else
            {
                this.WriteObject(true);
            }
        }
    }
}
