// Stand-in for the datasource client API (PWWrapper): data buffers. A buffer holds the rows of
// one selection under a handle, for as long as the caller keeps it; its properties are read by
// the same ids as the selection's property enum.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace PWWrapper
{
    public partial class PWWrapper
    {
        private class Buffer
        {
            public DataTable Rows;
            public string[] Columns;
        }

        private static readonly Dictionary<IntPtr, Buffer> s_buffers = new Dictionary<IntPtr, Buffer>();
        private static long s_nextBuffer;

        /// <summary>Keeps the current selection of a kind in a new buffer; a zero handle when nothing was selected.</summary>
        private static IntPtr NewBuffer(int count, string kind, string[] columns)
        {
            if (count <= 0)
                return IntPtr.Zero;
            IntPtr handle = new IntPtr(++s_nextBuffer);
            s_buffers[handle] = new Buffer { Rows = s_selections[kind], Columns = columns };
            return handle;
        }

        public static IntPtr aaApi_SelectProjectDataBuffer(int projectId)
        {
            return NewBuffer(aaApi_SelectProject(projectId), "project", s_projectColumns);
        }

        public static IntPtr aaApi_SelectDocumentDataBuffer(int projectId, int documentId)
        {
            return NewBuffer(documentId > 0 ? aaApi_SelectDocument(projectId, documentId) : aaApi_SelectDocumentsByProjectId(projectId), "document", s_documentColumns);
        }

        public static IntPtr aaApi_SelectDocumentDataBufferByNameProp(int projectId, string fileName, string name, string description, string version)
        {
            return NewBuffer(aaApi_SelectDocumentsByNameProp(projectId, fileName, name, description, version), "document", s_documentColumns);
        }

        public static IntPtr aaApi_SelectUserDataBufferById(int userId)
        {
            return NewBuffer(aaApi_SelectUser(userId), "user", s_userColumns);
        }

        private static object BufferValue(IntPtr buffer, int property, int index)
        {
            Buffer rows;
            if (!s_buffers.TryGetValue(buffer, out rows) || property < 0 || property >= rows.Columns.Length || rows.Columns[property] == null
                || index < 0 || index >= rows.Rows.Rows.Count)
            {
                SetError(ERR_INVALID);
                return null;
            }
            object value = rows.Rows.Rows[index][rows.Columns[property]];
            return value == DBNull.Value ? null : value;
        }

        public static int aaApi_DmsDataBufferGetCount(IntPtr buffer)
        {
            Buffer rows;
            return s_buffers.TryGetValue(buffer, out rows) ? rows.Rows.Rows.Count : -1;
        }

        public static int aaApi_DmsDataBufferGetNumericProperty(IntPtr buffer, int property, int index)
        {
            object value = BufferValue(buffer, property, index);
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static string aaApi_DmsDataBufferGetStringProperty(IntPtr buffer, int property, int index)
        {
            return Convert.ToString(BufferValue(buffer, property, index), CultureInfo.InvariantCulture);
        }

        public static void aaApi_DmsDataBufferFree(IntPtr buffer)
        {
            s_buffers.Remove(buffer);
        }

        public static IntPtr aaApi_SelectProjectDataBufferFromBranch(int projectId, string code, string name, string description, string version)
        {
            return NewBuffer(aaApi_SelectProjectsFromBranch(projectId, code, name, description, version), "project", s_projectColumns);
        }

        /// <summary>Runs a select into a buffer whose properties are its columns by position; a zero handle when it fails.</summary>
        public static IntPtr aaApi_SqlSelectDataBuffer(string sql, IntPtr bindings)
        {
            DataTable rows = CreateDataTableFromSQLSelect(sql, "sql");
            if (aaApi_GetLastErrorId() != 0)
                return IntPtr.Zero;
            IntPtr handle = new IntPtr(++s_nextBuffer);
            s_buffers[handle] = new Buffer { Rows = rows, Columns = rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray() };
            return handle;
        }

        public static int aaApi_SqlSelectDataBufGetColumnCount(IntPtr buffer)
        {
            Buffer rows;
            return s_buffers.TryGetValue(buffer, out rows) ? rows.Columns.Length : -1;
        }

        /// <summary>A value as text; empty for null.</summary>
        public static string aaApi_SqlSelectDataBufGetValue(IntPtr buffer, int row, int column)
        {
            return aaApi_DmsDataBufferGetStringProperty(buffer, column, row) ?? string.Empty;
        }
    }
}
