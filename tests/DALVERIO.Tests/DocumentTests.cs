/*
 * Exercises the module's document cmdlets end to end through a shared PowerShell fixture, covering
 * settings, search, create, change, copy, move, remove, reports, spreadsheet import and archive
 * export and import. Each test first calls Setup with its own top folder (J11 to J16), which
 * creates a storage area, the shared DocAttrs environment and subfolders. It then writes source
 * files into a local folder and runs cmdlet text through m_module.Run. Results are checked on the
 * returned PSObjects, on the workbooks and logs the cmdlets write, and on the files in the storage
 * area's directory. Later steps in a test often rely on what earlier steps left in the datasource.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using ClosedXML.Excel;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>Documents: settings, search, create, change, copy/move/remove, report and import.</summary>
    [Collection("Module")]
    public class DocumentTests
    {
        /// <summary>
        /// Shared by every test of the "Module" collection, so all of them work in one datasource
        /// and one module folder. This is why each test uses a top folder name of its own.
        /// </summary>
        private readonly ModuleFixture m_module;

        public DocumentTests(ModuleFixture module)
        {
            m_module = module;
        }

        /// <summary>A storage area, an environment with title and code attributes, and folders under a top folder.</summary>
        private string Setup(string top, params string[] folders)
        {
            // The storage area is named after the top folder plus "S" and points at a directory
            // under the module folder. Later asserts look for stored files there, for example
            // under J13S.
            m_module.Run("New-PWStorageArea {0}S localhost '{1}'", top, Path.Combine(m_module.Folder, top + "S"));
            // The environment is shared by all tests, so its table and definition are made only by
            // the first Setup that finds it missing. A second create would clash. The title and
            // code columns are the attributes the tests set and search on.
            if (global::PWWrapper.PWWrapper.GetEnvironmentId("DocAttrs") == 0)
            {
                global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement("create table docattrs (o_projectno integer, o_itemno integer, a_attrno integer, title varchar(40), code varchar(20))");
                int environment = 0;
                Assert.True(global::PWWrapper.PWWrapper.CreateEnv(ref environment, "docattrs", "DocAttrs", "attributes of the document tests"));
            }
            // Each folder is created as top\folder in the new storage area with the DocAttrs
            // environment, so its documents can carry title and code attributes.
            foreach (string folder in folders)
                m_module.Run(@"New-PWFolder '{0}\{1}' {0}S -Environment DocAttrs", top, folder);
            // This is a plain local directory for source files, separate from the storage area's
            // directory where the datasource keeps its copies.
            return Directory.CreateDirectory(Path.Combine(m_module.Folder, top + "Files")).FullName;
        }

        private string NewFile(string folder, string name, string content)
        {
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, content);
            return file;
        }

        private PSObject[] Documents(string folderPath, string extra = "")
        {
            // Results are sorted by Name so that asserts on name arrays do not depend on the order
            // in which the search returns documents.
            return m_module.Run("Get-PWDocumentsBySearch -FolderPath '{0}' {1}", folderPath, extra).OrderBy(d => (string)d.Properties["Name"].Value).ToArray();
        }

        private static string[] Names(PSObject[] documents)
        {
            return documents.Select(d => (string)d.Properties["Name"].Value).ToArray();
        }

        [Fact]
        public void SettingsAndErrorText()
        {
            // Setting numbers 901 and 902 are written here and read back in the next Run. The
            // values are checked in the log, not in return values.
            m_module.Run("Set-PWCustomStringSetting 901 'plot root'; Set-PWCustomNumericSetting 902 42");
            m_module.Run("Get-PWCustomStringSetting 901; Get-PWCustomNumericSetting 902");
            // The Get cmdlets report the values as lines of dalverio.log in the module folder, so
            // the asserts search that text.
            string log = File.ReadAllText(Path.Combine(m_module.Folder, "dalverio.log"));
            Assert.Contains("Value for setting 901 is 'plot root'", log);
            Assert.Contains("Value for setting 902 is 42", log);
            // A known error number gives its message text.
            Assert.Equal("Error 50001: Invalid user name or password, or the account is disabled.", m_module.Run("Get-PWError 50001").Single().BaseObject);
            // An unknown number still gives a message, built from the number, rather than failing.
            Assert.Equal("Error 12345: Unknown error 12345.", m_module.Run("Get-PWError 12345").Single().BaseObject);
        }

        [Fact]
        public void FindDocuments()
        {
            string files = Setup("J11", "A", "B");
            // same1.txt and same2.txt get the same content "twin" in different folders, so the
            // checksum report should pair them as duplicates. Only same1.txt gets version B.
            m_module.Run(@"New-PWDocument -FolderPath 'J11\A' -FilePath '{0}' -Description d1 -Version B", NewFile(files, "same1.txt", "twin"));
            m_module.Run(@"New-PWDocument -FolderPath 'J11\B' -FilePath '{0}'", NewFile(files, "same2.txt", "twin"));
            m_module.Run(@"New-PWDocument -FolderPath 'J11\B' -FilePath '{0}'", NewFile(files, "other.txt", "single"));
            // The doubled braces become the single braces of a PowerShell hashtable once the
            // command text is formatted.
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J11\B' -DocumentName other.txt | Update-PWDocumentAttributes -Attributes @{{code='C-7'}}");

            // Searching from J11 reaches documents in both subfolders, so all three names come
            // back, sorted.
            Assert.Equal(new[] { "other.txt", "same1.txt", "same2.txt" }, Names(Documents("J11")));
            // The trailing * in 'same1*' is a wildcard, which here matches only same1.txt.
            Assert.Equal(new[] { "same1.txt" }, Names(Documents("J11", "-DocumentName 'same1*'")));
            Assert.Equal(new[] { "other.txt" }, Names(Documents("J11", "-Attributes @{code='C-7'}")));
            // -JustThisFolder keeps the search to J11\A, and other.txt lives in J11\B, so nothing
            // matches.
            Assert.Empty(Documents(@"J11\A", "-JustThisFolder -FileName other.txt"));

            string report = Path.Combine(files, "checksums.xlsx");
            m_module.Run("Get-PWFileCheckSumReport -FolderPath J11 -OutputReportName '{0}'", report);
            DataTable duplicates = XLSXDataSetTools.DataSetFromXSLX(report).Tables[0];
            // Only the two "twin" files share a checksum, so the report has two rows. Sorting
            // their versions puts the empty version before B.
            Assert.Equal(2, duplicates.Rows.Count);
            Assert.Equal(new[] { "", "B" }, duplicates.Rows.Cast<DataRow>().Select(r => r["Version"].ToString()).OrderBy(v => v));

            // Deleting other.txt's stored copy from anywhere under J11S leaves the document
            // without its file. The missing-file search then reports its storage path: host, area,
            // folder path and file name.
            File.Delete(Directory.GetFiles(Path.Combine(m_module.Folder, "J11S"), "other.txt", SearchOption.AllDirectories).Single());
            System.Collections.Generic.SortedList<int, string> paths = (System.Collections.Generic.SortedList<int, string>)m_module.Run(@"Search-PWDocumentWithMissingFile (Get-PWDocumentsBySearch -FolderPath 'J11\B' -DocumentName other.txt)").Single().BaseObject;
            Assert.Equal(@"localhost/J11S/J11\B/other.txt", paths.Values.Single());
            // same2.txt still has its stored file, so the result is an empty dictionary.
            Assert.Empty((IDictionary)m_module.Run(@"Search-PWDocumentWithMissingFile (Get-PWDocumentsBySearch -FolderPath 'J11\B' -DocumentName same2.txt)").Single().BaseObject);
        }

        [Fact]
        public void CreateDocuments()
        {
            string files = Setup("J12", "A");
            PSObject created = m_module.Run(@"New-PWDocument -FolderPath 'J12\A' -FilePath '{0}' -Description 'the plan'", NewFile(files, "plan.txt", "v1")).Single();
            Assert.Equal("the plan", created.Properties["Description"].Value);
            // A new version B is made from the only document. The cmdlet returns the new version,
            // whose Version is B.
            PSObject versioned = m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J12\A' | New-PWDocumentVersion -VersionString B").Single();
            Assert.Equal("B", versioned.Properties["Version"].Value);
            // With -GetVersionsToo, both the original (empty version) and B come back. Sorting
            // descending puts "B" first.
            Assert.Equal(new[] { "B", "" }, Documents(@"J12\A", "-GetVersionsToo").Select(d => (string)d.Properties["Version"].Value).OrderByDescending(v => v));

            // -Count 2 makes two abstract documents. Both names start with "idea".
            m_module.Run(@"New-PWDocumentAbstract -FolderPath 'J12\A' -DocumentName idea -Count 2");
            Assert.Equal(2, Documents(@"J12\A").Count(d => ((string)d.Properties["Name"].Value).StartsWith("idea")));

            // Four test documents are spread over two generated folders one level below J12\Test.
            // They are made from seed.txt in storage area J12S.
            m_module.Run(@"Add-PWTestDocuments -NumDocuments 4 -NumFolders 2 -FolderDepth 1 -StorageArea J12S -TargetPWFolder 'J12\Test' -SourceFile '{0}'", NewFile(files, "seed.txt", "seed"));
            PSObject[] test = Documents(@"J12\Test");
            Assert.Equal(4, test.Length);
            // The four documents sit in exactly two distinct folders.
            Assert.Equal(2, test.Select(d => d.Properties["ProjectID"].Value).Distinct().Count());
        }

        [Fact]
        public void ChangeDocuments()
        {
            string files = Setup("J13", "A");
            m_module.Run(@"New-PWDocument -FolderPath 'J13\A' -FilePath '{0}'", NewFile(files, "draft.txt", "first"));
            // The document is renamed and described by changing the PSObject and writing its
            // properties back.
            m_module.Run(@"$d = Get-PWDocumentsBySearch -FolderPath 'J13\A'; $d.Name = 'final'; $d.Description = 'done'; Update-PWDocumentProperties $d");
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J13\A' | Update-PWDocumentAttributes -Attributes @{{title='Final plan'}}");
            // The stored file is replaced by second.txt, and the document's file name is changed
            // to final.txt.
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J13\A' | Update-PWDocumentFile -NewFile '{0}' -NewFileName final.txt", NewFile(files, "second.txt", "second"));

            PSObject document = m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J13\A' -GetAttributes").Single();
            Assert.Equal("final", document.Properties["Name"].Value);
            Assert.Equal("done", document.Properties["Description"].Value);
            Assert.Equal("final.txt", document.Properties["FileName"].Value);
            // Attributes come back as a list of sorted lists, one per attribute record. Here there
            // is one record, and its title is the value set above.
            Assert.Equal("Final plan", ((System.Collections.Generic.List<System.Collections.Generic.SortedList<string, string>>)document.Properties["Attributes"].Value).Single()["title"]);

            // Check-out copies the current stored file, with content "second", to a local file,
            // whose path is returned.
            string local = (string)m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J13\A' | CheckOut-PWDocuments").Single().Properties["CheckedOutLocalFileName"].Value;
            Assert.Equal("second", File.ReadAllText(local));
            Assert.Equal("Checked Out", Documents(@"J13\A", "-GetAttributes").Single().Properties["DocumentStatus"].Value);
            // The local copy is changed before check-in, so the asserts below can show that
            // check-in writes it back into the storage area as final.txt.
            File.WriteAllText(local, "third");
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J13\A' | CheckIn-PWDocumentsOrFree");
            Assert.Equal("Checked In", Documents(@"J13\A", "-GetAttributes").Single().Properties["DocumentStatus"].Value);
            Assert.Equal("third", File.ReadAllText(Directory.GetFiles(Path.Combine(m_module.Folder, "J13S"), "final.txt", SearchOption.AllDirectories).Single()));
            // -ReturnBoolean makes the cmdlet return true instead of the document.
            Assert.True((bool)m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J13\A' | Update-PWDocumentProperties -ReturnBoolean").Single().BaseObject);
            // The document name "final" is replaced by its file name, "final.txt".
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J13\A' | Rename-PWDocuments -ReplaceDocumentNameWithFileName");
            Assert.Equal(new[] { "final.txt" }, Names(Documents(@"J13\A")));
        }

        [Fact]
        public void CopyMoveRemoveDocuments()
        {
            string files = Setup("J14", "A", "B", "C", "D");
            m_module.Run(@"New-PWDocument -FolderPath 'J14\A' -FilePath '{0}'", NewFile(files, "one.txt", "1"));
            m_module.Run(@"New-PWDocument -FolderPath 'J14\A' -FilePath '{0}'", NewFile(files, "two.txt", "2"));
            // Copying leaves one.txt in J14\A as well.
            m_module.Run(@"Copy-PWDocument -SourceDocumentNamePath 'J14\A\one.txt' -TargetFolderPath 'J14\B'");
            // Moving takes two.txt out of J14\A.
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J14\A' -DocumentName two.txt | Move-PWDocumentsToFolder -TargetFolderPath 'J14\C'");
            Assert.Equal(new[] { "one.txt" }, Names(Documents(@"J14\A")));
            Assert.Equal(new[] { "one.txt" }, Names(Documents(@"J14\B")));
            Assert.Equal(new[] { "two.txt" }, Names(Documents(@"J14\C")));

            // $d is the single document in J14\C. Two new versions plus the original make the
            // three rows counted next.
            m_module.Run(@"$d = Get-PWDocumentsBySearch -FolderPath 'J14\C'; New-PWDocumentVersion $d | Out-Null; New-PWDocumentVersion $d | Out-Null");
            Assert.Equal(3, Documents(@"J14\C", "-GetVersionsToo").Length);
            // With one version kept, the three rows drop to two.
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J14\C' | Remove-PWDocumentVersions -NumberOfVersionsToKeep 1");
            Assert.Equal(2, Documents(@"J14\C", "-GetVersionsToo").Length);

            // $d is kept in the PowerShell session, so the next Run can remove the same, already
            // removed, documents again.
            m_module.Run(@"$d = Get-PWDocumentsBySearch -FolderPath 'J14\B'; $d | Remove-PWDocuments | Out-Null");
            Assert.Empty(Documents(@"J14\B"));
            // Removing documents that no longer exist returns false.
            Assert.False((bool)m_module.Run("$d | Remove-PWDocuments").Single().BaseObject);

            // A saved query is written straight into dms_query, naming J14\A by id and documents
            // by the pattern 'one*'. Remove-PWDocumentsBySearch finds it by name. J14\A then
            // empties, since two.txt was moved away earlier.
            global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement(string.Format("insert into dms_query (o_name, o_projectno, o_docname) values ('J14 ones', {0}, 'one*')",
                m_module.Run(@"Get-PWFolders -FolderPath 'J14\A' -JustOne").Single().Properties["ProjectID"].Value));
            m_module.Run("Remove-PWDocumentsBySearch 'J14 ones'");
            Assert.Empty(Documents(@"J14\A"));

            // J14\A now holds no documents of its own, so sub.txt in the new subfolder is the only
            // document that can reach J14\D.
            m_module.Run(@"New-PWFolder 'J14\A\Sub' J14S -Environment DocAttrs; New-PWDocument -FolderPath 'J14\A\Sub' -FilePath '{0}'", NewFile(files, "sub.txt", "s"));
            m_module.Run(@"Copy-PWDocumentsByProject 'J14\A' 'J14\D'");
            Assert.Equal(new[] { "sub.txt" }, Names(Documents(@"J14\D")));
            // J14\B was emptied above, so after the copy it holds only sub.txt.
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J14\D' | Copy-PWDocumentsToFolder -TargetFolderPath 'J14\B' -CreateVersion");
            Assert.Equal(new[] { "sub.txt" }, Names(Documents(@"J14\B")));

            // A document of the same name but another file in the target is replaced.
            m_module.Run(@"New-PWFolder 'J14\E' J14S; New-PWDocument -FolderPath 'J14\E' -FilePath '{0}'", NewFile(files, "old.txt", "o"));
            // This SQL sets o_itemname to 'sub.txt' on the document in J14\E, the value the copied
            // sub.txt will meet there.
            global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement("update dms_doc set o_itemname = 'sub.txt' where o_itemname = 'old.txt'");
            global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement(string.Format("insert into dms_query (o_name, o_projectno, o_docname) values ('J14 subs', {0}, 'sub*')",
                m_module.Run(@"Get-PWFolders -FolderPath 'J14\D' -JustOne").Single().Properties["ProjectID"].Value));
            // The saved query picks documents matching 'sub*' in J14\D and copies them into J14\E.
            m_module.Run(@"Copy-PWDocumentsBySearch 'J14 subs' 'J14\E'");
            // J14\E still has exactly one document, and its file name is sub.txt.
            Assert.Equal("sub.txt", Assert.Single(Documents(@"J14\E")).Properties["FileName"].Value);

            // J14\C already holds two.txt, so after the move it lists both names.
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J14\D' | Move-PWDocumentsToFolder -TargetFolderPath 'J14\C' -CreateVersion");
            Assert.Equal(new[] { "sub.txt", "two.txt" }, Names(Documents(@"J14\C")));
        }

        [Fact]
        public void ReportAndImportFromSpreadsheet()
        {
            string files = Setup("J15", "A", "B");
            m_module.Run(@"New-PWDocument -FolderPath 'J15\A' -FilePath '{0}' -Description 'first'", NewFile(files, "r1.txt", "1"));
            m_module.Run(@"New-PWDocument -FolderPath 'J15\A' -FilePath '{0}'", NewFile(files, "r2.txt", "2"));
            string report = Path.Combine(files, "report.xlsx");
            // The report's first sheet has one row per document of J15\A, with the name in column
            // ProjectWiseDocumentName.
            m_module.Run(@"Save-PWDocumentReport -ProjectWiseFolder 'J15\A' -OutputFileName '{0}'", report);
            DataTable general = XLSXDataSetTools.DataSetFromXSLX(report).Tables[0];
            Assert.Equal(new[] { "r1.txt", "r2.txt" }, general.Rows.Cast<DataRow>().Select(r => r["ProjectWiseDocumentName"].ToString()).OrderBy(n => n));

            // The cmdlet returns the report's tables. The first holds one row per document: two
            // here.
            DataTable[] tables = (DataTable[])m_module.Run(@"Get-PWDocumentReportDataTable -ProjectWiseFolder 'J15\A'").Single().BaseObject;
            Assert.Equal(2, tables[0].Rows.Count);

            string import = Path.Combine(files, "import.xlsx");
            // The import workbook has a "General" sheet with a header row and two data rows,
            // written cell by cell.
            using (XLWorkbook workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.AddWorksheet("General");
                string[] header = { "ProjectWisePath", "Name", "FileName", "FileSystemPath", "Description", "ProjectWiseDocumentVersion", "VersionSequence", "Environment",
                    "Workflow", "State", "Creator", "CreateDate", "Updater", "UpdateDate", "FileUpdater", "FileUpdateDate" };
                // The row targets the document path J15\B\imported, and its FileSystemPath is a
                // local file with content "imported bytes".
                string[] row = { @"J15\B\imported", "imported", "imported.txt", NewFile(files, "in.txt", "imported bytes"), "from a sheet", "", "0", "DocAttrs",
                    "", "", "admin", "2024-01-02 03:04:05.000", "admin", "2024-01-02 03:04:05.000", "admin", "2024-01-02 03:04:05.000" };
                // The second row is a copy of the first, with the same path but another source
                // file, version B and sequence 1. With -VersionIfExists it should become a version
                // of the first document rather than a new one.
                string[] second = (string[])row.Clone();
                second[3] = NewFile(files, "in2.txt", "second bytes");
                second[5] = "B";
                second[6] = "1";
                for (int c = 0; c < header.Length; c++)
                {
                    sheet.Cell(1, c + 1).Value = header[c];
                    sheet.Cell(2, c + 1).Value = row[c];
                    sheet.Cell(3, c + 1).Value = second[c];
                }
                workbook.SaveAs(import);
            }
            // The import returns two results, one per data row.
            Assert.Equal(2, m_module.Run(@"Import-PWDocumentsBySpreadsheet '{0}' -DefaultStorage J15S -VersionIfExists", import).Count);
            // Without -GetVersionsToo only one document is found in J15\B, so the second row did
            // not add a second document.
            PSObject imported = Documents(@"J15\B").Single();
            Assert.Equal("imported", imported.Properties["Name"].Value);
            // Both source files end up in the storage area as imported.txt, one per version.
            Assert.Equal(new[] { "imported bytes", "second bytes" }, Directory.GetFiles(Path.Combine(m_module.Folder, "J15S"), "imported.txt", SearchOption.AllDirectories).Select(File.ReadAllText).OrderBy(t => t));
        }
    
        [Fact]
        public void ArchiveExportAndImport()
        {
            string files = Setup("J16", "A");
            m_module.Run(@"New-PWDocument -FolderPath 'J16\A' -FilePath '{0}'", NewFile(files, "kept.txt", "version one"));
            m_module.Run(@"New-PWDocument -FolderPath 'J16\A' -FilePath '{0}'", NewFile(files, "plain.txt", "plain bytes"));
            // After this, kept.txt has two rows, and its new file has content "version two".
            m_module.Run(@"$d = Get-PWDocumentsBySearch -FolderPath 'J16\A' -DocumentName kept.txt; New-PWDocumentVersion $d -VersionString 2 | Out-Null; Update-PWDocumentFile $d -NewFile '{0}'",
                NewFile(files, "kept2.txt", "version two"));
            // The check-out and check-in of plain.txt add records to its audit trail. These are
            // compared after the import.
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J16\A' -DocumentName plain.txt | CheckOut-PWDocuments | Out-Null; Get-PWDocumentsBySearch -FolderPath 'J16\A' -DocumentName plain.txt | CheckIn-PWDocumentsOrFree");
            string archive = Directory.CreateDirectory(Path.Combine(files, "archive")).FullName;
            m_module.Run(@"Export-PWDocumentsToArchive -OutputFolder '{0}' -ProjectWiseFolder 'J16\A' -OutputFileName j16.db", archive);
            DataSet exported = (DataSet)m_module.Run(@"Export-PWDocumentsToDataSet -ProjectWiseFolder 'J16\A'").Single().BaseObject;
            // The export holds three rows: both rows of kept.txt and plain.txt.
            Assert.Equal(3, exported.Tables["General_Documents_Table"].Rows.Count);
            // Only the older kept.txt row is inactive, so the flags sort to 0, 1, 1.
            Assert.Equal(new[] { 0, 1, 1 }, exported.Tables["General_Documents_Table"].Rows.Cast<DataRow>().Select(r => (int)r["IsActiveDocument"]).OrderBy(a => a));

            // The folder path J16\A is recreated below the new top folder J16Copy, as the next
            // asserts show.
            m_module.Run(@"Import-PWDocumentsFromArchive -InputFile '{0}' -TargetProjectWiseFolder J16Copy -DefaultStorage J16S", Path.Combine(archive, "j16.db"));
            Func<string, int> audits = folder => m_module.Run("Get-PWDocumentAuditTrailRecords -FolderPath '{0}' -DocumentName plain.txt", folder).Count;
            // The copy of plain.txt has one audit record more than the source: the carried-over
            // records plus one.
            Assert.Equal(audits(@"J16\A") + 1, audits(@"J16Copy\J16\A"));
            PSObject[] versions = Documents(@"J16Copy", "-GetVersionsToo");
            Assert.Equal(new[] { "kept.txt", "kept.txt", "plain.txt" }, Names(versions));
            PSObject active = Documents(@"J16Copy", "-DocumentName kept.txt").Single();
            Assert.Equal("2", active.Properties["Version"].Value);
            // Checking out the imported kept.txt gives the active version's file, "version two".
            string local = (string)m_module.Run(@"Get-PWDocumentsBySearch -FolderPath J16Copy -DocumentName kept.txt | CheckOut-PWDocuments").Single().Properties["CheckedOutLocalFileName"].Value;
            Assert.Equal("version two", File.ReadAllText(local));
            Assert.Equal("plain bytes", File.ReadAllText((string)m_module.Run(@"Get-PWDocumentsBySearch -FolderPath J16Copy -DocumentName plain.txt | CheckOut-PWDocuments").Single().Properties["CheckedOutLocalFileName"].Value));
        }
    }
}
