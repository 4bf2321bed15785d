/*
 * Clears the environment of a folder, or of every folder in its branch when SubFolders is set, by
 * modifying each qualifying project with an EnvironmentID of 0. ProcessRecord resolves FolderPath
 * and hands the project number to ClearEnvironment. A folder qualifies only when the link data
 * selection for it returns 0 in its environment's table, or when it has no positive main
 * environment key.
 */
using System;
using System.Data;
using System.Management.Automation;

using PWSearchAssembly;

// This cmdlet iterates through a folder recursively (if requested) and removes all environments objects

namespace DALVERIO
{
	[Cmdlet(VerbsCommon.Clear, "PWEnvironmentByFolderPath")]
	public class ClearPWEnvironmentByFolderPath : Cmdlet
	{
		[Parameter(Position = 0, Mandatory = true)]
		public string FolderPath { get; set; }

		[Parameter(Position = 1, Mandatory = false)]
		public SwitchParameter SubFolders
		{
			get { return bSubFolders; }
			set { bSubFolders = value; }
		}
		/// <summary>
		/// False when the switch is omitted, so only the folder named by FolderPath is changed.
		/// </summary>
		private bool bSubFolders = false;

		/// <summary>
		/// iCount is shared by both branches, so the verbose messages show a running total of
		/// successful changes across the whole branch.
		/// </summary>
		private void ClearEnvironment(Int32 iProjectId, bool bGetSubFolders)
		{
			DataTable dt = PWSearch.GetAllProjectsInBranch(iProjectId, false);

			int iCount = 0;

			// Iterate through the projects
			foreach (DataRow dr in dt.Rows)
			{
				Int32 iChildId = (Int32)dr["ProjectId"];

				// Without subfolders the branch query still runs, but every row except the
				// starting folder is skipped.
				if (!bGetSubFolders && iChildId != iProjectId)
					continue;

				// Check if the folder content is linked to environment
				Int32 iEnvironmentId = 0;
				Int32 iTableId = 0;
				Int32 iColumnId = 0;

				// When environment table info is found, that table is used for the link data
				// check; otherwise the folder's main environment key decides.
				if (PWWrapper.aaApi_GetEnvTableInfoByProject(iChildId, ref iEnvironmentId, ref iTableId, ref iColumnId))
				{
					Int32 iCountObjs = 0;
					if (0 == PWWrapper.aaApi_SelectLinkDataByObject(iTableId,
									PWWrapper.ObjectTypeForLinkData.PROJECT, iChildId, 0, null, ref iCountObjs, null, PWWrapper.LinkDataSelectFlags.ALL))
					{
						PWWrapper.VaultDescriptor pVaultDescriptor = new PWWrapper.VaultDescriptor();

						// A failed modify is reported only through verbose output, not as an error
						// record, and processing moves on to the next folder.
						pVaultDescriptor.Flags = 3;
						pVaultDescriptor.EnvironmentID = 0;
						pVaultDescriptor.VaultID = iChildId;

						if (!PWWrapper.aaApi_ModifyProject2(ref pVaultDescriptor))
							WriteVerbose(string.Format("Error clearing environment on '{0}'",
								PWWrapper.GetProjectNamePath2(iChildId)));
						else
							WriteVerbose(string.Format("Cleared {0} projects", ++iCount));
					}
				}
				else
				{
					// See if a default environment is applied to this folder
					if (1 == PWWrapper.aaApi_SelectProject(iChildId))
					{
						bool bUseDefaultEnvironment = false;

						// A key of 0 or below clears the folder directly; a positive key needs the
						// environment to be selectable and its table to return 0 for this folder.
						Int32 iMainEnvironmentKey = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.MAINENVIRONMENTKEY, 0);
						if (iMainEnvironmentKey > 0)
						{
							if (1 == PWWrapper.aaApi_SelectEnv(iMainEnvironmentKey))
							{
								Int32 iEnvLinkId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.TABLENO, 0);

								Int32 iCount1 = 0;
								if (0 == PWWrapper.aaApi_SelectLinkDataByObject(iEnvLinkId,
												PWWrapper.ObjectTypeForLinkData.PROJECT, iChildId, 0, null,
												ref iCount1, null, PWWrapper.LinkDataSelectFlags.ALL))
									bUseDefaultEnvironment = true;
							}
						}
						else
							bUseDefaultEnvironment = true;

						if (bUseDefaultEnvironment)
						{
							PWWrapper.VaultDescriptor pVaultDescriptor = new PWWrapper.VaultDescriptor();

							pVaultDescriptor.Flags = 3;
							pVaultDescriptor.EnvironmentID = 0;
							pVaultDescriptor.VaultID = iChildId;

							if (!PWWrapper.aaApi_ModifyProject2(ref pVaultDescriptor))
								WriteVerbose(string.Format("Error clearing environment on '{0}'",
									PWWrapper.GetProjectNamePath2(iChildId)));
							else
								WriteVerbose(string.Format("Cleared {0} projects", ++iCount));
						}
					}
				}
			}
		}

		protected override void ProcessRecord()
		{
			// A number below 1 means the path did not resolve, so a non-terminating error is
			// written and nothing is changed.
			Int32 iProjectNo = PWWrapper.ProjectNoFromPath(FolderPath);
			if (iProjectNo < 1)
			{
				WriteError(new ErrorRecord(new Exception(string.Format("Folder '{0}' not found", FolderPath)), "Folder not found",
					ErrorCategory.InvalidArgument, null));
				return;
			}

			ClearEnvironment(iProjectNo, SubFolders);

			WriteVerbose("Environment update complete");
		}
	}
}
