/*
 * Imports document data from an archive file into ProjectWise through Import.ImportFromDatabase,
 * after settling on a target folder and a storage area. The target folder path is resolved to a
 * project ID. If it does not resolve but DefaultStorage names a storage area,
 * BuildPathWithBackslashesOnly is tried with that area. A storage area must come from either
 * DefaultStorage or the resolved folder, or the import does not run.
 */
using System;
using System.Linq;

using System.Management.Automation;
using System.Management.Automation.Host;
using System.Data.SQLite;
using System.IO; //for File class

namespace DALVERIO
{
    /// <summary>
    /// The cmdlet imports information from SQLite3 database to ProjectWise documents and document version.
    /// </summary>
    [Cmdlet(VerbsData.Import, "PWDocumentsFromArchive")]
    public class ImportPWDocumentsFromArchive : Cmdlet
    {

        #region Cmdlet Parameters

        [Parameter(
                   Position = 0,
                   Mandatory = true)]
        public string InputFile { get; set; }

        [Parameter(Position = 1,
                   ValueFromPipeline = false)]
        public string TargetProjectWiseFolder { get; set; }

        [Parameter(Position = 2)]
        public string DefaultStorage { get; set; }

        [Parameter(
                   Position = 3,
                   Mandatory = false)]
        public SwitchParameter ReplaceIfExists { get; set; }


        [Parameter(Position = 4, Mandatory = false)]
        public string LocalFolder { get; set; }

        [Parameter(Position = 5, Mandatory = false)]
        public SwitchParameter EnvironmentsOnly { get; set; }
        #endregion

        protected override void ProcessRecord()
        {
            int iProject = 0;
            int storageID = 0;
            int envID = 0;
            int catID = 0;

            if (!string.IsNullOrEmpty(TargetProjectWiseFolder))
            {
                iProject = PWWrapper.GetProjectNoFromPath(TargetProjectWiseFolder);

                // An unresolved path gets one more attempt through BuildPathWithBackslashesOnly,
                // but only when DefaultStorage resolves to an ID above 0; otherwise an error is
                // written and the cmdlet returns.
                if (iProject < 1)
                {
                    int storageTemp = PWWrapper.GetStorageAreaId(DefaultStorage);
                    if (storageTemp > 0)
                    {
                        iProject = PWWrapper.BuildPathWithBackslashesOnly(TargetProjectWiseFolder, -1, 0, storageTemp);
                    }
                    if (iProject < 1)
                    {
                        WriteError(new ErrorRecord(new Exception(string.Format("Folder '{0}' not found.", TargetProjectWiseFolder)),
                            string.Format("Folder '{0}' not found.", TargetProjectWiseFolder),
                            ErrorCategory.NotSpecified,
                            null));
                        return;
                    }
                }
            }

            if (iProject > 0)
            {
                // The folder's properties are read from row 0 only when the select returns exactly
                // one project.
                if (1 == PWWrapper.aaApi_SelectProject(iProject))
                {
                    storageID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.Storage_Area, 0);
                    envID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.Doc_Environment, 0);
                    catID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.Doc_Category, 0);
                }
            }

            // A named DefaultStorage overrides the value read from the folder, so the check below
            // then depends on that name alone.
            if (!string.IsNullOrEmpty(DefaultStorage))
                storageID = PWWrapper.GetStorageAreaId(DefaultStorage);

            // storageID is used only for this check; the import call receives the original
            // strings, not the IDs resolved here.
            if (storageID < 1)
            {
                WriteError(new ErrorRecord(new Exception("Valid default storage area OR ProjectWise folder path must be provided"),
                    "Valid default storage area OR ProjectWise folder path must be provided",
                    ErrorCategory.NotSpecified,
                    null));
            }
            else
            {
                // ReplaceIfExists is passed negated, so the fifth argument is true when the switch
                // is absent.
                int iCount = Import.ImportFromDatabase(InputFile,
                    TargetProjectWiseFolder,
                    LocalFolder,
                    DefaultStorage,
                    !(bool)ReplaceIfExists,
                    (bool)EnvironmentsOnly);

                // The logged count is whatever ImportFromDatabase returns.
                BPSUtilities.WriteLog("Imported {0} documents from {1}", iCount, InputFile);

            }
        }
    }
}
