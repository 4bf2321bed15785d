using System;
using System.Collections.Generic;
using System.Data;

namespace ECComponentAssembly
{
    /// <summary>
    /// The rich-project classes of the datasource: the project types, upgrading a folder to a rich
    /// project of a type, and the attributes the classes are made of. Works through the
    /// datasource's object-store API.
    /// </summary>
    public static class ODSDataWrapper
    {
        /// <summary>Data types of a class attribute (the object store's own codes).</summary>
        public enum PropertyDataTypes { DT_STRING = 1, DT_INTEGER = 5, DT_FLOAT = 7, DT_DATE = 8 }

        /// <summary>Lengths of a string attribute.</summary>
        public enum StringProperyLengths { DT_MEDIUMSTRING = 255, DT_LONGSTRING = 1024 }

        /// <summary>The dialog class an attribute shows in.</summary>
        public enum PropertyDLogClasses { DC_PROPERTIES = 0, DC_PROPDLOG = 1 }

        public enum CRUD_Codes { SUCCESS = 0, FAILURE = 1 }

        /// <summary>Where an environment column shows: dialog, list, custom, properties, browse and search.</summary>
        [Flags]
        public enum CtlDefFlags : uint { AAD_ED_DIALOG = 1, AAD_ED_LIST = 2, AAD_ED_CUSTOM = 4, AAD_ED_PROP = 8, AAD_ED_BROWSE = 16, AAD_ED_SEARCH = 32 }

        /// <summary>What happened to a sheet, as an audit record of an attribute update keeps it.</summary>
        public enum AuditStitchEvents { Create = 1, Touch = 2, Erase = 3 }

        /// <summary>Audit actions of distribution, kept beside the datasource's own action codes.</summary>
        public enum AuditTrailDistributeActivity { Distributed = 100 }

        public enum IManAuditTrailDeliveryType { PW = 101 }

        private static readonly PWWrapper.PWWrapper.ODSAttributeTypes s_attributeType = PWWrapper.PWWrapper.ODSAttributeTypes.AAATT_COMPANY;

        /// <summary>The project types (classes with the project-type qualifier) by name, with their class ids.</summary>
        public static SortedList<string, int> GetListOfProjectTypes()
        {
            SortedList<string, int> types = new SortedList<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<int, string> type in GetListOfProjectTypesByIds())
                types[type.Value] = type.Key;
            return types;
        }

        public static SortedList<int, string> GetListOfProjectTypesByIds()
        {
            SortedList<int, string> types = new SortedList<int, string>();
            DataTable table = PWWrapper.PWWrapper.CreateDataTableFromSQLSelect("select c.o_classid, c.o_classname from ods_class c join ods_classqual q on q.o_classid = c.o_classid " +
                "join ods_qualifier f on f.o_qualid = q.o_qualid where f.o_qualname = 'AAQUAL_PROJECTTYPE'", "ProjectTypes");
            foreach (DataRow row in table.Rows)
                types[Convert.ToInt32(row[0])] = row[1].ToString();
            return types;
        }

        public static string GetClassNameFromClassId(int classId)
        {
            return PWWrapper.PWWrapper.GetClassNameFromClassId(classId);
        }

        /// <summary>The id of an attribute by name; 0 when there is none.</summary>
        public static int GetAttrIDFromName(string attributeName)
        {
            return PWWrapper.PWWrapper.GetAttrIDFromName(attributeName);
        }

        /// <summary>Makes a folder a rich project of the named project type.</summary>
        public static bool UpgradeFolderToRichProject(int projectNo, string projectType)
        {
            int classId;
            if (!GetListOfProjectTypes().TryGetValue(projectType ?? string.Empty, out classId))
            {
                BPSUtilities.WriteLog("Project type '{0}' not found", projectType);
                return false;
            }
            return PWWrapper.PWWrapper.UpgradeFolderToRichProject(projectNo, classId);
        }

        /// <summary>
        /// Creates an attribute (or finds the one of that name) whose column is its name and whose
        /// description is the label; its handle comes back in attribute.
        /// </summary>
        public static int CreateODSAttribute(string name, string label, int dataType, int length, int dialogClass, ref IntPtr attribute)
        {
            if (PWWrapper.PWWrapper.aaOApi_FindAttributeByName(ref attribute, name))
                return (int)CRUD_Codes.SUCCESS;
            int visibility = dialogClass;
            int flags = 0;
            bool created = PWWrapper.PWWrapper.aaOApi_CreateAttribute(IntPtr.Zero, ref attribute)
                && PWWrapper.PWWrapper.aaOApi_SetAttributeName(attribute, name)
                && PWWrapper.PWWrapper.aaOApi_SetAttributeType(attribute, s_attributeType)
                && PWWrapper.PWWrapper.aaOApi_SetAttributeCmnProps(attribute, label, ref visibility, ref dataType, ref length)
                && PWWrapper.PWWrapper.aaOApi_SetAttributeDbProps(attribute, ref flags, name)
                && PWWrapper.PWWrapper.aaOApi_SaveAttribute(ref attribute);
            return (int)(created ? CRUD_Codes.SUCCESS : CRUD_Codes.FAILURE);
        }
    }
}
