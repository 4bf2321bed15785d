using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using ClosedXML.Excel;

namespace DALVERIO
{
    /// <summary>
    /// Writes a DataSet to an XLSX workbook and reads one back. Each table is one worksheet named
    /// after the table, with a header row of column names followed by the rows.
    /// </summary>
    public static class XLSXDataSetTools
    {
        // Excel allows 31 characters in a sheet name. Import-side lookups (attribute sheets named
        // after environments) cut names to their first 30 characters, so the writer does the same.
        private const int MaxSheetNameLength = 30;

        // Excel refuses longer cell texts.
        private const int MaxCellTextLength = 32767;

        /// <summary>
        /// Writes the data set and sizes each column to its contents. Values keep their type
        /// (numbers, booleans, dates); a text that starts with an apostrophe is stored the way
        /// Excel stores it, as text without the apostrophe. Returns false, after logging the
        /// reason, when the workbook can't be written.
        /// </summary>
        public static bool DataSetToXLSX(DataSet ds, string path)
        {
            return WriteWorkbook(ds, path, true);
        }

        /// <summary>
        /// Writes the data set like DataSetToXLSX but leaves the column widths at their default,
        /// which saves measuring every cell of large reports.
        /// </summary>
        public static bool DataSetToXLSXFast(DataSet ds, string path)
        {
            return WriteWorkbook(ds, path, false);
        }

        /// <summary>
        /// Reads every worksheet into a table named after the sheet. The first row gives the column
        /// names; every value comes back as a string, an empty cell as an empty string. Rows with
        /// no value at all are skipped. If the file can't be read the reason is logged and the data
        /// set comes back with the sheets read so far.
        /// </summary>
        public static DataSet DataSetFromXSLX(string path)
        {
            DataSet ds = new DataSet();

            try
            {
                // Shared read access lets a workbook that is open in Excel still be read.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (XLWorkbook wb = new XLWorkbook(fs))
                {
                    foreach (IXLWorksheet ws in wb.Worksheets)
                    {
                        ds.Tables.Add(ReadWorksheet(ws));
                    }
                }
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog("Error reading '{0}': {1}\n{2}", path, ex.Message, ex.StackTrace);
            }

            return ds;
        }

        /// <summary>
        /// Gives a sheet name that Excel accepts and that isn't in usedNames yet (compared
        /// ignoring case), and adds it there: characters Excel refuses become '_', the name is cut
        /// to 30 characters, and a clash gets a " (2)", " (3)"... suffix.
        /// </summary>
        internal static string GetUniqueSheetName(string sTableName, ICollection<string> usedNames)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in sTableName ?? string.Empty)
            {
                if (c == ':' || c == '\\' || c == '/' || c == '?' || c == '*' || c == '[' || c == ']' || char.IsControl(c))
                    sb.Append('_');
                else
                    sb.Append(c);
            }

            // A sheet name may not begin or end with an apostrophe.
            string sBase = sb.ToString().Trim('\'');
            if (sBase.Length == 0)
                sBase = "Sheet" + (usedNames.Count + 1).ToString(CultureInfo.InvariantCulture);
            if (sBase.Length > MaxSheetNameLength)
                sBase = sBase.Substring(0, MaxSheetNameLength);

            string sName = sBase;
            for (int i = 2; ContainsIgnoreCase(usedNames, sName); i++)
            {
                string sSuffix = string.Format(CultureInfo.InvariantCulture, " ({0})", i);
                sName = sBase.Substring(0, Math.Min(sBase.Length, MaxSheetNameLength - sSuffix.Length)) + sSuffix;
            }

