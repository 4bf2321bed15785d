/*
 * Lists the datasources known locally or to a named server and emits one PWDatasourceEntry per
 * datasource. Native calls into dmscli.dll are declared as P/Invoke externs, and the two that
 * return string pointers get managed wrappers. ProcessRecord first selects a set of datasources,
 * which fixes the count. It then reads each value by its index in that set, so the select call
 * must come before any index-based getter. Numeric type codes and booleans are turned into text
 * before output.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Management.Automation;
using System.Runtime.InteropServices;


namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWDSConfigEntry")]
    public class GetPWDSConfigEntry : PSCmdlet
    {
        /// <summary>
        /// Returns a pointer to a native UTF-16 string; use the wrapper below so the text becomes a
        /// managed string.
        /// </summary>
        [DllImport("dmscli.dll", EntryPoint = "aaApi_GetDatasourceHostname",
            CharSet = CharSet.Unicode)]
        public static extern IntPtr unsafe_aaApi_GetDatasourceHostname(int iIndex);
        public static string aaApi_GetDatasourceHostname(int iIndex)
        {
            // PtrToStringUni returns null for a zero pointer, so callers can get null rather than
            // an empty string.
            return Marshal.PtrToStringUni(unsafe_aaApi_GetDatasourceHostname(iIndex));
        }

        [DllImport("dmscli.dll", EntryPoint = "aaApi_GetDatasourceInternalName",
            CharSet = CharSet.Unicode)]
        public static extern IntPtr unsafe_aaApi_GetDatasourceInternalName(int iIndex);
        public static string aaApi_GetDatasourceInternalName(int iIndex)
        {
            return Marshal.PtrToStringUni(unsafe_aaApi_GetDatasourceInternalName(iIndex));
        }

        [DllImport("dmscli.dll", EntryPoint = "aaApi_GetDatasourceServerAddress2",
            CharSet = CharSet.Unicode)]
        public static extern uint aaApi_GetDatasourceServerAddress2(
            int iIndex);

        [DllImport("dmscli.dll", EntryPoint = "aaApi_GetDatasourceType",
            CharSet = CharSet.Unicode)]
        public static extern int aaApi_GetDatasourceType(
            int iIndex);

        [DllImport("dmscli.dll", EntryPoint = "aaApi_GetDatasourceInterfaceType",
            CharSet = CharSet.Unicode)]
        public static extern int aaApi_GetDatasourceInterfaceType(
            int iIndex);

        [DllImport("dmscli.dll", EntryPoint = "aaApi_GetLocalHostName",
            CharSet = CharSet.Unicode)]
        public static extern bool aaApi_GetLocalHostName(
            int iIndex);

        [DllImport("dmscli.dll", EntryPoint = "aaApi_IsDatasourceSSO",
                CharSet = CharSet.Unicode)]
        public static extern bool aaApi_IsDatasourceSSO(
            int iIndex);

        [DllImport("dmscli.dll", EntryPoint = "aaApi_IsDatasourceSTS",
            CharSet = CharSet.Unicode)]
        public static extern bool aaApi_IsDatasourceSTS(
            int iIndex);


        /// <summary>
        /// Selects the datasources reported by the given server and returns how many were found;
        /// the index-based getters then refer to this selection.
        /// </summary>
        [DllImport("dmscli.dll", EntryPoint = "aaApi_SelectDatasourcesByServer2",
            CharSet = CharSet.Unicode)]
        public static extern int aaApi_SelectDatasourcesByServer2(
            uint uiFlags, string sServerAddr, uint uiType);

        #region "Parameters"
        /// <summary>
        /// Optional; when null or empty, the locally known datasources are listed. Accepts pipeline
        /// input, so ProcessRecord runs once per piped server name.
        /// </summary>
        [Parameter(Position = 0, Mandatory = false, ValueFromPipeline = true)]
        public String Server { get; set; }
     
        /// <summary>
        /// Case-insensitive substring filter on the datasource name; for example "prod" keeps a
        /// datasource named "SRV:Production". Null or empty keeps them all.
        /// </summary>
        [Parameter(Position = 1, Mandatory = false)]
        public String DatasourceName { get; set; }
        #endregion
        
        protected override void ProcessRecord()
        {
            List<PWDatasourceEntry> pwDSE = new List<PWDatasourceEntry>();
            uint uiFlags = 0x00000000;
            uint uiType = 0x00000000;
            int iDS = 0;

            //If no server is provided, then we just get what is locally known.
            if (String.IsNullOrEmpty(Server))
                iDS = PWWrapper.aaApi_SelectDatasources();
            else
            {
                // Initialization runs only on this branch, just before the server query.
                PWWrapper.aaApi_Initialize(0x00000000);
                iDS = aaApi_SelectDatasourcesByServer2(uiFlags, Server, uiType);
            }

            // A zero or negative count ends the record with no output at all, not even an empty
            // array.
            if (iDS <= 0) return;

            for(int i = 0; i != iDS; i++)
            {
                String sDSName = PWWrapper.aaApi_GetDatasourceName(i);
                // The name is read first so that filtered-out datasources skip the remaining
                // native calls.
                if ((!String.IsNullOrEmpty(DatasourceName)) && (!sDSName.ToLower().Contains(DatasourceName.ToLower())))
                    continue;
                
                String sInternalDSName = aaApi_GetDatasourceInternalName(i);
                String sDSFullName = PWWrapper.aaApi_GetDatasourceFullName(i);
                String sDSHostName = aaApi_GetDatasourceHostname(i);
                int iDSType = aaApi_GetDatasourceType(i);
                int iInterfaceType = aaApi_GetDatasourceInterfaceType(i);
                
                String sInterfaceType = string.Empty;
                String sDSType = string.Empty;

                // Codes 0, 1 and 2 map to fixed labels; any other value also yields "Unknown".
                switch (iDSType)
                {
                    //Unknown type
                    case 0x00000000:
                        sDSType = "Unknown";
                        break;

                    //ODBC/Oracle
                    case 0x00000001:
                        sDSType = "ODBC/Oracle";
                        break;

                    //SQL Server
                    case 0x00000002:
                        //Is SQL Server
                        sDSType = "SQL Server";
                        break;

                    default :
                        sDSType = "Unknown";
                        break;
                }

                // Only interface code 1 has a label; every other value, 0 included, becomes
                // "Unknown".
                switch(iInterfaceType)
                {
                    case 0x00000001:
                        sInterfaceType = "ODBC";
                        break;
                    default :
                        sInterfaceType = "Unknown";
                        break;
                }

                bool bSSO = aaApi_IsDatasourceSSO(i);
                bool bSTS = false;
                int major = 0;
                int minor = 0;
                int dot = 0;
                int tag = 0;

                // The version is read again for each datasource; its parts feed the STS check
                // below.
                PWWrapper.aaApi_GetAPIVersion (ref major, ref minor, ref dot, ref tag);
                // STS is queried only when the API version passes this check; otherwise it is
                // reported as False. Any version from 10.0.2 onwards qualifies, including 11.0.x.
                if (major > 10 || (major == 10 && (minor > 0 || dot >= 2)))
                {
                    bSTS = aaApi_IsDatasourceSTS(i);
                }

                PWDatasourceEntry pwdse = new PWDatasourceEntry();
                pwdse.HostName = sDSHostName;
                pwdse.FullName = sDSFullName;
                pwdse.Name = sDSName;
                pwdse.InternalName = sInternalDSName;
                pwdse.Type = sDSType;
                pwdse.InterfaceType = sInterfaceType;
                // Booleans are stored as "True" or "False" text, so consumers compare strings.
                pwdse.SSO = bSSO.ToString();
                pwdse.STS = bSTS.ToString();
                pwDSE.Add(pwdse);
            }  

            // Passing true enumerates the array, so each entry goes down the pipeline as its own
            // object.
            WriteObject(pwDSE.ToArray(), true);
        }
    }
}
