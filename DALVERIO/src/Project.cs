using System.Collections.Generic;
using System.Text;

namespace DALVERIO
{
    /// <summary>
    /// This class contains a ProjectWise project definition in a richer form than the
    /// one contained in the ProjectInfo class.
    /// Project Wise will be used as intermediary storage for information in the BPS process.
    /// </summary>
    public class Project
    {
        /// <summary>
        /// The name of the project
        /// </summary>
        public string ProjectName
        {
            get;
            set;
        }
        /// <summary>
        /// The description of the project
        /// </summary>
        public string ProjectDescription
        {
            get;
            set;
        }
        /// <summary>
        /// The path to the parent (up to but not including [ProjectName]
        /// </summary>
        public string ParentPath
        {
            get;
            set;
        }
        /// <summary>
        /// An optional template to be loaded that will override existing properties that match.
        /// </summary>
        public string TemplateName
        {
            get;
            set;
        }
        /// <summary>
        /// The project Id (PD_BaseFolder.ProjectId) where those properties are currently stored
        /// (original, update, new)
        /// </summary>
        public int ProjectId
        {
            get;
            set;
        }
        /// <summary>
        /// The moniker of the project (PD_BaseFolder.ProjectGuid)
        /// </summary>
        public string ProjectMoniker
        {
            get;
            set;
        }
        /// <summary>
        /// The properties and their values contained in this project folder.
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get;
            set;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Properties must be set before calling, or this throws.
            foreach (KeyValuePair<string, string> kvp in Properties)
            {
                if (sb.Length > 0) sb.Append("\n");
                sb.AppendFormat("\t{0}: {1}", kvp.Key, kvp.Value);
            }
            // Each property appears on its own tab-indented line under "Properties:".
            return string.Format("ProjectName: {0}\nParentPath: {1}\nTemplate: {2}\nProperties:\n{3}",
                ProjectName, ParentPath, TemplateName, sb.ToString());
        }
    }
}
