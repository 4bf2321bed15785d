/*
 * Wraps items read through the PWWrapper API in plain .NET objects: rich-project classes,
 * documents, folders and datasource statistics, plus result holders that callers fill in
 * themselves. Most loading types follow one pattern: a constructor asks the API to select an item
 * and treats only a return of 1 (or true) as success, then a private PopulateMembers reads each
 * property from that selection at index 0 and copies it into fields. When selection fails, no
 * exception is raised and the object keeps its field defaults, so callers must check an id to tell
 * a loaded object from an empty one. Documents and folders also copy name, description and path
 * into Old* members at load time, so the values as read stay available after later edits through
 * the setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using static PWWrapper.PWWrapper;

namespace DALVERIO
{
    /// <summary>
    /// Holds no state of its own and its constructor does nothing; the nested types are reached as
    /// CommonTypes.ProjectWiseDocument, CommonTypes.ProjectWiseFolder and so on.
    /// </summary>
    public class CommonTypes
    {
        public CommonTypes()
        { }

        /// <summary>
        /// Describes one class found by numeric id through aaOApi_FindClass; every value is set
        /// once by the id constructor and exposed read-only.
        /// </summary>
        public class PWRichProjectType
        {
            /// <summary>
            /// Name and Description start as the type name and are never touched by the id
            /// constructor, so they keep these values unless a caller assigns them.
            /// </summary>
            private string name = "PWRichProjectType";
            private string description = "PWRichProjectType";
            private string sClassName = string.Empty;
            private string sClassDesc = string.Empty;
            private string sTableName = string.Empty;
            private string sSeqName = string.Empty;
            private string sCatName = string.Empty;
            private string sModTime = string.Empty;
            /// <summary>
            /// The -1 integers and empty strings are what a caller sees when the class lookup fails
            /// or the parameterless constructor is used.
            /// </summary>
            private int iClassID = -1;
            private int iIsVersion = -1;
            private int iSystemClass = -1;
            private int iKeyID = -1;
            private int iClassAttrID = -1;
            private int iCatKeyID = -1;

            public PWRichProjectType() { }

            public string ClassName
            { get { return this.sClassName; } }

            public string ClassDesc
            { get { return this.sClassDesc; } }

            public string TableName
            { get { return this.sTableName; } }

            public string SeqName
            { get { return this.sSeqName; } }

            public string CatName
            { get { return this.sCatName; } }

            public string ModTime
            { get { return this.sModTime; } }

            public int ClassID
            { get { return this.iClassID; } }

            public int IsVersion
            { get { return this.iIsVersion; } }

            public int SystemClass
            { get { return this.iSystemClass; } }

            public int KeyID
            { get { return this.iKeyID; } }

            public int ClassAttrID
            { get { return this.iClassAttrID; } }

            public int CatKeyID
            { get { return this.iCatKeyID; } }

            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            /// <summary>
            /// Looks the class up by id, then reads all of its properties in one call; nothing
            /// happens past the lookup if it returns false.
            /// </summary>
            public PWRichProjectType(int piClassID)
            {
                // get the class
                IntPtr pCls = IntPtr.Zero;
                // FindClass writes the class handle into pCls by reference; on false the handle is
                // not used and every field keeps its -1 or empty default.
                if (PWWrapper.aaOApi_FindClass(ref pCls, piClassID))
                {
                    // Each StringBuilder is a 256-character buffer handed to the API to write text
                    // into; the text is copied out only after the call returns.
                    StringBuilder psClassName = new StringBuilder(256);
                    StringBuilder psClassDesc = new StringBuilder(256);
                    StringBuilder psTableName = new StringBuilder(256);
                    StringBuilder psSeqName = new StringBuilder(256);
                    StringBuilder psCatName = new StringBuilder(256);
                    StringBuilder psModTime = new StringBuilder(256);
                    // Integers go by ref straight into the backing fields, text into the buffers;
                    // several ints and buffers sit side by side, so a swapped argument would still
                    // compile yet fill the wrong property.
                    PWWrapper.aaOApi_GetClassProps(pCls,
                                                    ref this.iClassID,
                                                    psClassName,
                                                    ref this.iIsVersion,
                                                    psClassDesc,
                                                    ref this.iSystemClass,
                                                    ref this.iKeyID,
                                                    ref this.iClassAttrID,
                                                    psTableName,
                                                    psSeqName,
                                                    psCatName,
                                                    ref this.iCatKeyID,
                                                    psModTime);
                    // Copies the filled buffers into the string fields; before this step the
                    // string properties still return empty strings.
                    this.sClassName = psClassName.ToString();
                    this.sClassDesc = psClassDesc.ToString();
                    this.sTableName = psTableName.ToString();
                    this.sSeqName = psSeqName.ToString();
                    this.sCatName = psCatName.ToString();
                    this.sModTime = psModTime.ToString();
                }
            }
        }

        /// <summary>
        /// Loads a document's ids, identifiers, names, workflow, state, version, status and
        /// optionally its attribute records; instances are filled by one of the three loading
        /// constructors or set by hand through the public setters.
        /// </summary>
        public class ProjectWiseDocument
        {
            private string description = "ProjectWiseDocument";
            private string name = "ProjectWiseDocument";
            /// <summary>
            /// Both ids stay 0 when selection fails, which is the simplest way for a caller to tell
            /// that nothing was loaded.
            /// </summary>
            private int projectID = 0;
            private int documentID = 0;
            private Guid documentGUID = new Guid();
            private string documentGuidString = string.Empty;
            private string documentURN = string.Empty;
            private string fileName = string.Empty;
            private string fullPath = string.Empty;
            private string oldName = string.Empty;
            private string oldFileName = string.Empty;
            private string oldDescription = string.Empty;
            private string oldFullPath = string.Empty;
            /// <summary>
            /// Each list entry is one attribute record mapping column name to value; it starts
            /// empty so CustomAttributes returns an empty table when attributes were not requested.
            /// </summary>
            private List<SortedList<string, string>> _attributes = new List<SortedList<string, string>>();

            public ProjectWiseDocument() { }

            public int ProjectID
            {
                get { return projectID; }
                set { projectID = value; }
            }
            public int DocumentID
            {
                get { return documentID; }
                set { documentID = value; }
            }
            public System.Guid DocumentGUID
            {
                get { return this.documentGUID; }
                set { this.documentGUID = value; }
            }
            public string DocumentGUIDString
            {
                get { return this.documentGuidString; }
                set { this.documentGuidString = value; }
            }
            public string DocumentURN
            {
                get { return documentURN; }
                set { documentURN = value; }
            }
            public string FileName
            {
                get { return fileName; }
                set { fileName = value; }
            }
            public string FullPath
            {
                get { return fullPath; }
                set { fullPath = value; }
            }
            /// <summary>
            /// PopulateMembers sets Version and copies it into OldVersion, so the two differ only
            /// after a caller changes Version.
            /// </summary>
            public string Version { get; set; }
            public string OldVersion { get; set; }
            public int VersionSequence { get; set; }
            public int OriginalNumber { get; set; }
            public string Workflow { get; set; }
            public string WorkflowState { get; set; }
            public string DocumentStatus { get; set; }
            /// <summary>
            /// These two local file names are not set anywhere in this class; callers assign them.
            /// </summary>
            public string CheckedOutLocalFileName { get; set; }
            public string CopiedOutLocalFileName { get; set; }

            /// <summary>
            /// Reads everything from the document selection made by the calling constructor; it
            /// takes no ids, so it must run right after a successful aaApi_SelectDocument or
            /// aaApi_GUIDSelectDocument.
            /// </summary>
            private void PopulateMembers(bool bGetAttributes)
            {
                // Project and document ids are read first because the URN, GUID string and path
                // below are all derived from this pair.
                this.projectID = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.aaAPI_DOC_PROJECT_ID, 0);
                this.documentID = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.aaAPI_DOC_ID, 0);

                this.documentURN = PWWrapper.GetMonikerStringFromDocumentIds(this.projectID, this.documentID);
                this.documentGuidString = PWWrapper.GetGuidStringFromIds(this.projectID, this.documentID);
                // The Guid constructor throws FormatException if the returned string is not in a
                // GUID format; the id and Guid constructors let that propagate, the string
                // constructor catches and logs it.
                this.documentGUID = new Guid(this.documentGuidString);
                // The full path is resolved from the parsed GUID, so the GUID must be built before
                // this line.
                this.fullPath = PWWrapper.GetDocumentNamePath(this.documentGUID);
                this.fileName = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.aaAPI_DOC_FILENAME, 0);
                this.name = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.aaAPI_DOC_NAME, 0);
                this.description = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.aaAPI_DOC_DESCR, 0);

                // Workflow and state ids come from the document selection; each is then used to
                // select that workflow or state so its name can be read at index 0.
                int iWorkflowId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.aaAPI_DOC_WORKFLOW, 0);
                int iStateId = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.aaAPI_DOC_STATE, 0);
                int iRetcode = 0;

                // Each select is paired with the getter on the next line, which reads the name
                // from the workflow or state just selected.
                iRetcode = PWWrapper.aaApi_SelectWorkflow(iWorkflowId);
                this.Workflow = PWWrapper.aaApi_GetWorkflowStringProperty(PWWrapper.WorkflowProperty.aaAPI_WF_NAME, 0);
                iRetcode = PWWrapper.aaApi_SelectState(iStateId);
                this.WorkflowState = PWWrapper.aaApi_GetStateStringProperty(PWWrapper.StateProperty.aaAPI_ST_NAME, 0);

                this.Version = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.aaAPI_DOC_VERSION, 0);
                // OldVersion keeps the version as loaded for comparison after a caller changes
                // Version.
                this.OldVersion = this.Version;
                this.VersionSequence = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.aaAPI_DOC_VERSION_SEQUENCE, 0);
                this.OriginalNumber = PWWrapper.aaApi_GetDocumentNumericProperty(PWWrapper.DocumentProperty.aaAPI_DOC_ORIGINAL_NUMBER, 0);

                // Maps the short status code to display text with case-sensitive matching; for
                // example "OS" gives "Checked Out Shared", while an unlisted code, a lowercase
                // "o", an empty string or null all leave DocumentStatus empty.
                string sStatus = PWWrapper.aaApi_GetDocumentStringProperty(PWWrapper.DocumentProperty.aaAPI_DOC_STATUS, 0);
                string sDocumentStatus = string.Empty;
                switch (sStatus)
                {
                    case "I":
                        sDocumentStatus = "Checked In";
                        break;
                    case "O":
                        sDocumentStatus = "Checked Out";
                        break;
                    case "GO":
                        sDocumentStatus = "Going Out";
                        break;
                    case "CI":
                        sDocumentStatus = "Coming In";
                        break;
                    case "OX":
                        sDocumentStatus = "Exported";
                        break;
                    case "OS":
                        sDocumentStatus = "Checked Out Shared";
                        break;
                    case "IF":
                        sDocumentStatus = "Has Final Status";
                        break;
                    case "M":
                        sDocumentStatus = "Being Moved";
                        break;
                    case "SI":
                        sDocumentStatus = "Set Coming In";
                        break;
                    case "SO":
                        sDocumentStatus = "Set Going Out";
                        break;
                }
                this.DocumentStatus = sDocumentStatus;

                // Snapshots of path, file name, name and description as loaded; oldFullPath is set
                // through the field because OldFullPath has no setter.
                oldFullPath = this.fullPath;
                OldFileName = this.fileName;
                OldName = this.name;
                OldDescription = this.description;

                // Attribute records are fetched only on request; with false, Attributes stays the
                // empty list and AttributeRecordCount stays 0.
                if (bGetAttributes)
                {
                    // The returned list replaces the whole attribute list, and the count is taken
                    // once here, so adding or removing records later through Attributes does not
                    // update AttributeRecordCount.
                    List<SortedList<string, string>> oAttributes = PWWrapper.GetAllAttributesAndAllColumnValuesInList(this.projectID, this.documentID);
                    Attributes = oAttributes;
                    AttributeRecordCount = oAttributes.Count;
                }
            }

            /// <summary>
            /// Constructor, uses projectid and documentid as input
            /// </summary>
            /// <param name="iProjectID"></param>
            /// <param name="iDocumentID"></param>
            /// <param name="bGetAttributes"></param>
            public ProjectWiseDocument(int iProjectID, int iDocumentID, bool bGetAttributes)
            {
                // Selects by project and document id; on any return other than 1 the object keeps
                // its defaults and DocumentID remains 0.
                int iRetcode = PWWrapper.aaApi_SelectDocument(iProjectID, iDocumentID);
                if (1 == iRetcode)
                {
                    this.PopulateMembers(bGetAttributes);
                }
            }

            /// <summary>
            /// Constructor, uses documentGuid as input
            /// </summary>
            /// <param name="documentGuid"></param>
            /// <param name="bGetAttributes"></param>
            public ProjectWiseDocument(System.Guid documentGuid, bool bGetAttributes)
            {
                // The Guid is passed by ref, but it is this constructor's own copy of the struct,
                // so nothing the API does to it reaches the caller's variable.
                int iRetcode = PWWrapper.aaApi_GUIDSelectDocument(ref documentGuid);
                if (1 == iRetcode)
                {
                    this.PopulateMembers(bGetAttributes);
                }
            }

            /// <summary>
            /// Constructor, uses sDocumentGuid as input.
            /// </summary>
            /// <param name="sDocumentGuid"></param>
            /// <param name="bGetAttributes"></param>
            public ProjectWiseDocument(string sDocumentGuid, bool bGetAttributes)
            {
                // The try covers both parsing and loading: an unparsable string such as "abc" or
                // null is logged and swallowed, and an exception thrown midway through
                // PopulateMembers leaves an object that is only partly filled.
                try
                {
                    Guid documentGuid = new Guid(sDocumentGuid);
                    int iRetcode = PWWrapper.aaApi_GUIDSelectDocument(ref documentGuid);
                    if (1 == iRetcode)
                    {
                        this.PopulateMembers(bGetAttributes);
                    }
                }
                catch (Exception ex)
                {
                    // Writes the message and stack trace through BPSUtilities.WriteLog; no
                    // exception leaves this constructor.
                    BPSUtilities.WriteLog("Error: {0}\n{1}", ex.Message, ex.StackTrace);
                }
            }

            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            /// <summary>
            /// The Old* values are written by PopulateMembers at load time; their setters let a
            /// caller reset the baseline, for example after saving changes.
            /// </summary>
            public string OldName
            {
                get { return oldName; }
                set { oldName = value; }
            }

            public string OldFileName
            {
                get { return oldFileName; }
                set { oldFileName = value; }
            }

            public string OldDescription
            {
                get { return oldDescription; }
                set { oldDescription = value; }
            }

            /// <summary>
            /// See FullPath
            /// </summary>
            public string OldFullPath
            {
                // Read-only here, unlike the folder class; only PopulateMembers writes it, through
                // the field.
                get { return oldFullPath; }
            }

            /// <summary>
            /// Set only when attributes were loaded, to the number of records at that moment.
            /// </summary>
            public int AttributeRecordCount { get; set; }

            /// <summary>
            /// The setter swaps in a new list without touching AttributeRecordCount, so the two can
            /// disagree after assignment.
            /// </summary>
            public List<SortedList<string, string>> Attributes
            {
                get { return _attributes; }
                set { _attributes = value; }
            }

            /// <summary>
            /// Builds a new Hashtable on every get from the first attribute record only; other
            /// records are ignored, and edits to the returned table do not write back. SortedList
            /// keys are already unique, so Add never sees a duplicate here.
            /// </summary>
            public Hashtable CustomAttributes
            {
                get
                {
                    Hashtable htAttributes = new Hashtable();
                    if (this._attributes.Count > 0)
                    {
                        foreach (var item in this._attributes[0])
                        {
                            htAttributes.Add(item.Key, item.Value);
                        }
                    }
                    return htAttributes;
                }
            }
        }

        /// <summary>
        /// Loads a folder or rich project by id, GUID or path: identifiers, names, workflow, code,
        /// storage, environment, type ids, parent link and, for rich projects only, the project
        /// property values.
        /// </summary>
        public class ProjectWiseFolder
        {
            private string description = "ProjectWiseFolder";
            private string name = "ProjectWiseFolder";
            private int projectID = 0;
            private Guid projectGUID = new Guid();
            private string projectGuidString = string.Empty;
            private string projectURN = string.Empty;
            private string fullPath = string.Empty;
            private string oldName = string.Empty;
            private string oldDescription = string.Empty;
            private string oldFullPath = string.Empty;
            /// <summary>
            /// Filled only for rich projects; for other folders it stays an empty dictionary.
            /// </summary>
            private Dictionary<string, string> _projectProperties = new Dictionary<string, string>();

            public ProjectWiseFolder() { }

            public int ProjectID
            {
                get { return projectID; }
                set { projectID = value; }
            }
            public System.Guid ProjectGUID
            {
                get { return projectGUID; }
                set { projectGUID = value; }
            }
            public string ProjectGUIDString
            {
                get { return projectGuidString; }
                set { projectGuidString = value; }
            }
            public string ProjectURN
            {
                get { return projectURN; }
                set { projectURN = value; }
            }
            public string FullPath
            {
                get { return fullPath; }
                set { fullPath = value; }
            }
            /// <summary>
            /// All of these auto-properties except Version and OldVersion are set by
            /// PopulateMembers; the string ones stay null when their lookup is skipped or fails.
            /// </summary>
            public bool IsRichProject { get; set; }
            public string Environment { get; set; }
            public string Workflow { get; set; }
            public string Code { get; set; }
            public string Storage { get; set; }
            public int ClassID { get; set; }
            public int InstanceID { get; set; }
            public int EnvironmentID { get; set; }
            public int WorkflowID { get; set; }
            public int ParentID { get; set; }
            public int StorageID { get; set; }
            public bool IsParent { get; set; }
            public string OldVersion { get; set; }
            public string Version { get; set; }
            public int Type { get; set; }

            /// <summary>
            /// Reads from the current project selection at index 0, then makes separate storage and
            /// environment selections whose results fill Storage and Environment.
            /// </summary>
            private void PopulateMembers()
            {
                // Overwrites projectID with the selected project's id, including the value the
                // path constructor stored before calling here.
                this.projectID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.aaAPI_PJ_PROJECTID, 0);
                this.projectURN = PWWrapper.GetMonikerStringFromProjectId(this.projectID);
                this.projectGuidString = PWWrapper.GetProjectGuidStringFromId(this.projectID);
                // No constructor of this class catches exceptions, so a GUID string that does not
                // parse throws FormatException out of the constructor.
                this.projectGUID = new System.Guid(this.projectGuidString);
                this.fullPath = PWWrapper.GetProjectNamePath2(this.projectID);
                this.name = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.aaAPI_PJ_NAME, 0);
                this.description = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.aaAPI_PJ_DESCRIPTION, 0);
                // Snapshots of path, name and description as loaded, kept for comparison after the
                // public setters change them.
                OldFullPath = this.fullPath;
                OldName = this.name;
                OldDescription = this.description;
                int iWorkflowId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.aaAPI_PJ_WORKFLOW, 0);
                WorkflowID = iWorkflowId;
                // The workflow name is looked up only for a positive id; otherwise Workflow stays
                // null while WorkflowID still records the raw id.
                if (iWorkflowId > 0)
                {
                    Workflow = PWWrapper.GetWorkflowName(iWorkflowId);
                }
                this.Code = PWWrapper.aaApi_GetProjectStringProperty(PWWrapper.ProjectProperty.aaAPI_PJ_CODE, 0);
                int iStorageId = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.aaAPI_PJ_STORAGEID, 0);
                int iProjectType = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.aaAPI_PJ_PROJECTTYPE, 0);
                // IsRichProject is true only when the project type equals 2, while Type keeps the
                // raw value; for example type 2 gives true and type 0 gives false.
                IsRichProject = (iProjectType == 2 ? true : false);
                Type = iProjectType;
                ClassID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.aaAPI_PJ_RP_CLASSID, 0);
                InstanceID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.aaAPI_PJ_RP_OBJECTID, 0);
                ParentID = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.aaAPI_PJ_PARENTID, 0);
                // IsParent is true for any positive value of the has-child property.
                IsParent = PWWrapper.aaApi_GetProjectNumericProperty(PWWrapper.ProjectProperty.aaAPI_PJ_HAS_CHILD, 0) > 0;
                // Copies the rich project's property values into the dictionary; the source keys
                // are unique and the dictionary starts empty on a new folder, so Add does not meet
                // a duplicate key.
                if (IsRichProject)
                {
                    SortedList<string, string> oProjectProperties = PWWrapper.GetProjectPropertyValuesInList(this.projectID);
                    foreach (KeyValuePair<string, string> item in oProjectProperties)
                        _projectProperties.Add(item.Key, item.Value);
                }
                // StorageID is recorded whether or not the storage can be selected; Storage gets a
                // name only when aaApi_SelectStorage returns 1.
                StorageID = iStorageId;
                if (1 == PWWrapper.aaApi_SelectStorage(iStorageId))
                {
                    // StorageProperty and EnvironmentProperty resolve without a PWWrapper prefix
                    // because of the using static directive at the top of the file.
                    Storage = PWWrapper.aaApi_GetStorageStringProperty(StorageProperty.aaAPI_STORAGE_NAME, 0);
                }
                // The environment is found from the project id rather than from an id read above;
                // when this select fails, Environment stays null and EnvironmentID stays 0.
                if (1 == PWWrapper.aaApi_SelectEnvByProjectId(projectID))
                {
                    Environment = PWWrapper.aaApi_GetEnvStringProperty(EnvironmentProperty.aaAPI_ENV_NAME, 0);
                    EnvironmentID = PWWrapper.aaApi_GetEnvId(0);
                }
            }

            /// <summary>
            /// Constructor, uses projectid as input
            /// </summary>
            /// <param name="iProjectID"></param>
            public ProjectWiseFolder(int iProjectID)
            {
                // Selects by numeric id; on any return other than 1 the object keeps its defaults
                // and ProjectID stays 0.
                int iRetcode = PWWrapper.aaApi_SelectProject(iProjectID);
                if (1 == iRetcode)
                {
                    this.PopulateMembers();
                }
            }

            /// <summary>
            /// Constructor, uses projectGuid as input
            /// </summary>
            /// <param name="projectGuid"></param>
            public ProjectWiseFolder(System.Guid projectGuid)
            {
                // The Guid is passed by ref as this constructor's own copy, so the caller's value
                // is unaffected.
                int iRetcode = PWWrapper.aaApi_GUIDSelectProject(ref projectGuid);
                if (1 == iRetcode)
                {
                    this.PopulateMembers();
                }
            }

            /// <summary>
            /// Constructor, uses folder path as input
            /// </summary>
            /// <param name="sFolderPath"></param>
            public ProjectWiseFolder(string sFolderPath)
            {
                // Resolves the id from the path and loads only when it is positive; a zero or
                // negative result leaves that value in ProjectID and every other member at its
                // default.
                this.ProjectID = PWWrapper.GetProjectNoFromPath(sFolderPath);
                if (this.ProjectID > 0)
                {
                    // Unlike the other two constructors, no select call precedes PopulateMembers
                    // here, which reads whatever project selection is current after
                    // GetProjectNoFromPath.
                    this.PopulateMembers();
                }
            }

            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public string OldName
            {
                get { return oldName; }
                set { oldName = value; }
            }

            public string OldDescription
            {
                get { return oldDescription; }
                set { oldDescription = value; }
            }

            /// <summary>
            /// Settable here, unlike the document class, so a caller can move the baseline path
            /// after a rename or move.
            /// </summary>
            public string OldFullPath
            {
                get { return oldFullPath; }
                set { oldFullPath = value; }
            }

            /// <summary>
            /// Holds rich-project property values keyed by property name; the setter replaces the
            /// whole dictionary.
            /// </summary>
            public Dictionary<string, string> ProjectProperties
            {
                get { return _projectProperties; }
                set { _projectProperties = value; }
            }
        }

        /// <summary>
        /// Takes a snapshot of datasource-wide counters and the active datasource name; it needs no
        /// ids because every value is read from the active datasource.
        /// </summary>
        public class ProjectWiseStatistics
        {
            private string description = "ProjectWiseStatistics";
            private string name = "ProjectWiseStatistics";

            /// <summary>
            /// Constructor
            /// </summary>
            public ProjectWiseStatistics()
            {
                // The constructor loads at once, so each new instance queries every counter again;
                // there is no way to build an empty instance.
                this.PopulateMembers();
            }
            public ulong ACCESSCONTROL_COUNT { get; set; }
            public ulong AFP_FPROP_DOCS_PROCESSED { get; set; }
            public ulong AFP_FPROP_DOCS_PROCESSING { get; set; }
            public ulong AFP_FPROP_DOCS_UNPROCESSED { get; set; }
            public ulong AFP_FTR_DOCS_PROCESSED { get; set; }
            public ulong AFP_FTR_DOCS_PROCESSING { get; set; }
            public ulong AFP_FTR_DOCS_UNPROCESSED { get; set; }
            public ulong AFP_THUMB_DOCS_PROCESSED { get; set; }
            public ulong AFP_THUMB_DOCS_PROCESSING { get; set; }
            public ulong AFP_THUMB_DOCS_UNPROCESSED { get; set; }
            public ulong ATTRIBUTE_COUNT { get; set; }
            public ulong AUDIT_COUNT { get; set; }
            public ulong AVG_ATTRIBUTES_PER_ENV { get; set; }
            public ulong AVG_AUDIT_RECS_PER_FOLDER { get; set; }
            public ulong AVG_DOCS_PER_FOLDER { get; set; }
            public ulong AVG_DOC_FILE_SIZE { get; set; }
            public ulong AVG_FOLDER_DEPTH { get; set; }
            public ulong AVG_REFERENCE_ATTACHMENTS { get; set; }
            public ulong AVG_USERS_PER_GROUP { get; set; }
            public ulong CHKL_REC_COUNT { get; set; }
            public ulong DEPARTMENT_COUNT { get; set; }
            public ulong DOCS_NOT_PROCESSED { get; set; }
            public ulong DOCS_PROCESSED { get; set; }
            public ulong DOCS_PROCESSING { get; set; }
            public ulong DOCS_WITHOUT_THUMB { get; set; }
            public ulong DOCS_WITH_FPROPS_COUNT { get; set; }
            public ulong DOCS_WITH_THUMB { get; set; }
            public ulong DOC_COUNT { get; set; }
            public ulong EMPTY_FOLDER_COUNT { get; set; }
            public ulong ENVIRONMENT_COUNT { get; set; }
            public ulong FOLDER_COUNT { get; set; }
            public ulong GROUP_COUNT { get; set; }
            public ulong ITEMS_WITH_AUDIT_RECS { get; set; }
            /// <summary>
            /// Raw count of seconds from the 1970 base used by LastUpdated; LastUpdated is the form
            /// meant for display.
            /// </summary>
            public ulong LAST_UPDATED { get; set; }
            /// <summary>
            /// Computed on each get: the ulong is cast to double and added as seconds to the 1970
            /// base, then converted to local time. For example 3600 yields one hour past the base.
            /// The base has Unspecified kind, which ToLocalTime treats as UTC, and AddSeconds
            /// throws if the sum passes DateTime.MaxValue.
            /// </summary>
            public System.DateTime LastUpdated
            {
                get
                {
                    DateTime dt = new DateTime(1970, 1, 1);
                    dt = dt.AddSeconds((double)this.LAST_UPDATED);
                    return dt.ToLocalTime();
                }
            }
            public ulong MASTERFILE_COUNT { get; set; }
            public ulong MAX_ATTRIBUTES_PER_ENV { get; set; }
            public ulong MAX_AUDIT_RECS_PER_FOLDER { get; set; }
            public ulong MAX_DOCS_PER_FOLDER { get; set; }
            public ulong MAX_DOC_FILE_SIZE { get; set; }
            public ulong MAX_FOLDER_DEPTH { get; set; }
            public ulong MAX_REFERENCE_ATTACHMENTS { get; set; }
            public ulong MAX_USERS_PER_GROUP { get; set; }
            public ulong MIN_ATTRIBUTES_PER_ENV { get; set; }
            public ulong MIN_AUDIT_RECS_PER_FOLDER { get; set; }
            public ulong MIN_DOCS_PER_FOLDER { get; set; }
            public ulong MIN_DOC_FILE_SIZE { get; set; }
            public ulong MIN_FOLDER_DEPTH { get; set; }
            public ulong MIN_REFERENCE_ATTACHMENTS { get; set; }
            public ulong MIN_USERS_PER_GROUP { get; set; }
            public ulong ODS_CLASS_COUNT { get; set; }
            public ulong ORPHANED_THUMB_COUNT { get; set; }
            public ulong POPULATED_FOLDER_COUNT { get; set; }
            public ulong PROJECT_COUNT { get; set; }
            public ulong PROPERTY_COUNT { get; set; }
            public ulong QUERY_COUNT { get; set; }
            public ulong RICHPROJECT_COUNT { get; set; }
            public ulong STATE_COUNT { get; set; }
            public ulong STORAGE_COUNT { get; set; }
            public ulong THUMB_COUNT { get; set; }
            public ulong USER_COUNT { get; set; }
            public int USERS_INACTIVE_07 { get; set; }   // INT32
            public int USERS_INACTIVE_30 { get; set; }
            public int USERS_INACTIVE_60 { get; set; }
            public int USERS_INACTIVE_90 { get; set; }
            public int USERS_INACTIVE_120 { get; set; }
            public ulong VIEW_COUNT { get; set; }
            public ulong WORKFLOW_COUNT { get; set; }
            public long TotalFileSize { get; set; }
            public string DatasourceName { get; set; }

            /// <summary>
            /// Fills every ulong counter with one call each, keyed by the matching
            /// DatasourceStatisticsProperty value; no assignment depends on another, so the order
            /// can change freely.
            /// </summary>
            private void PopulateMembers()
            {
                this.ACCESSCONTROL_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ACCESSCONTROL_COUNT);
                this.AFP_FPROP_DOCS_PROCESSED = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AFP_FPROP_DOCS_PROCESSED);
                this.AFP_FPROP_DOCS_PROCESSING = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AFP_FPROP_DOCS_PROCESSING);
                this.AFP_FPROP_DOCS_UNPROCESSED = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AFP_FPROP_DOCS_UNPROCESSED);
                this.AFP_FTR_DOCS_PROCESSED = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AFP_FTR_DOCS_PROCESSED);
                this.AFP_FTR_DOCS_PROCESSING = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AFP_FTR_DOCS_PROCESSING);
                this.AFP_FTR_DOCS_UNPROCESSED = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AFP_FTR_DOCS_UNPROCESSED);
                this.AFP_THUMB_DOCS_PROCESSED = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AFP_THUMB_DOCS_PROCESSED);
                this.AFP_THUMB_DOCS_PROCESSING = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AFP_THUMB_DOCS_PROCESSING);
                this.AFP_THUMB_DOCS_UNPROCESSED = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AFP_THUMB_DOCS_UNPROCESSED);
                this.ATTRIBUTE_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ATTRIBUTE_COUNT);
                this.AUDIT_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AUDIT_COUNT);
                this.AVG_ATTRIBUTES_PER_ENV = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_ATTRIBUTES_PER_ENV);
                this.AVG_AUDIT_RECS_PER_FOLDER = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_AUDIT_RECS_PER_FOLDER);
                this.AVG_DOCS_PER_FOLDER = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_DOCS_PER_FOLDER);
                this.AVG_DOC_FILE_SIZE = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_DOC_FILE_SIZE);
                this.AVG_FOLDER_DEPTH = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_FOLDER_DEPTH);
                this.AVG_REFERENCE_ATTACHMENTS = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_REFERENCE_ATTACHMENTS);
                this.AVG_USERS_PER_GROUP = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_AVG_USERS_PER_GROUP);
                this.CHKL_REC_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_CHKL_REC_COUNT);
                this.DEPARTMENT_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DEPARTMENT_COUNT);
                this.DOCS_NOT_PROCESSED = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOCS_NOT_PROCESSED);
                this.DOCS_PROCESSED = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOCS_PROCESSED);
                this.DOCS_PROCESSING = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOCS_PROCESSING);
                this.DOCS_WITHOUT_THUMB = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOCS_WITHOUT_THUMB);
                this.DOCS_WITH_FPROPS_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOCS_WITH_FPROPS_COUNT);
                this.DOCS_WITH_THUMB = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOCS_WITH_THUMB);
                this.DOC_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_DOC_COUNT);
                this.EMPTY_FOLDER_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_EMPTY_FOLDER_COUNT);
                this.ENVIRONMENT_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ENVIRONMENT_COUNT);
                this.FOLDER_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_FOLDER_COUNT);
                this.GROUP_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_GROUP_COUNT);
                this.ITEMS_WITH_AUDIT_RECS = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ITEMS_WITH_AUDIT_RECS);
                this.LAST_UPDATED = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_LAST_UPDATED);
                this.MASTERFILE_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MASTERFILE_COUNT);
                this.MAX_ATTRIBUTES_PER_ENV = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_ATTRIBUTES_PER_ENV);
                this.MAX_AUDIT_RECS_PER_FOLDER = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_AUDIT_RECS_PER_FOLDER);
                this.MAX_DOCS_PER_FOLDER = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_DOCS_PER_FOLDER);
                this.MAX_DOC_FILE_SIZE = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_DOC_FILE_SIZE);
                this.MAX_FOLDER_DEPTH = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_FOLDER_DEPTH);
                this.MAX_REFERENCE_ATTACHMENTS = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_REFERENCE_ATTACHMENTS);
                this.MAX_USERS_PER_GROUP = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MAX_USERS_PER_GROUP);
                this.MIN_ATTRIBUTES_PER_ENV = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_ATTRIBUTES_PER_ENV);
                this.MIN_AUDIT_RECS_PER_FOLDER = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_AUDIT_RECS_PER_FOLDER);
                this.MIN_DOCS_PER_FOLDER = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_DOCS_PER_FOLDER);
                this.MIN_DOC_FILE_SIZE = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_DOC_FILE_SIZE);
                this.MIN_FOLDER_DEPTH = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_FOLDER_DEPTH);
                this.MIN_REFERENCE_ATTACHMENTS = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_REFERENCE_ATTACHMENTS);
                this.MIN_USERS_PER_GROUP = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_MIN_USERS_PER_GROUP);
                this.ODS_CLASS_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ODS_CLASS_COUNT);
                this.ORPHANED_THUMB_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_ORPHANED_THUMB_COUNT);
                this.POPULATED_FOLDER_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_POPULATED_FOLDER_COUNT);
                this.PROJECT_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_PROJECT_COUNT);
                this.PROPERTY_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_PROPERTY_COUNT);
                this.QUERY_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_QUERY_COUNT);
                this.RICHPROJECT_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_RICHPROJECT_COUNT);
                this.STATE_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_STATE_COUNT);
                this.STORAGE_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_STORAGE_COUNT);
                this.THUMB_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_THUMB_COUNT);
                this.USER_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_USER_COUNT);
                this.VIEW_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_VIEW_COUNT);
                this.WORKFLOW_COUNT = PWWrapper.aaApi_GetDatasourceStatisticsNumericProperty(PWWrapper.DatasourceStatisticsProperty.aaAPI_DATASRC_GET_STATS_DB_WORKFLOW_COUNT);

                // A 1024-character buffer is passed along with its capacity so the API knows how
                // much it may write; DatasourceName stays null if the call returns false.
                StringBuilder szDataSourceName = new StringBuilder(1024);
                if (PWWrapper.aaApi_GetActiveDatasourceName(szDataSourceName, szDataSourceName.Capacity))
                {
                    this.DatasourceName = szDataSourceName.ToString();
                }
            }

            /// <summary>
            /// Description and Name default to the type name and are never set by PopulateMembers.
            /// </summary>
            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }
        }

        /// <summary>
        /// Result holder for one scalar figure over a folder tree, such as a sum and average of an
        /// attribute across the contained documents; the class computes nothing itself.
        /// </summary>
        public class RichProjectOrFolderTreeScalar
        {
            public RichProjectOrFolderTreeScalar()
            {
            }

            /// <summary>
            /// Stores the top-level id and resolves its path at once; every other member is left
            /// for the caller to set.
            /// </summary>
            public RichProjectOrFolderTreeScalar(int iProjectId)
            {
                this.TopLevelProjectId = iProjectId;
                this.TopLevelFolderPath = PWWrapper.GetProjectNamePath2(iProjectId);
            }
            public bool IsRichProject { get; set; }
            public int TopLevelProjectId { get; set; }
            public string TopLevelFolderPath { get; set; }
            public System.DateTime CurrentTime { get; set; }
            public int NumberOfContainedDocuments { get; set; }
            public string AttributeName { get; set; }
            /// <summary>
            /// Summation and Average are doubles, so callers assign them already computed; this
            /// class does no division or counting.
            /// </summary>
            public System.Double Summation { get; set; }
            public System.Double Average { get; set; }
            public string KeyProjectPropertyName { get; set; }
            public string KeyProjectPropertyValue { get; set; }
        }

        /// <summary>
        /// Plain record of how many documents sit in one state of one workflow; nothing here checks
        /// that the names exist or that the count is non-negative.
        /// </summary>
        public class DocumentStateCount
        {
            public string WorkflowName { get; set; }
            public string StateName { get; set; }
            public int DocumentCount { get; set; }

            public DocumentStateCount()
            {
            }

            /// <summary>
            /// Copies the three values as given, with no checks.
            /// </summary>
            public DocumentStateCount(string sWorkflowName, string sStateName, int iDocumentCount)
            {
                WorkflowName = sWorkflowName;
                StateName = sStateName;
                DocumentCount = iDocumentCount;
            }
        }
        
        /// <summary>
        /// Result holder for document counts per workflow state under a top-level folder or rich
        /// project; each instance carries one workflow and state pair.
        /// </summary>
        public class RichProjectOrFolderTreeDocumentStates
        {
            public RichProjectOrFolderTreeDocumentStates()
            {
            }

            /// <summary>
            /// Stores the top-level id and resolves its folder path at once; the counts, names and
            /// time are set by the caller.
            /// </summary>
            public RichProjectOrFolderTreeDocumentStates(int iProjectId)
            {
                this.TopLevelProjectId = iProjectId;
                this.TopLevelFolderPath = PWWrapper.GetProjectNamePath2(iProjectId);
            }

            public bool IsRichProject { get; set; }
            public int TopLevelProjectId { get; set; }
            public string TopLevelFolderPath { get; set; }
            public System.DateTime CurrentTime { get; set; }
            public int NumberOfContainedDocuments { get; set; }
            public string KeyProjectPropertyName { get; set; }
            public string KeyProjectPropertyValue { get; set; }
            public string WorkflowName { get; set; }
            public string StateName { get; set; }
            public int NumberOfDocumentsInState { get; set; }
        }

        /// <summary>
        /// Result holder for the total size of documents under a top-level folder or rich project.
        /// </summary>
        public class RichProjectOrFolderTreeDocumentSizes
        {
            public RichProjectOrFolderTreeDocumentSizes()
            {
            }

            /// <summary>
            /// Stores the top-level id and resolves its folder path at once; the document count and
            /// size total are set by the caller.
            /// </summary>
            public RichProjectOrFolderTreeDocumentSizes(int iProjectId)
            {
                this.TopLevelProjectId = iProjectId;
                this.TopLevelFolderPath = PWWrapper.GetProjectNamePath2(iProjectId);
            }
            public bool IsRichProject { get; set; }
            public int TopLevelProjectId { get; set; }
            public string TopLevelFolderPath { get; set; }
            public System.DateTime CurrentTime { get; set; }
            public int NumberOfContainedDocuments { get; set; }
            /// <summary>
            /// Held as a 64-bit integer so that totals of many large files can go well past what an
            /// int can hold.
            /// </summary>
            public System.Int64 SumOfDocumentSizes { get; set; }
        }
    }
}
