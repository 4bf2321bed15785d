/*
 * Lists the datasource's environments once an active datasource is confirmed. For each environment
 * it reads the name, id and table id. For an environment whose table can be selected, it also
 * reads the table name and the descriptions of its columns. Without an active datasource it writes
 * an error and false. The whole list is written as a single object, and EnvironmentColumn is not
 * filled by this cmdlet.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Management.Automation;



namespace DALVERIO {
    public class Environment {
        //--------------
        // Fetch from PW
        public int ID { get; set; }
        public string Name { get; set; }
        public string TableName { get; set; }

        /// <summary>
        /// Set to the column count of the selected table, so it matches the number of
        /// AttributeNames once the loop ends.
        /// </summary>
        public int AttributeCount { get; set; }
        /// <summary>
        /// Starts as an empty list, so Add works on a new Environment without setting
        /// AttributeNames first.
        /// </summary>
        private List<string> listAttributeNames = new List<string>();
        public List<string> AttributeNames
        {
            get
            {
                return listAttributeNames;
            }
            set
            {
                // Replaces the whole list instead of copying into it.
                listAttributeNames = value;
            }
        }
    }

    public class EnvironmentColumn {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public string Format { get; set; }
        public int Size { get; set; }
        public int Scale { get; set; }
        public int SQLType { get; set; }
        public int Precision { get; set; }
        public bool AllowNull { get; set; }
        public int Type { get; set; }
        public int Unique { get; set; }
    }

    [Cmdlet(VerbsCommon.Get, "PWEnvironments")]
    public class GetPWEnvironments : PSCmdlet {

        protected override void ProcessRecord() {
            //-----------------------------------------------------------
            // Check if logged into a ProjectWise datasource.
            //-----------------------------------------------------------
            StringBuilder sbDatasource = new StringBuilder(256);
            // The buffer size of 256 is passed along; a false return is treated as not logged in.
            if (PWWrapper.aaApi_GetActiveDatasourceName(sbDatasource, 256)) {
                WriteVerbose(string.Format ("Logged into {0} datasource.", sbDatasource.ToString()));
            } else {
                Exception ex = new Exception("Not logged into a ProjectWise datasource.");
                WriteError(new ErrorRecord(ex, "Not logged into a ProjectWise datasource.", ErrorCategory.NotSpecified, "PWLogin"));
                WriteObject(false);
                return;
            }


            //---------------------------------------------------
            // Fetch environments
            //---------------------------------------------------
            List<Environment> listEnv = new List<Environment>();

            // Selection fills the API's environment buffer, which the index-based getters below
            // read by iEnvIndex.
            int iEnvCount = PWWrapper.aaApi_SelectAllEnvs(false);
            WriteVerbose(string.Format("{0} environment definitions found.", iEnvCount));
            if (iEnvCount > 0) {
                for (int iEnvIndex = 0; iEnvIndex < iEnvCount; iEnvIndex++) {
                    string sName = PWWrapper.aaApi_GetEnvStringProperty(PWWrapper.EnvironmentProperty.Name, iEnvIndex);

                    Environment env = new Environment();

                    env.Name = PWWrapper.aaApi_GetEnvStringProperty(PWWrapper.EnvironmentProperty.Name, iEnvIndex);
                    env.ID = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.ID, iEnvIndex);

                    int iTableId = PWWrapper.aaApi_GetEnvNumericProperty(PWWrapper.EnvironmentProperty.TableID, iEnvIndex);

                    WriteVerbose(string.Format("Environment Name: {0}; EnvironmentID: {1}; TableID: {2}"
                        , env.Name
                        , env.ID
                        , iTableId));

                    // A return of 1 means the table was selected, and its name is read at index 0;
                    // otherwise TableName stays null, AttributeCount stays 0, and the environment
                    // is still added.
                    if (1 == PWWrapper.aaApi_SelectTable(iTableId)) {
                        env.TableName = PWWrapper.aaApi_GetTableStringProperty(PWWrapper.TableProperty.Name, 0);
                        WriteVerbose(string.Format("Table Name: {0}", env.TableName));

                        //-------------------
                        // Fetch all columns
                        int iColumnCount = PWWrapper.aaApi_SelectColumnsByTable(iTableId);
                        env.AttributeCount = iColumnCount;
                        for (int iColumnIndex = 0; iColumnIndex < iColumnCount; iColumnIndex++) {
                            // Stores each column's description, not its name, in AttributeNames.
                            env.AttributeNames.Add(PWWrapper.aaApi_GetColumnStringProperty(PWWrapper.ColumnProperty.Description, iColumnIndex));
                        }   // End for each column

                    }   // End if table was found

                    listEnv.Add(env);
                }
            }   // End if no Environments were found

            // Without enumerate, the List goes down the pipeline as one object, not one per
            // environment.
            WriteObject(listEnv);

        }   // Enf of ProcessRecord
    }
}
