/*
 * Reads the secondary audit trail table name from a datasource string setting into a 256-character
 * buffer, and returns an empty string and logs an informational line if the call throws.
 */
using System.Text;
using System.Management.Automation;

namespace DALVERIO
{
    class CommonAuditTrailMethods
    {
        // retrieves the secondary audit trail table name.
        public static string getSecondaryTableInfo()
        {
            try
            {
                StringBuilder sb = new StringBuilder(256);
                int piSize = sb.Capacity;
                // piSize starts at the buffer capacity and is passed by reference; the returned
                // string is whatever the call left in the buffer.
                PWWrapper.aaApi_GetStringSetting((PWWrapper.DatasourceGenericSettings)119, sb, ref piSize);
                string tableName = sb.ToString();
                return tableName;
            }
            catch
            {
                BPSUtilities.WriteLog("INFO: Secondary Audit Trail table not configured.");
                return string.Empty;
            }
        }
    }
}
