/*
 * Adds one file type association row for a component chosen by Type. It maps Type to a component
 * GUID, resolves the optional Application name to its numeric id, and picks the from and to
 * extensions. It then writes the row into dms_ftypeassoc through the view v_dms_ftypeassoc, which
 * is created or altered first. The INSERT runs only after that view step succeeds. The cmdlet
 * writes true on success, and writes an error record followed by false when the view step or the
 * insert fails.
 */
using System;
using System.Management.Automation;
using System.IO;

namespace DALVERIO
{
	[Cmdlet(VerbsCommon.Add, "PWFileTypeAssocation")]

	public class AddPWFileTypeAssocation : PSCmdlet
	{
        /// <summary>
        /// Backing field for the DoNotProcessFiles switch; ProcessRecord reads this field directly,
        /// not the property.
        /// </summary>
        public bool bDoNotProcessFiles = false;


        [Parameter(Position = 0, Mandatory = true, ValueFromPipeline = false)]
		[ValidateSet("File Property", "Full Text", "Thumbnail", IgnoreCase = true)]
		public string Type { get; set; }

		[Parameter(Position = 1, Mandatory = false, ValueFromPipeline = false)]
		public string Application { get; set; }

		[Parameter(Position = 2, ValueFromPipeline = false)]
		public string ExtensionFrom { get; set; }

		[Parameter(Mandatory = false, ValueFromPipeline = false)]
		public string ExtensionTo { get; set; }

		[Parameter(Mandatory = false)]
		public SwitchParameter DoNotProcessFiles
		{
			get
			{
				return this.bDoNotProcessFiles;
			}
			set
			{
				this.bDoNotProcessFiles = value;
			}
		}


        protected override void ProcessRecord()
		{
			string PWType = string.Empty;

			// Type is limited by ValidateSet, which ignores case, so the switch compares it lower-cased.
			switch(Type.ToLower())
			{
				case "file property":
					PWType = "3e8884cb-cd0a-4f9a-8e40-96f261cb4284"; //COMPGUID_FILE_PROPERTIES
					break;
				case "full text":
					PWType = "4deaeff5-999f-44c8-a26e-b2e621304cb2"; //COMPGUID_INDEXING
					break;
				case "thumbnail":
					PWType = "681014dc-859b-4c25-ac5b-a813548a5ee9"; //COMPGUID_THUMBNAILS
					break;
			}

			// -2 remains the application number when Application is empty or no application name
			// matches, and it is written into o_applno unchanged.
			int iApplicationId = -2;

			if (!(string.IsNullOrEmpty(Application)))
			{
				//Get all applications in datasource and search case insensitive, when matched get application id
				int iApplications = PWWrapper.aaApi_SelectAllApplications();
				for (int i = 0; i < iApplications; i++)
				{
					string sApplicationName = PWWrapper.aaApi_GetApplicationStringProperty(PWWrapper.ApplicationProperty.NAME, i);
					// The comparison lower-cases both names, so "MicroStation" matches
					// "microstation"; the first match in selection order wins and the loop stops
					// there.
					if (sApplicationName.ToLower().Equals(Application.ToLower()))
					{
						iApplicationId = PWWrapper.aaApi_GetApplicationNumericProperty(PWWrapper.ApplicationProperty.ID, i);
						WriteVerbose(string.Format("ApplicationID: {0}.", iApplicationId));
						break;
					}
				}
			}

			// The DoNotProcessFiles switch takes precedence: when it is set the marker string is
			// stored and ExtensionTo is ignored; otherwise ExtensionTo is stored, or an empty
			// string when it is not given.
			string sToExtension = string.Empty;
			if (bDoNotProcessFiles)
			{
				sToExtension = "\\file-less\\";
			}
			if (!(string.IsNullOrEmpty(ExtensionTo)) && !(bDoNotProcessFiles))
			{
				sToExtension = ExtensionTo;
			}
			string sFromExtenstion = string.Empty;
			if (!(string.IsNullOrEmpty(ExtensionFrom)))
			{
				sFromExtenstion = ExtensionFrom;
			}

			//Ensure the database view is updated each time before inserting
			bool bSuccess = false;

			//Attempt to create database view, likely fail because it already exists
			if (!(PWWrapper.aaApi_ExecuteSqlStatement("CREATE VIEW v_dms_ftypeassoc AS SELECT * FROM dms_ftypeassoc")))
			{
				//Alter the view to be updated with what is in the database
				if (PWWrapper.aaApi_ExecuteSqlStatement("ALTER VIEW v_dms_ftypeassoc AS SELECT * FROM dms_ftypeassoc"))
				{
					WriteVerbose("Successfully updated database view.");
					bSuccess = true;
				}
			}
			else
			{
				WriteVerbose("Successfully created database view.");
				bSuccess = true;
			}

			// bSuccess is still false only when CREATE VIEW and ALTER VIEW both failed, so the
			// insert is skipped and false is written.
			if (!(bSuccess))
			{
				Exception ex = new Exception("Failed to create or update required database view.");
				WriteError(new ErrorRecord(ex, "Failed to create or update required database view.", ErrorCategory.NotSpecified, "v_dms_ftypeassoc"));
				WriteObject(false);
				return;
			}
			

			//Create database insert strings
			string sDatabaseString = "INSERT INTO v_dms_ftypeassoc (o_compguid,o_applno,o_extensionfrom,o_extensionto) values('" + PWType + "'," + iApplicationId + ",'" + sFromExtenstion.Replace("'", "''") + "','" + sToExtension.Replace("'", "''") + "')";

			// The values are concatenated into the statement text; single quotes in the extensions
			// are doubled so they stay inside their SQL literals, e.g. ab'c becomes 'ab''c'. The
			// GUID and the application number are inserted as they are.
			WriteVerbose(string.Format("SQL Query: {0}.", sDatabaseString));

			// A false return from the wrapper is reported as a non-terminating error that carries
			// the full statement, and then false is written.
			if(!(PWWrapper.aaApi_ExecuteSqlStatement(sDatabaseString)))
			{
				Exception ex = new Exception(string.Format("'{0}' failed.", sDatabaseString));
				WriteError(new ErrorRecord(ex, string.Format("'{0}' failed.", sDatabaseString), ErrorCategory.NotSpecified, sDatabaseString));
				WriteObject(false);
				return;
				
			}

			WriteObject(true);
			return;

		}
	}

}
