using System;
using System.Runtime.InteropServices;


namespace ECComponentAssembly
{
    public class AddGeoSpatialLocation
    {
        /// <summary>
        /// Adds a location to the GeoSpatial Database for a BPS Project
        /// </summary>
        /// <param name="iProjectId">Id of the Project</param>
        /// <param name="dLatitude">Latitude of the Location</param>
        /// <param name="dLongitude">Longitude of the Location</param>
        /// <param name="dSizeInSeconds">Size of the Location in Seconds</param>
        /// <returns>True if the location was assigned to the project</returns>
        #region
        public static bool AddLocation(int iProjectId, double dLatitude, double dLongitude, double dSizeInSeconds)
        {
            try
            {
                // Converts the extent from arc-seconds to degrees before the native call, for
                // example 36 seconds becomes 36 / 3600 = 0.01 degrees.
                return AssignLocationToFolder(iProjectId, dLatitude, dLongitude, (dSizeInSeconds * 1) / 3600);
            }
            catch (Exception e)
            {
                // Only the exception message is logged, and the caller just sees false.
                BPSUtilities.WriteLog(e.Message);
            }
            return false;
        }
        #endregion


        #region Wrapper Functions - Calls Unmanaged Code

        /// <summary>
        /// A missing DLL or entry point throws at call time, which AddLocation catches. The bool
        /// return is marshalled as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("PWSpatialWrapper.dll", EntryPoint = "AssignLocationToFolder", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool AssignLocationToFolder(int iFolderId, double dLatitude, double dLongitude, double dSize);

        #endregion
    }
}
