// Stand-in for the datasource client API (PWWrapper): the object store of rich projects. A class
// (ods_class) has attributes (ods_attr, the column each keeps in ods_attrdb) in a given order
// (ods_classattr) and qualifiers (ods_qualifier; AAQUAL_PROJECTTYPE marks the classes that are
// project types). A class's instances are rows of its table (o_instanceid, then one column per
// attribute). A rich project is a folder of type FL_RICH_PROJECT whose class and instance ids
// point at its row. Classes and attributes are worked on through handles until they are saved.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        public enum ODSAttributeTypes { AAATT_COMPANY = 1 }

        public enum ODSAttributeProperty { AttrColumn = 1, AttrDisplay = 2, Control = 3, UIType = 4 }

        public enum ODSAttributeDataType
        {
            String = 1, eString = 1, Raw = 2, eRaw = 2, LongRaw = 3, eLongRaw = 3, Int16 = 4, eInt16 = 4, Long32 = 5, eLong32 = 5, ODSAttrDataType_Int32 = 5,
            Float32 = 6, eFloat32 = 6, ODSAttrDataType_Float = 6, Double64 = 7, eDouble64 = 7, ODSAttrDataType_Double = 7,
            DateTime = 8, eDateTime = 8, ODSAttrDataType_DateTime = 8, Timestamp = 9, eTimestamp = 9, ODSAttrDataType_Binary = 10, ODSAttrDataType_Date = 11
        }

        /// <summary>A class, attribute or instance being worked on.</summary>
        private class OdsObject
        {
            public int Id;
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly List<int> Attributes = new List<int>();
            public readonly Dictionary<int, int> Qualifiers = new Dictionary<int, int>();
        }

        private static readonly Dictionary<IntPtr, OdsObject> s_ods = new Dictionary<IntPtr, OdsObject>();
        private static long s_nextOds;

        private static IntPtr NewHandle(OdsObject value)
        {
            IntPtr handle = new IntPtr(++s_nextOds);
            s_ods[handle] = value;
            return handle;
        }

        private static OdsObject Get(IntPtr handle)
        {
            OdsObject value;
            if (!s_ods.TryGetValue(handle, out value))
                SetError(ERR_INVALID);
            return value;
        }

        private static string Text(OdsObject value, string key)
        {
            object text;
            return value.Values.TryGetValue(key, out text) ? Convert.ToString(text, CultureInfo.InvariantCulture) : "";
        }

        private static int Number(OdsObject value, string key)
        {
            object number;
            return value.Values.TryGetValue(key, out number) && number != null && number != DBNull.Value ? Convert.ToInt32(number, CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>Loads a saved class (by id or name) into a new handle.</summary>
        private static IntPtr LoadClass(string where, object key)
        {
            DataTable row = Db == null ? new DataTable() : Select(Db, "select * from ods_class where " + where, key);
            if (row.Rows.Count == 0)
            {
                SetError(ERR_NOT_FOUND);
                return IntPtr.Zero;
            }
            OdsObject cls = new OdsObject { Id = Convert.ToInt32(row.Rows[0]["o_classid"]) };
            foreach (DataColumn column in row.Columns)
                cls.Values[column.ColumnName] = row.Rows[0][column];
            cls.Attributes.AddRange(Select(Db, "select o_attrid from ods_classattr where o_classid = @p0 order by o_order", cls.Id).Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
            Ok();
            return NewHandle(cls);
        }

        public static bool aaOApi_FindClass(ref IntPtr classHandle, int classId)
        {
            IntPtr handle = LoadClass("o_classid = @p0", classId);
            if (handle != IntPtr.Zero)
                classHandle = handle;
            return handle != IntPtr.Zero;
        }

        public static IntPtr aaOApi_FindClassPtrByName(string name)
        {
            return LoadClass("lower(o_classname) = lower(@p0)", name);
        }

        public static bool aaOApi_FindClassByName(string name, ref IntPtr classHandle)
        {
            IntPtr handle = aaOApi_FindClassPtrByName(name);
            if (handle != IntPtr.Zero)
                classHandle = handle;
            return handle != IntPtr.Zero;
        }

        public static int aaOApi_GetClassId(IntPtr classHandle)
        {
            OdsObject cls = Get(classHandle);
            return cls == null ? 0 : cls.Id;
        }

        public static void aaOApi_FreeClass(IntPtr classHandle)
        {
            s_ods.Remove(classHandle);
        }

        /// <summary>A new, unsaved class below a parent class.</summary>
        public static bool aaOApi_NewClass(IntPtr parentHandle, ref IntPtr classHandle)
        {
            OdsObject parent = Get(parentHandle);
            if (parent == null)
                return false;
            OdsObject cls = new OdsObject();
            cls.Values["o_parentid"] = parent.Id;
            classHandle = NewHandle(cls);
            return Ok();
        }

        public static bool aaOApi_SetClassName(string name, IntPtr classHandle)
        {
            OdsObject cls = Get(classHandle);
            if (cls == null)
                return false;
            cls.Values["o_classname"] = name;
            return Ok();
        }

        public static bool aaOApi_SetClassLabel(IntPtr classHandle, int interfaceId, string label)
        {
            OdsObject cls = Get(classHandle);
            if (cls == null)
                return false;
            cls.Values["o_label"] = label;
            if (cls.Id > 0)
                Execute(Db, "update ods_class set o_label = @p0 where o_classid = @p1", label, cls.Id);
            return Ok();
        }

        public static bool aaOApi_SetClassProps(IntPtr classHandle, string description, ref int parentId, ref int keyAttributeId, ref int logClass,
            string tableName, string sequenceName, string catalogName, int flags)
        {
            OdsObject cls = Get(classHandle);
            if (cls == null)
                return false;
            cls.Values["o_classdesc"] = description;
            cls.Values["o_keyattrid"] = keyAttributeId;
            cls.Values["o_tablename"] = tableName;
            cls.Values["o_seqname"] = sequenceName;
            cls.Values["o_catname"] = catalogName;
            return Ok();
        }

        /// <summary>Adds an attribute (by handle, or by id when the handle is zero) to a class.</summary>
        public static bool aaOApi_AddClassAttribute(IntPtr attributeHandle, int attributeId, int order, IntPtr classHandle)
        {
            OdsObject cls = Get(classHandle);
            OdsObject attribute = attributeHandle == IntPtr.Zero ? null : Get(attributeHandle);
            int id = attribute == null ? attributeId : attribute.Id;
            if (cls == null || ScalarInt("select count(*) from ods_attr where o_attrid = @p0", id) == 0)
                return SetError(ERR_NOT_FOUND);
            if (!cls.Attributes.Contains(id))
                cls.Attributes.Add(id);
            return Ok();
        }

        public static int aaOApi_GetQualifierId(IntPtr qualifierHandle)
        {
            OdsObject qualifier = qualifierHandle == IntPtr.Zero ? null : Get(qualifierHandle);
            return qualifier == null ? 0 : qualifier.Id;
        }

        public static IntPtr aaOApi_FindQualifierPtrByName(string name)
        {
            int id = ScalarInt("select o_qualid from ods_qualifier where lower(o_qualname) = lower(@p0)", name);
            if (id == 0)
            {
                SetError(ERR_NOT_FOUND, name);
                return IntPtr.Zero;
            }
            return NewHandle(new OdsObject { Id = id });
        }

        public static bool aaOApi_FindQualifierByName(string name, ref IntPtr qualifierHandle)
        {
            IntPtr handle = aaOApi_FindQualifierPtrByName(name);
            if (handle != IntPtr.Zero)
                qualifierHandle = handle;
            return handle != IntPtr.Zero;
        }

        public static bool aaOApi_AddClassQualifier(IntPtr classHandle, int qualifierId, ref int flags)
        {
            OdsObject cls = Get(classHandle);
            if (cls == null || qualifierId <= 0)
                return SetError(ERR_INVALID);
            cls.Qualifiers[qualifierId] = flags;
            return Ok();
        }

        /// <summary>Saves a class with its attributes and qualifiers; a new class gets its id.</summary>
        public static bool aaOApi_SaveClass(ref IntPtr classHandle)
        {
            OdsObject cls = Get(classHandle);
            if (cls == null || string.IsNullOrEmpty(Text(cls, "o_classname")))
                return SetError(ERR_INVALID);
            if (cls.Id == 0)
            {
                if (ScalarInt("select count(*) from ods_class where lower(o_classname) = lower(@p0)", Text(cls, "o_classname")) > 0)
                    return SetError(ERR_EXISTS, Text(cls, "o_classname"));
                Execute(Db, "insert into ods_class (o_classname) values (@p0)", Text(cls, "o_classname"));
                cls.Id = ScalarInt("select last_insert_rowid()");
            }
            Execute(Db, "update ods_class set o_classdesc = @p0, o_tablename = @p1, o_seqname = @p2, o_catname = @p3, o_keyattrid = @p4, o_parentid = @p5, o_label = @p6, o_modtime = @p7 where o_classid = @p8",
                Text(cls, "o_classdesc"), Text(cls, "o_tablename"), Text(cls, "o_seqname"), Text(cls, "o_catname"), Number(cls, "o_keyattrid"), Number(cls, "o_parentid"),
                Text(cls, "o_label"), Now(), cls.Id);
            Execute(Db, "delete from ods_classattr where o_classid = @p0", cls.Id);
            for (int i = 0; i < cls.Attributes.Count; i++)
                Execute(Db, "insert into ods_classattr (o_classid, o_attrid, o_order) values (@p0, @p1, @p2)", cls.Id, cls.Attributes[i], i);
            foreach (KeyValuePair<int, int> qualifier in cls.Qualifiers)
                Execute(Db, "insert into ods_classqual (o_classid, o_qualid, o_flags) values (@p0, @p1, @p2)", cls.Id, qualifier.Key, qualifier.Value);
            return Ok();
        }

        public static bool aaOApi_HrchyAddClass(IntPtr classHandle, IntPtr parentHandle, int flags)
        {
            OdsObject cls = Get(classHandle), parent = Get(parentHandle);
            if (cls == null || parent == null || cls.Id == 0)
                return SetError(ERR_INVALID);
            Execute(Db, "update ods_class set o_parentid = @p0 where o_classid = @p1", parent.Id, cls.Id);
            return Ok();
        }

        /// <summary>Makes the class's table of instances hold a column for each of its attributes.</summary>
        public static bool aaOApi_ClassSyncDataBase(IntPtr classHandle, int flags)
        {
            OdsObject cls = Get(classHandle);
            string table = cls == null ? "" : Convert.ToString(Scalar("select o_tablename from ods_class where o_classid = @p0", cls.Id));
            if (!System.Text.RegularExpressions.Regex.IsMatch(table, @"^\w+$"))
                return SetError(ERR_INVALID, table);
            Execute(Db, string.Format("create table if not exists \"{0}\" (o_instanceid integer primary key autoincrement)", table));
            HashSet<string> columns = new HashSet<string>(Select(Db, string.Format("select name from pragma_table_info('{0}')", table)).Rows.Cast<DataRow>().Select(r => r[0].ToString()), StringComparer.OrdinalIgnoreCase);
            foreach (DataRow attribute in Select(Db, "select d.colname from ods_classattr c join ods_attrdb d on d.attrid = c.o_attrid where c.o_classid = @p0", cls.Id).Rows)
                if (!columns.Contains(attribute[0].ToString()))
                    Execute(Db, string.Format("alter table \"{0}\" add column \"{1}\" text", table, attribute[0]));
            return Ok();
        }

        /// <summary>
        /// A class's properties. The callers read the id, name, description, table, sequence and
        /// catalogue; the seventh value is the class's key attribute; the other numbers are 0.
        /// </summary>
        public static bool aaOApi_GetClassProps(IntPtr classHandle, ref int classId, StringBuilder name, ref int number4, StringBuilder description,
            ref int number6, ref int keyAttributeId, ref int number8, StringBuilder tableName, StringBuilder sequenceName, StringBuilder catalogName,
            ref int number12, StringBuilder text13)
        {
            OdsObject cls = Get(classHandle);
            if (cls == null)
                return false;
            classId = cls.Id;
            name.Clear().Append(Text(cls, "o_classname"));
            description.Clear().Append(Text(cls, "o_classdesc"));
            tableName.Clear().Append(Text(cls, "o_tablename"));
            sequenceName.Clear().Append(Text(cls, "o_seqname"));
            catalogName.Clear().Append(Text(cls, "o_catname"));
            text13.Clear().Append(Text(cls, "o_modtime"));
            keyAttributeId = Number(cls, "o_keyattrid");
            number4 = number6 = number8 = number12 = 0;
            return Ok();
        }

        public static int aaOApi_GetClassAttrCount(IntPtr classHandle, bool inherited)
        {
            OdsObject cls = Get(classHandle);
            return cls == null ? 0 : cls.Attributes.Count;
        }

        public static int aaOApi_ClassGetBusinessKeyAttrId(IntPtr classHandle)
        {
            OdsObject cls = Get(classHandle);
            return cls == null ? 0 : Number(cls, "o_keyattrid");
        }

        public static bool aaOApi_GetClassAttributes(IntPtr classHandle, int flags, int index, ref int attributeId, ref int displayOrder, ref int attributeFlags)
        {
            OdsObject cls = Get(classHandle);
            if (cls == null || index < 0 || index >= cls.Attributes.Count)
                return SetError(ERR_INVALID);
            attributeId = cls.Attributes[index];
            displayOrder = index;
            attributeFlags = 0;
            return Ok();
        }

        /// <summary>Loads a saved attribute into a new handle.</summary>
        private static IntPtr LoadAttribute(string where, object key)
        {
            DataTable row = Db == null ? new DataTable() : Select(Db, "select a.*, d.colname, d.attrcontrol from ods_attr a left join ods_attrdb d on d.attrid = a.o_attrid where " + where, key);
            if (row.Rows.Count == 0)
            {
                SetError(ERR_NOT_FOUND);
                return IntPtr.Zero;
            }
            OdsObject attribute = new OdsObject { Id = Convert.ToInt32(row.Rows[0]["o_attrid"]) };
            foreach (DataColumn column in row.Columns)
                attribute.Values[column.ColumnName] = row.Rows[0][column];
            Ok();
            return NewHandle(attribute);
        }

        public static bool aaOApi_FindAttribute(ref IntPtr attributeHandle, int attributeId)
        {
            IntPtr handle = LoadAttribute("a.o_attrid = @p0", attributeId);
            if (handle != IntPtr.Zero)
                attributeHandle = handle;
            return handle != IntPtr.Zero;
        }

        public static bool aaOApi_FindAttributeByName(ref IntPtr attributeHandle, string name)
        {
            IntPtr handle = LoadAttribute("lower(a.o_attrname) = lower(@p0)", name);
            if (handle != IntPtr.Zero)
                attributeHandle = handle;
            return handle != IntPtr.Zero;
        }

        /// <summary>A new, unsaved attribute (a copy of a reference attribute when one is given).</summary>
        public static bool aaOApi_CreateAttribute(IntPtr referenceHandle, ref IntPtr attributeHandle)
        {
            OdsObject attribute = new OdsObject();
            OdsObject reference = referenceHandle == IntPtr.Zero ? null : Get(referenceHandle);
            if (reference != null)
                foreach (KeyValuePair<string, object> value in reference.Values.Where(v => v.Key != "o_attrid"))
                    attribute.Values[value.Key] = value.Value;
            attributeHandle = NewHandle(attribute);
            return Ok();
        }

        private static bool SetAttribute(IntPtr handle, params object[] keysAndValues)
        {
            OdsObject attribute = Get(handle);
            if (attribute == null)
                return false;
            for (int i = 0; i < keysAndValues.Length; i += 2)
                attribute.Values[(string)keysAndValues[i]] = keysAndValues[i + 1];
            return Ok();
        }

        public static bool aaOApi_SetAttributeName(IntPtr attributeHandle, string name)
        {
            return SetAttribute(attributeHandle, "o_attrname", name);
        }

        public static bool aaOApi_SetAttributeType(IntPtr attributeHandle, ODSAttributeTypes type)
        {
            return SetAttribute(attributeHandle, "o_type", (int)type);
        }

        public static bool aaOApi_SetAttributeCmnProps(IntPtr attributeHandle, string description, ref int visibility, ref int dataType, ref int dataLength)
        {
            return SetAttribute(attributeHandle, "o_attrdesc", description, "o_visibility", visibility, "o_datatype", dataType, "o_datalen", dataLength);
        }

        public static bool aaOApi_SetAttributeDbProps(IntPtr attributeHandle, ref int flags, string columnName)
        {
            return SetAttribute(attributeHandle, "attrcontrol", flags, "colname", columnName);
        }

        public static bool SetAttributeLabel(IntPtr attributeHandle, int interfaceId, string label)
        {
            return SetAttribute(attributeHandle, "o_label", label);
        }

        /// <summary>Saves an attribute; a new one gets its id, and its column (its name unless set).</summary>
        public static bool aaOApi_SaveAttribute(ref IntPtr attributeHandle)
        {
            OdsObject attribute = Get(attributeHandle);
            if (attribute == null || string.IsNullOrEmpty(Text(attribute, "o_attrname")))
                return SetError(ERR_INVALID);
            if (attribute.Id == 0)
            {
                if (ScalarInt("select count(*) from ods_attr where lower(o_attrname) = lower(@p0)", Text(attribute, "o_attrname")) > 0)
                    return SetError(ERR_EXISTS, Text(attribute, "o_attrname"));
                Execute(Db, "insert into ods_attr (o_attrname) values (@p0)", Text(attribute, "o_attrname"));
                attribute.Id = ScalarInt("select last_insert_rowid()");
                Execute(Db, "insert into ods_attrdb (attrid, attrcontrol, colname) values (@p0, 0, @p1)", attribute.Id,
                    string.IsNullOrEmpty(Text(attribute, "colname")) ? Text(attribute, "o_attrname") : Text(attribute, "colname"));
            }
            Execute(Db, "update ods_attr set o_attrdesc = @p0, o_type = @p1, o_datatype = @p2, o_datalen = @p3, o_visibility = @p4, o_label = @p5 where o_attrid = @p6",
                Text(attribute, "o_attrdesc"), Number(attribute, "o_type"), Number(attribute, "o_datatype"), Number(attribute, "o_datalen"),
                Number(attribute, "o_visibility"), Text(attribute, "o_label"), attribute.Id);
            Execute(Db, "update ods_attrdb set attrcontrol = @p0, colname = coalesce(nullif(@p1, ''), colname) where attrid = @p2", Number(attribute, "attrcontrol"), Text(attribute, "colname"), attribute.Id);
            return Ok();
        }

        /// <summary>An attribute's id, name, description, structure (0), data type and length.</summary>
        public static bool aaOApi_GetAttributeCmnProps(IntPtr attributeHandle, ref int attributeId, StringBuilder name, StringBuilder description,
            ref int structureId, ref int dataType, ref int length)
        {
            OdsObject attribute = Get(attributeHandle);
            if (attribute == null)
                return false;
            attributeId = attribute.Id;
            name.Clear().Append(Text(attribute, "o_attrname"));
            description.Clear().Append(Text(attribute, "o_attrdesc"));
            structureId = 0;
            dataType = Number(attribute, "o_datatype");
            length = Number(attribute, "o_datalen");
            return Ok();
        }

        public static bool aaOApi_GetAttributeDbProps(IntPtr attributeHandle, ref int control, StringBuilder column)
        {
            OdsObject attribute = Get(attributeHandle);
            if (attribute == null)
                return false;
            control = Number(attribute, "attrcontrol");
            column.Clear().Append(Text(attribute, "colname"));
            return Ok();
        }

        public static bool aaOApi_GetAttributeStringProperty(IntPtr attributeHandle, ODSAttributeProperty property, StringBuilder value, int length)
        {
            OdsObject attribute = Get(attributeHandle);
            if (attribute == null)
                return false;
            value.Clear().Append(property == ODSAttributeProperty.AttrColumn ? Text(attribute, "colname") : Text(attribute, "o_label").Length > 0 ? Text(attribute, "o_label") : Text(attribute, "o_attrname"));
            return Ok();
        }

        /// <summary>The control (the column's control flags) or user-interface type (the attribute's type) of an attribute.</summary>
        public static int aaOApi_GetAttributeNumericProperty(IntPtr attributeHandle, ODSAttributeProperty property)
        {
            OdsObject attribute = Get(attributeHandle);
            return attribute == null ? 0 : Number(attribute, property == ODSAttributeProperty.Control ? "attrcontrol" : "o_type");
        }

        /// <summary>A qualifier of an attribute (ods_attrqualifier): its type and two values; false when the attribute has none.</summary>
        public static bool aaOApi_GetAttributeQualifierProperties(IntPtr attributeHandle, int qualifierId, int index, ref int value1, ref int type, ref int value2)
        {
            OdsObject attribute = Get(attributeHandle);
            DataTable row = attribute == null ? new DataTable() : Select(Db, "select * from ods_attrqualifier where attrid = @p0 and qualid = @p1", attribute.Id, qualifierId);
            if (row.Rows.Count == 0)
                return SetError(ERR_NOT_FOUND);
            value1 = Convert.ToInt32(row.Rows[0]["value1"]);
            type = Convert.ToInt32(row.Rows[0]["qualtype"]);
            value2 = Convert.ToInt32(row.Rows[0]["value2"]);
            return Ok();
        }

        /// <summary>An instance of a class: its row, to be changed and saved.</summary>
        public static IntPtr aaOApi_LoadInstanceByIds(int classId, int instanceId, int flags)
        {
            string table = Convert.ToString(Scalar("select o_tablename from ods_class where o_classid = @p0", classId));
            if (string.IsNullOrEmpty(table) || ScalarInt(string.Format("select count(*) from \"{0}\" where o_instanceid = @p0", table), instanceId) == 0)
            {
                SetError(ERR_NOT_FOUND);
                return IntPtr.Zero;
            }
            OdsObject instance = new OdsObject { Id = instanceId };
            instance.Values["table"] = table;
            return NewHandle(instance);
        }

        public static bool aaOApi_SetInstanceAttrStrValueExt(IntPtr instanceHandle, string value, int attributeId, int index, bool validate)
        {
            OdsObject instance = Get(instanceHandle);
            string column = Convert.ToString(Scalar("select colname from ods_attrdb where attrid = @p0", attributeId));
            if (instance == null || string.IsNullOrEmpty(column))
                return SetError(ERR_NOT_FOUND);
            instance.Values["column:" + column] = value;
            return Ok();
        }

        public static bool aaOApi_SaveInstance(IntPtr instanceHandle)
        {
            OdsObject instance = Get(instanceHandle);
            if (instance == null)
                return false;
            List<KeyValuePair<string, object>> values = instance.Values.Where(v => v.Key.StartsWith("column:", StringComparison.Ordinal)).ToList();
            if (values.Count > 0)
                Execute(Db, string.Format("update \"{0}\" set {1} where o_instanceid = @p{2}", Text(instance, "table"),
                    string.Join(", ", values.Select((v, i) => string.Format("\"{0}\" = @p{1}", v.Key.Substring(7), i))), values.Count),
                    values.Select(v => v.Value).Concat(new object[] { instance.Id }).ToArray());
            return Ok();
        }

        /// <summary>The class's properties by name and their attribute ids.</summary>
        public static SortedList<string, int> GetClassPropertyIdsInList(int classId)
        {
            SortedList<string, int> ids = new SortedList<string, int>(StringComparer.OrdinalIgnoreCase);
            if (Db != null)
                foreach (DataRow row in Select(Db, "select a.o_attrname, a.o_attrid from ods_classattr c join ods_attr a on a.o_attrid = c.o_attrid where c.o_classid = @p0", classId).Rows)
                    ids[row[0].ToString()] = Convert.ToInt32(row[1]);
            return ids;
        }

        public static int GetClassIdFromClassName(string name)
        {
            return ScalarInt("select o_classid from ods_class where lower(o_classname) = lower(@p0)", name);
        }

        public static string GetClassNameFromClassId(int classId)
        {
            return Convert.ToString(Scalar("select o_classname from ods_class where o_classid = @p0", classId));
        }

        public static int GetAttrIDFromName(string name)
        {
            return ScalarInt("select o_attrid from ods_attr where lower(o_attrname) = lower(@p0)", name);
        }

        /// <summary>The class table and instance of a rich project, or null.</summary>
        private static DataRow RichProjectRow(int projectId)
        {
            DataTable project = Db == null ? new DataTable() : Select(Db, "select c.o_tablename, p.o_instanceid, c.o_classid from dms_proj p join ods_class c on c.o_classid = p.o_classid where p.o_projectno = @p0 and p.o_type = @p1",
                projectId, (int)ProjectType.FL_RICH_PROJECT);
            return project.Rows.Count == 0 ? null : project.Rows[0];
        }

        /// <summary>A rich project's properties by name, from its row of its class's table.</summary>
        public static SortedList<string, string> GetProjectPropertyValuesInList(int projectId)
        {
            SortedList<string, string> values = new SortedList<string, string>(StringComparer.OrdinalIgnoreCase);
            DataRow project = RichProjectRow(projectId);
            if (project == null)
                return values;
            DataTable row = Select(Db, string.Format("select * from \"{0}\" where o_instanceid = @p0", project[0]), project[1]);
            foreach (DataRow property in Select(Db, "select a.o_attrname, d.colname from ods_classattr c join ods_attr a on a.o_attrid = c.o_attrid join ods_attrdb d on d.attrid = a.o_attrid where c.o_classid = @p0", project[2]).Rows)
                if (row.Rows.Count == 1 && row.Columns.Contains(property[1].ToString()))
                    values[property[0].ToString()] = Convert.ToString(row.Rows[0][property[1].ToString()], CultureInfo.InvariantCulture);
            return values;
        }

        /// <summary>Writes a rich project's properties by name; a name that is no property of its class makes it fail.</summary>
        public static bool SetRichProjectProperties(int projectId, SortedList<string, string> values)
        {
            DataRow project = RichProjectRow(projectId);
            if (project == null)
                return SetError(ERR_NOT_FOUND);
            SortedList<string, int> ids = GetClassPropertyIdsInList(Convert.ToInt32(project[2]));
            IntPtr instance = aaOApi_LoadInstanceByIds(Convert.ToInt32(project[2]), Convert.ToInt32(project[1]), 0);
            bool ok = instance != IntPtr.Zero;
            foreach (KeyValuePair<string, string> value in values)
                ok &= ids.ContainsKey(value.Key) && aaOApi_SetInstanceAttrStrValueExt(instance, value.Value, ids[value.Key], 0, true);
            ok &= instance != IntPtr.Zero && aaOApi_SaveInstance(instance);
            s_ods.Remove(instance);
            return ok || SetError(ERR_INVALID);
        }

        /// <summary>Makes a folder a rich project of a class: the class's table gets a row for it.</summary>
        public static bool UpgradeFolderToRichProject(int projectId, int classId)
        {
            string table = Convert.ToString(Scalar("select o_tablename from ods_class where o_classid = @p0", classId));
            if (Db == null || !ProjectExists(projectId) || string.IsNullOrEmpty(table))
                return SetError(ERR_NOT_FOUND);
            Execute(Db, string.Format("insert into \"{0}\" default values", table));
            Execute(Db, "update dms_proj set o_type = @p0, o_classid = @p1, o_instanceid = last_insert_rowid() where o_projectno = @p2", (int)ProjectType.FL_RICH_PROJECT, classId, projectId);
            return Ok();
        }

        /// <summary>Makes a rich project a plain folder again, and its rich subprojects with it when asked.</summary>
        public static bool DowngradeProjectToFolder(int projectId, bool subProjects)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            foreach (int id in GetBranchProjectNos(projectId, subProjects))
                Execute(Db, "update dms_proj set o_type = 0, o_classid = 0, o_instanceid = 0 where o_projectno = @p0 and o_type = @p1", id, (int)ProjectType.FL_RICH_PROJECT);
            return Ok();
        }

        /// <summary>The table and key of each resource type, 1 to 6; workspace profiles (7) are kept in none.</summary>
        private static readonly string[] s_resourceTables = { null, "dms_appl where o_applno", "dms_dept where o_deptno", "dms_env where o_envno", "dms_stor where o_storno", "dms_view where o_viewno", "dms_workflow where o_workflowno" };

        /// <summary>Gives a rich project a resource of a type (an application, department, environment, storage area or view); id 0 is an explicit "none".</summary>
        public static bool CreateProjectResource(int projectId, int resourceType, int resourceId, int flags)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            if (resourceId != 0 && (resourceType < 1 || resourceType >= s_resourceTables.Length
                || Convert.ToInt32(Scalar("select count(*) from " + s_resourceTables[resourceType] + " = @p0", resourceId)) == 0))
                return SetError(ERR_NOT_FOUND);
            Execute(Db, "insert into dms_projres (o_projectno, o_restype, o_resid, o_flags) values (@p0, @p1, @p2, @p3)", projectId, resourceType, resourceId, flags);
            return Ok();
        }

        /// <summary>Takes resources of a type from a rich project: one, or all for -1.</summary>
        public static bool DeleteProjectResources(int projectId, int resourceType, int resourceId)
        {
            if (Db == null || !ProjectExists(projectId))
                return false;
            Execute(Db, "delete from dms_projres where o_projectno = @p0 and o_restype = @p1 and (@p2 = -1 or o_resid = @p2)", projectId, resourceType, resourceId);
            return Ok();
        }

        private static readonly string[] s_richProjectColumns = Enumerable.Range(0, 32).Select(i => i == 28 ? "o_classid" : i == 31 ? "o_instanceid" : i == 1 ? "o_projectno" : null).ToArray();

        /// <summary>A buffer with the rich project that holds a folder (28: its class, 31: its instance).</summary>
        public static IntPtr aaApi_SelectRichProjectOfFolder(int projectId)
        {
            return NewBuffer(SelectProjects("p.o_projectno = @p0", GetRichProjectId(projectId)), "project", s_richProjectColumns);
        }
    }
}