            usedNames.Add(sName);
            return sName;
        }

        private static bool ContainsIgnoreCase(ICollection<string> names, string sName)
        {
            foreach (string s in names)
            {
                if (string.Equals(s, sName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static bool WriteWorkbook(DataSet ds, string path, bool bAdjustColumnWidths)
        {
            try
            {
                using (XLWorkbook wb = new XLWorkbook())
                {
                    List<string> usedNames = new List<string>();
                    foreach (DataTable table in ds.Tables)
                    {
                        IXLWorksheet ws = wb.Worksheets.Add(GetUniqueSheetName(table.TableName, usedNames));

                        for (int iCol = 0; iCol < table.Columns.Count; iCol++)
                        {
                            ws.Cell(1, iCol + 1).Value = table.Columns[iCol].ColumnName;
                        }
                        ws.Row(1).Style.Font.Bold = true;

                        int iRow = 2;
                        foreach (DataRow row in table.Rows)
                        {
                            // Rows deleted but not yet accepted have no current values.
                            if (row.RowState == DataRowState.Deleted)
                                continue;

                            for (int iCol = 0; iCol < table.Columns.Count; iCol++)
                            {
                                IXLCell cell = ws.Cell(iRow, iCol + 1);
                                // Reports write a link as "address|text": the cell shows the text
                                // and links to the address.
                                string[] link = (row[iCol] as string ?? string.Empty).Split(new[] { '|' }, 2);
                                Uri address;
                                if (link.Length == 2 && Uri.TryCreate(link[0], UriKind.Absolute, out address))
                                {
                                    cell.Value = link[1];
                                    cell.SetHyperlink(new XLHyperlink(address));
                                }
                                else
                                    cell.Value = ToCellValue(row[iCol]);
                            }
                            iRow++;
                        }

                        if (bAdjustColumnWidths && table.Columns.Count > 0)
                            ws.Columns(1, table.Columns.Count).AdjustToContents();
                    }

                    // A workbook needs at least one sheet to be saved.
                    if (wb.Worksheets.Count == 0)
                        wb.Worksheets.Add("Sheet1");

                    // Saving through a stream writes the file under any name; SaveAs(path)
                    // refuses names that don't end in .xlsx or .xlsm.
                    using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        wb.SaveAs(fs);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog("Error writing '{0}': {1}\n{2}", path, ex.Message, ex.StackTrace);
                return false;
            }
        }

        private static XLCellValue ToCellValue(object value)
        {
            if (value == null || value == DBNull.Value)
                return Blank.Value;

            if (value is bool)
                return (bool)value;

            if (value is DateTime)
            {
                // Excel dates start in 1900; earlier ones are kept as text.
                DateTime dt = (DateTime)value;
                if (dt.Year < 1900)
                    return dt.ToString(CultureInfo.CurrentCulture);
                return dt;
            }

            if (value is TimeSpan)
                return (TimeSpan)value;

            if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal)
            {
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(d) || double.IsInfinity(d))
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
                return d;
            }

            string s = Convert.ToString(value, CultureInfo.CurrentCulture);
            if (s.Length > MaxCellTextLength)
                s = s.Substring(0, MaxCellTextLength);
            return s;
        }

        private static DataTable ReadWorksheet(IXLWorksheet ws)
        {
            DataTable table = new DataTable(ws.Name);

            IXLCell lastHeaderCell = ws.Row(1).LastCellUsed();
            if (lastHeaderCell == null)
                return table;

            int iColumnCount = lastHeaderCell.Address.ColumnNumber;
            for (int iCol = 1; iCol <= iColumnCount; iCol++)
            {
                string sName = CellToString(ws.Cell(1, iCol)).Trim();
                if (sName.Length == 0)
                    sName = "Column" + iCol.ToString(CultureInfo.InvariantCulture);

                // Column names must be unique in a table, ignoring case.
                string sUnique = sName;
                for (int i = 2; table.Columns.Contains(sUnique); i++)
                    sUnique = sName + "_" + i.ToString(CultureInfo.InvariantCulture);

                table.Columns.Add(new DataColumn(sUnique, typeof(string)));
            }

            IXLRow lastRow = ws.LastRowUsed();
            int iLastRow = lastRow == null ? 1 : lastRow.RowNumber();
            for (int iRow = 2; iRow <= iLastRow; iRow++)
            {
                object[] values = new object[iColumnCount];
                bool bHasValue = false;
                for (int iCol = 1; iCol <= iColumnCount; iCol++)
                {
                    string s = CellToString(ws.Cell(iRow, iCol));
                    if (s.Length > 0)
                        bHasValue = true;
                    values[iCol - 1] = s;
                }

                if (bHasValue)
                    table.Rows.Add(values);
            }

            table.AcceptChanges();
            return table;
        }

        /// <summary>
        /// The cell value as .NET writes it: True/False for booleans, current-culture numbers and
        /// dates, the text as stored for text, "#N/A" and the like for errors.
        /// </summary>
        private static string CellToString(IXLCell cell)
        {
            XLCellValue value = cell.Value;
            switch (value.Type)
            {
                case XLDataType.Blank:
                    return string.Empty;
                case XLDataType.Boolean:
                    return value.GetBoolean().ToString();
                case XLDataType.Number:
                    return value.GetNumber().ToString(CultureInfo.CurrentCulture);
                case XLDataType.Text:
                    return value.GetText();
                case XLDataType.DateTime:
                    return value.GetDateTime().ToString(CultureInfo.CurrentCulture);
                case XLDataType.TimeSpan:
                    return value.GetTimeSpan().ToString();
                default:
                    return value.ToString();
            }
        }
    }
}
