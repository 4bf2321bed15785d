/*
 * Copies each DataTable of a DataSet into a SQLite database file, creating the file if it is
 * missing and each table only if it does not already exist, so rerunning against the same file
 * appends rows. Each table's column names and mapped types form its create statement. Its rows are
 * inserted with one parameterized statement inside a single transaction per table. Errors are
 * logged, and the method returns true in every case.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;

namespace DALVERIO
{
    class SQLiteTools
    {
        public static bool DataSetToDatabase(System.Data.DataSet ds, string sDatabaseName)
        {
            try
            {
                if (!System.IO.File.Exists(sDatabaseName)) SQLiteConnection.CreateFile(sDatabaseName);

                using (var cnn = new SQLiteConnection(string.Format("Data Source={0};Version=3;", sDatabaseName)))
                {
                    cnn.Open();

                    foreach (System.Data.DataTable table in ds.Tables)
                    {

                        var q = new StringBuilder();
                        // Table and column names are wrapped in square brackets so that names
                        // containing spaces are accepted.
                        q.AppendFormat("create table if not exists [{0}] (", table.TableName);

                        var columns = new StringBuilder();
                        foreach (System.Data.DataColumn column in table.Columns)
                        {
                            if (columns.Length > 0) columns.Append(",");
                            string sType = string.Empty;
                            if (column.DataType == typeof(string)) sType = "text";
                            else if (column.DataType == typeof(bool)) sType = "bool";
                            else if (column.DataType == typeof(int)) sType = "int";
                            else if (column.DataType == typeof(double)) sType = "double";
                            else if (column.DataType == typeof(DateTime)) sType = "datetime";
                            else sType = column.DataType.ToString().Replace("System.", "");

                            columns.AppendFormat("[{0}] {1}", column.ColumnName, sType);
                        }
                        columns.Append(")");

                        q.Append(columns.ToString());

                        BPSUtilities.WriteLog(q.ToString());
                        // A failure creating a table is not caught here; it reaches the outer
                        // catch and stops all remaining tables.
                        using (var c = new SQLiteCommand(q.ToString(), cnn))
                        {
                            c.ExecuteNonQuery();
                        }

                        // Now actually put the data in
                        var names = new StringBuilder();
                        var values = new StringBuilder();
                        // Parameters are numbered @V1, @V2, ... in column order, and the row loop
                        // rebuilds the same numbering so each value lands in its own column.
                        int iParam = 1;
                        foreach (System.Data.DataColumn column in table.Columns)
                        {
                            if (names.Length > 0) names.Append(",");
                            if (values.Length > 0) values.Append(",");
                            names.AppendFormat("[{0}]", column.ColumnName);
                            values.AppendFormat("@V{0}", iParam++);
                        }

                        string sInsert = string.Format("insert into [{0}] ({1}) Values ({2})", table.TableName, names.ToString(), values.ToString());
                        // Uses one transaction per table: a failure on any row rolls back every
                        // row of that table, and the loop then moves on to the next table.
                        using (var transaction = cnn.BeginTransaction())
                        {
                            try
                            {
                                foreach (System.Data.DataRow row in table.Rows)
                                {
                                    List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                                    int iCol = 1;
                                    foreach (System.Data.DataColumn column in table.Columns)
                                    {
                                        parameters.Add(new SQLiteParameter(string.Format("@V{0}", iCol++), row[column.ColumnName]));
                                    }

                                    using (var c = new SQLiteCommand(sInsert, cnn, transaction))
                                    {
                                        c.Parameters.AddRange(parameters.ToArray());
                                        c.ExecuteNonQuery();
                                    }
                                }
                                transaction.Commit();
                                BPSUtilities.WriteLog("Added {0} rows to table {1}", table.Rows.Count, table.TableName);
                            }
                            catch (Exception e)
                            {
                                transaction.Rollback();
                                BPSUtilities.WriteLog("Error. Rolled back transaction. {0}\n{1}", e.Message, e.StackTrace);

                            }
                        }
                    }
                    cnn.Close();
                }
            }
            catch (Exception e)
            {
                BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);
            }
            return true;
        }

    }
}
