using System;
using System.Management.Automation;

namespace DALVERIO
{
    /// <summary>
    /// <para type="synopsis">Gets the ProjectWise current session.</para>
    /// <para type="description">This command will get the ProjectWise current session.</para>
    /// <para type="examples">
    /// <para>Gets the current ProjectWise session.</para>
    /// <para>PS C:\</para>
    /// <code>Get-PWCurrentDSSession</code>
    /// </para>
    /// <para></para>
    /// </summary>

    [Cmdlet(VerbsCommon.Get, "PWCurrentDSSession")]
    public class GetCurrentPWDSSession : PSCmdlet
    {
        /// <summary>
        /// This method gets called once for each cmdlet in the pipeline when the pipeline starts executing
        /// </summary>
        protected override void ProcessRecord()
        {
            // Filled in by the call below; it is only valid when that call returns true.
            IntPtr hSession = new IntPtr();
            if (!PWWrapper.aaApi_GetCurrentSession(ref hSession))
            {
                // failed to obtain session
                Exception ex = new Exception(PWWrapper.aaApi_GetMessageByErrorId(PWWrapper.aaApi_GetLastErrorId()));
                // The error record is followed by false, so callers receive either a session
                // handle or false.
                this.WriteError(new ErrorRecord(ex, "Failed to obtain current ProjectWise session information.", ErrorCategory.NotSpecified, "ProjectWise Session"));
                this.WriteObject(false);
            }
            else
            {
                // The raw handle is written so it can later be passed to Set-PWDSSession.
                this.WriteObject(hSession);
            }
        }
    }
}
