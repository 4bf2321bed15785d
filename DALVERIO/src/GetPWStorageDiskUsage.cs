/*
 * A cmdlet that reports free and used space for ProjectWise storage areas, optionally keeping only
 * those below a free-space threshold. Storages come from the first source given: piped Storage
 * objects, otherwise a single name, otherwise every storage. They are collected by id into a
 * sorted map, so duplicates collapse and processing runs in ascending id order. For each id, a
 * native call fills a size-prefixed struct. Its numbers become a StorageAttributes object with a
 * computed free percentage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Management.Automation.Host;
using Bentley.ProjectWise.PowerShell.Common;
using System.IO;
using System.Runtime.InteropServices;  // for DllImport

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWStorageDiskUsage", DefaultParameterSetName = "InputStorageAreas")]
    public class GetPWStorageDiskUsage : PSCmdlet
    {
        /// <summary>
        /// Output shape; one instance per storage whose attribute call succeeds and that passes the
        /// threshold.
        /// </summary>
        public class StorageAttributes
        {
            public string StorageName { get; set; }
            public string Server { get; set; }
            public string Path { get; set; }
            public ulong UserAvailableSpace { get; set; }
            public ulong UserVolumeSize { get; set; }
            public ulong TotalStorageAreaFileSize { get; set; }
            public double PercentFree { get; set; }
        }

        /// <summary>
        /// Native entry point in dmscli.dll; the struct is passed by reference for the call to
        /// fill. A false return makes the caller skip that storage.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        public static extern bool aaApi_GetStorageAttributes(int iStorageId, ref StorageAttributesStruct storageAttributes);

        /// <summary>
        /// Field order and types define the memory layout handed to the native call, so do not
        /// reorder or retype them. With five ulong fields, Marshal.SizeOf gives 40, the value
        /// written into ulStructureSize.
        /// </summary>
        public struct StorageAttributesStruct
        {
            public ulong ulStructureSize;
            public ulong ulUserFreeSpace;
            public ulong ulUserVolumeSize;
            public ulong ulTotalVolumeSize;
            public ulong ulTotalFileSize;
        }

        Storage[] inputStorageAreas;

        /// <summary>
        /// Name, server and path held for each storage id until the attributes are fetched.
        /// </summary>
        private class StorageDetails
        {
            public string Name { get; set; }
            public string Server { get; set; }
            public string Path { get; set; }
        }


        /// <summary>
        /// Not mandatory; when null or empty, StorageAreaName or the full storage list is used
        /// instead.
        /// </summary>
        [Parameter(Position = 0, ValueFromPipeline = true, ParameterSetName = "InputStorageAreas")]
        public Storage[] InputStorageAreas
        {
            get
            {
                return (this.inputStorageAreas);
            }
            set
            {
                this.inputStorageAreas = value;
            }
        }

        /// <summary>
        /// Only consulted when no storages are piped in.
        /// </summary>
        [Parameter(Position = 1)]
        public string StorageAreaName { get; set; }

        /// <summary>
        /// Zero or a negative value disables filtering; a positive value keeps only storages
        /// strictly below it.
        /// </summary>
        [Parameter(Position = 2)]
        public int ThresholdPercentFree { get; set; }

        protected override void ProcessRecord()
        { 
            List<StorageAttributes> lstOfStorageAreas = new List<StorageAttributes>();

            SortedList<int, StorageDetails> objStoragesToProcess = new SortedList<int, StorageDetails>();


            if (InputStorageAreas != null && InputStorageAreas.Length > 0)
            {
                foreach(Storage objStorage in InputStorageAreas)
                {
                    if (!objStoragesToProcess.ContainsKey(objStorage.ID))
                    {
                        StorageDetails sd = new StorageDetails();
                        sd.Name = objStorage.Name;
                        sd.Server = objStorage.Host;
                        sd.Path = objStorage.Path;

                        objStoragesToProcess.Add(objStorage.ID, sd);
                    }
                }
            }
            else if (!string.IsNullOrEmpty(StorageAreaName))
            {
                // An id of zero or less is treated as not found; the cmdlet logs it and returns
                // without writing anything.
                int iStorageID = PWWrapper.GetStorageAreaId(StorageAreaName);

                if (iStorageID > 0)
                {
                    if (!objStoragesToProcess.ContainsKey(iStorageID))
                    {
                        // If the select fails, nothing is queued and an empty array is written.
                        if (PWWrapper.aaApi_SelectStorage(iStorageID) == 1)
                        {
                            StorageDetails sd = new StorageDetails();
                            sd.Name = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Name, 0);
                            sd.Server = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.ServerName, 0);
                            sd.Path = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.StoragePath, 0);

                            objStoragesToProcess.Add(iStorageID, sd);
                        }
                    }
                }
                else
                {
                    BPSUtilities.WriteLog("Storage Area '{0}' not found.", StorageAreaName);
                    return;
                }
            }
            else
            {
                int iCount = PWWrapper.aaApi_SelectAllStorages();

                for (int iIdx = 0; iIdx < (int)iCount; iIdx++)
                {
                    // The map key is the storage id, so a storage listed twice is kept only once.
                    if (!objStoragesToProcess.ContainsKey(PWWrapper.aaApi_GetStorageId(iIdx)))
                    {
                        StorageDetails sd = new StorageDetails();
                        sd.Name = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Name, iIdx);
                        sd.Server = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.ServerName, iIdx);
                        sd.Path = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.StoragePath, iIdx);

                        objStoragesToProcess.Add(PWWrapper.aaApi_GetStorageId(iIdx), sd);
                    }
                }
            }

            foreach (KeyValuePair<int, StorageDetails> kvp in objStoragesToProcess)
            {
                StorageAttributesStruct structure = new StorageAttributesStruct();
                // The size field must be filled before the call; it is the first field of the
                // struct.
                structure.ulStructureSize = (ulong)Marshal.SizeOf(structure);

                // Storages whose attribute call returns false are dropped without logging.
                if (aaApi_GetStorageAttributes(kvp.Key, ref structure))
                {
                    StorageAttributes objStorageAttribute = new StorageAttributes();

                    objStorageAttribute.StorageName = kvp.Value.Name;
                    objStorageAttribute.Server = kvp.Value.Server;
                    objStorageAttribute.Path = kvp.Value.Path;
                    objStorageAttribute.UserAvailableSpace = structure.ulUserFreeSpace;
                    objStorageAttribute.UserVolumeSize = structure.ulUserVolumeSize;
                    objStorageAttribute.TotalStorageAreaFileSize = structure.ulTotalFileSize;

                    // Free space divided by user volume size, as a percentage: 25 of 100 units
                    // gives 25.0. A zero volume size gives NaN or Infinity, and NaN is never below
                    // a threshold.
                    objStorageAttribute.PercentFree = ((double)structure.ulUserFreeSpace / (double)structure.ulUserVolumeSize) * 100.0;

                    if (ThresholdPercentFree > 0)
                    {
                        // With a threshold of 10, a storage at 8.3 percent is kept and one at 25.0
                        // is dropped.
                        if (objStorageAttribute.PercentFree < ThresholdPercentFree)
                        {
                            lstOfStorageAreas.Add(objStorageAttribute);
                        }
                    }
                    else
                    {
                        lstOfStorageAreas.Add(objStorageAttribute);
                    }
                }
            }

            // Each StorageAttributes object reaches the pipeline separately; an empty list writes
            // nothing.
            WriteObject(lstOfStorageAreas.ToArray(), true);
        }
    }
}
