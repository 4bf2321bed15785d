/*
 * A cmdlet that lists storage areas, optionally keeping only those whose names match a given list
 * without regard to case. It selects all storages, walks them by index, and builds a Storage
 * object for each name that passes the filter. The selection is then restored before the next
 * index is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Management.Automation.Host;
using System.ComponentModel;

using Bentley.ProjectWise.PowerShell.Common;

namespace DALVERIO
{
    [Cmdlet(VerbsCommon.Get, "PWStorageAreaList")]
    public class GetPWStorageAreaList : PSCmdlet
    {
		/// <summary>
		/// If the array is null or empty, every storage area is returned.
		/// </summary>
		[Parameter(Position = 0)]
        public string[] StorageAreaNames { get; set; }

        protected override void ProcessRecord()
		{
            List<Storage> lstOfStorageAreas = new List<Storage>();

            // Select Storage List
            int iCount = PWWrapper.aaApi_SelectAllStorages();

            // If the select returns zero or less, the loop does not run and an empty result is
            // written.
            for (int iIdx = 0; iIdx < (int)iCount; iIdx++)
            {
                string strStorageName = PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Name, iIdx);

                bool bIsInList = false;

                if (this.StorageAreaNames != null)
                {
                    if (this.StorageAreaNames.Length > 0)
                    {
                        foreach(string strAName in this.StorageAreaNames)
                        {
                            // The match compares both names lowercased, so "Main" matches "MAIN".
                            if(strAName.ToLower() == strStorageName.ToLower())
                            {
                                bIsInList = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        bIsInList = true;
                    }
                }
                else
                {
                    bIsInList = true;
                }

                if (bIsInList)
                {
                    // All constructor arguments are evaluated before the constructor runs, so
                    // every property here is read at iIdx under the full-list selection.
                    lstOfStorageAreas.Add(new Storage(PWWrapper.aaApi_GetStorageId(iIdx),
                        strStorageName,
                        PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.Description, iIdx),
                        PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.DBStorageName, iIdx),
                        PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.ServerName, iIdx),
                        PWWrapper.aaApi_GetStorageStringProperty(PWWrapper.StorageProperty.StoragePath, iIdx)
                        ));
                    // The Storage constructor selects its own storage area; select them all again
                    // for the next index.
                    PWWrapper.aaApi_SelectAllStorages();
                }
            }

            // Writes each Storage separately; no matches means no output.
            WriteObject(lstOfStorageAreas.ToArray(), true);
		}
    }
}
