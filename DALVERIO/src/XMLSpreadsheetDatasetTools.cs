/*
 * Streams a DataSet into a SpreadsheetML workbook through one XmlWriter. It writes the prolog,
 * then a Styles block defining sHeader and sDate, then one Worksheet per table: a header row
 * followed by a Row for every row that is not deleted. WriteValueCell picks the ss:Type for a
 * value, and WriteCell writes the Cell/Data pair, passing its text through RemoveInvalidXmlChars.
 * Any exception is logged with the path and turns into a false result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;

namespace DALVERIO
{
    /// <summary>
    /// Writes a DataSet as an XML Spreadsheet 2003 (SpreadsheetML) file, the fallback when an XLSX
    /// workbook can't be written. Each table is one worksheet with a header row and then the rows.
    /// </summary>
    public static class XMLSpreadsheetDatasetTools
    {
        private const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        /// <summary>
        /// Returns false, after logging the reason, when the file can't be written.
        /// </summary>
        public static bool WriteDatasetToXMLSpreadsheet(DataSet ds, string path)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // UTF8Encoding(false) writes no byte-order mark before the XML declaration.
                settings.Encoding = new UTF8Encoding(false);

                using (XmlWriter writer = XmlWriter.Create(path, settings))
                {
                    writer.WriteStartDocument();
                    // This processing instruction associates the XML file with Excel so that it
                    // opens as a spreadsheet.
                    writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");

                    // The spreadsheet namespace becomes the default. The xmlns attributes below
                    // bind the o, x and ss prefixes, and the ss prefix is what the ss:ID, ss:Type
                    // and similar attributes are written with.
                    writer.WriteStartElement(string.Empty, "Workbook", SpreadsheetNamespace);
                    writer.WriteAttributeString("xmlns", "o", null, "urn:schemas-microsoft-com:office:office");
                    writer.WriteAttributeString("xmlns", "x", null, "urn:schemas-microsoft-com:office:excel");
                    writer.WriteAttributeString("xmlns", "ss", null, SpreadsheetNamespace);

                    // The styles are declared once, ahead of the worksheets. WriteCell refers to
                    // them by the IDs sHeader and sDate.
                    writer.WriteStartElement(string.Empty, "Styles", SpreadsheetNamespace);
                    writer.WriteStartElement(string.Empty, "Style", SpreadsheetNamespace);
                    writer.WriteAttributeString("ss", "ID", SpreadsheetNamespace, "sHeader");
                    writer.WriteStartElement(string.Empty, "Font", SpreadsheetNamespace);
                    writer.WriteAttributeString("ss", "Bold", SpreadsheetNamespace, "1");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement(string.Empty, "Style", SpreadsheetNamespace);
                    writer.WriteAttributeString("ss", "ID", SpreadsheetNamespace, "sDate");
                    writer.WriteStartElement(string.Empty, "NumberFormat", SpreadsheetNamespace);
                    writer.WriteAttributeString("ss", "Format", SpreadsheetNamespace, "General Date");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    List<string> usedNames = new List<string>();
                    foreach (DataTable table in ds.Tables)
                    {
                        writer.WriteStartElement(string.Empty, "Worksheet", SpreadsheetNamespace);
                        // The sheet name is derived from the table name, with usedNames passed
                        // along as the names taken so far.
                        writer.WriteAttributeString("ss", "Name", SpreadsheetNamespace, XLSXDataSetTools.GetUniqueSheetName(table.TableName, usedNames));
                        writer.WriteStartElement(string.Empty, "Table", SpreadsheetNamespace);

                        writer.WriteStartElement(string.Empty, "Row", SpreadsheetNamespace);
                        foreach (DataColumn column in table.Columns)
                        {
                            // Header cells are always String and bold, so a column named "2020"
                            // stays text.
                            WriteCell(writer, "String", column.ColumnName, "sHeader");
                        }
                        writer.WriteEndElement();

                        foreach (DataRow row in table.Rows)
                        {
                            // Rows deleted but not yet accepted have no current values.
                            if (row.RowState == DataRowState.Deleted)
                                continue;

                            writer.WriteStartElement(string.Empty, "Row", SpreadsheetNamespace);
                            // Cells are written by column ordinal, one per column, so each row
                            // lines up with the header order.
                            for (int iCol = 0; iCol < table.Columns.Count; iCol++)
                            {
                                WriteValueCell(writer, row[iCol]);
                            }
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }

                    // A workbook needs at least one sheet to be opened.
                    if (usedNames.Count == 0)
                    {
                        writer.WriteStartElement(string.Empty, "Worksheet", SpreadsheetNamespace);
                        writer.WriteAttributeString("ss", "Name", SpreadsheetNamespace, "Sheet1");
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                // The using block has already disposed the writer here, so the file is complete
                // before true is returned.
                return true;
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog("Error writing '{0}': {1}\n{2}", path, ex.Message, ex.StackTrace);
                return false;
            }
        }

        private static void WriteValueCell(XmlWriter writer, object value)
        {
            // A null or DBNull value gives an empty Cell with no Data element. This keeps later
            // cells in their columns.
            if (value == null || value == DBNull.Value)
            {
                writer.WriteStartElement(string.Empty, "Cell", SpreadsheetNamespace);
                writer.WriteEndElement();
                return;
            }

            if (value is bool)
            {
                // Boolean cells hold 1 or 0 rather than true or false.
                WriteCell(writer, "Boolean", (bool)value ? "1" : "0", null);
                return;
            }

            if (value is DateTime)
            {
                // Spreadsheet dates start in 1900; earlier ones are kept as text.
                DateTime dt = (DateTime)value;
                // A year-1850 date goes out as current-culture text with no style. A date from
                // 1900 on is written as ISO text with milliseconds, e.g. 2001-02-03T04:05:06.000,
                // using the sDate format.
                if (dt.Year >= 1900)
                    WriteCell(writer, "DateTime", dt.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture), "sDate");
                else
                    WriteCell(writer, "String", dt.ToString(CultureInfo.CurrentCulture), null);
                return;
            }

            if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal)
            {
                // The double is used only for the NaN/Infinity test. The cell text comes from the
                // original value, so decimal 1234.5 is written as "1234.5" with a dot even under a
                // comma culture.
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // A NaN or infinite float or double skips this branch and falls through to the
                // String cell below.
                if (!double.IsNaN(d) && !double.IsInfinity(d))
                {
                    WriteCell(writer, "Number", Convert.ToString(value, CultureInfo.InvariantCulture), null);
                    return;
                }
            }

            // Strings, Guids, chars and any other type become String cells in current-culture
            // text.
            WriteCell(writer, "String", Convert.ToString(value, CultureInfo.CurrentCulture), null);
        }

        private static void WriteCell(XmlWriter writer, string sType, string sText, string sStyleId)
        {
            writer.WriteStartElement(string.Empty, "Cell", SpreadsheetNamespace);
            // Passing a null style ID writes no StyleID attribute.
            if (sStyleId != null)
                writer.WriteAttributeString("ss", "StyleID", SpreadsheetNamespace, sStyleId);
            writer.WriteStartElement(string.Empty, "Data", SpreadsheetNamespace);
            writer.WriteAttributeString("ss", "Type", SpreadsheetNamespace, sType);
            writer.WriteString(RemoveInvalidXmlChars(sText));
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// XML 1.0 can't hold most control characters; they are dropped rather than failing the
        /// whole file.
        /// </summary>
        private static string RemoveInvalidXmlChars(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                // IsXmlChar rejects each surrogate half on its own, so a well-formed pair is
                // copied as a unit and i skips the low half. An unpaired surrogate is dropped.
                if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                {
                    sb.Append(s[i]).Append(s[i + 1]);
                    i++;
                }
                else if (XmlConvert.IsXmlChar(s[i]))
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
    }
}
