/*
 * Writes the rows of a path table to text files: one routine lists each distinct file path once,
 * and another appends two script lines per folder.
 */
using System;
using System.IO;
using System.Data;
using System.Collections.Generic;

namespace DALVERIO
{
	public static class Output
	{
		public static void GenerateBPRCFile(DataTable dt2, string sOutputFileName)
		{
			using (StreamWriter sw = new StreamWriter(sOutputFileName))
			{
				// Duplicates are checked without case, so "A.dgn" and "a.dgn" produce a single
				// SOURCE entry, and a reference already listed as a parent is not repeated.
				SortedList<string, string> sl = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
				foreach (DataRow dr in dt2.Rows)
				{
					String sParentFile = dr["ParentFileName"].ToString();
					String sReferenceFile = dr["ReferenceFileName"].ToString();

					if (!string.IsNullOrEmpty(sParentFile))
					{
						if (!sl.ContainsKey(sParentFile))
						{
							sl.Add(sParentFile, sParentFile);

							sw.WriteLine(string.Format("[SOURCE={0}]", sParentFile));
							sw.WriteLine("[MODEL=:AllModels:]");
						}	
					}

					// Master-only rows hold DBNull here, which converts to an empty string and is
					// skipped.
					if (!string.IsNullOrEmpty(sReferenceFile))
					{
						if (!sl.ContainsKey(sReferenceFile))
						{
							sl.Add(sReferenceFile, sReferenceFile);

							sw.WriteLine(string.Format("[SOURCE={0}]", sReferenceFile));
							sw.WriteLine("[MODEL=:AllModels:]");
						}
					}
				}
			}
		}
		
		public static void GenerateFolderContentsDeleteScriptFile(DataTable dt2, string sOutputFileName, string sLineFormat)
		{
			// The true flag appends to an existing file instead of overwriting it, unlike
			// GenerateBPRCFile.
			using (StreamWriter sw = new StreamWriter(sOutputFileName, true))
			{
				foreach (DataRow dr in dt2.Rows)
				{
					String sFolder = dr["FilePath"].ToString();

					sw.WriteLine(string.Format(sLineFormat, sFolder));
					sw.WriteLine("md \"{0}\"", sFolder);
				}
			}
		}                                          
	}
}
