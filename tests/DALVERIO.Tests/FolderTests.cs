/*
 * Drives the folder and storage cmdlets through the shared module runspace and checks their output
 * objects, error records and files on disk. All tests of the collection share one datasource and
 * session, so each test works under its own top-level folder and storage area (J3, J4, J24, J30)
 * to keep names from clashing. Errors are read right after the call that made them, because each
 * Run replaces the fixture's Errors. The SQL test switches the session to another user and
 * restores the admin login in a finally block, so later tests keep working.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Text;
using ClosedXML.Excel;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>Folders, folder paths, storage areas and SQL.</summary>
    [Collection("Module")]
    public class FolderTests
    {
        private readonly ModuleFixture m_module;

        public FolderTests(ModuleFixture module)
        {
            m_module = module;
        }

        /// <summary>
        /// Creates a storage area rooted in a subfolder of the fixture's temp folder. It checks
        /// that the cmdlet echoes the name back, then returns the root path so tests can look for
        /// moved files there.
        /// </summary>
        private string NewStorage(string name)
        {
            string path = Path.Combine(m_module.Folder, name);
            Assert.Equal(name, m_module.Run("New-PWStorageArea {0} localhost '{1}'", name, path).Single().Properties["Name"].Value);
            return path;
        }

        /// <summary>
        /// Lists a folder and its whole subtree by full path, sorted, so comparisons don't depend
        /// on the order the cmdlet returns them in.
        /// </summary>
        private string[] Paths(string folderPath)
        {
            return m_module.Run("Get-PWFolders -FolderPath '{0}' -Slow", folderPath).Select(f => (string)f.Properties["FullPath"].Value).OrderBy(p => p).ToArray();
        }

        [Fact]
        public void ListFolders()
        {
            NewStorage("J3Store");
            PSObject leaf = m_module.Run(@"New-PWFolder 'J3\A\B' J3Store").Single();
            Assert.Equal(@"J3\A\B", leaf.Properties["FullPath"].Value);
            Assert.Equal("J3Store", leaf.Properties["Storage"].Value);

            Assert.Equal(new[] { "J3", @"J3\A", @"J3\A\B" }, Paths("J3"));
            // Without -Slow the test reads names instead of full paths. Skip(1) drops the first
            // result, which the test expects to be J3 itself, leaving A and B.
            Assert.Equal(new[] { "A", "B" }, m_module.Run("Get-PWFolders -FolderPath J3").Skip(1).Select(f => (string)f.Properties["Name"].Value).OrderBy(n => n).ToArray());
            // Other tests may also make folders named B. The match is narrowed to the one whose
            // parent is J3\A by comparing its ParentID with that folder's ProjectID.
            Assert.Equal(@"J3\A\B", m_module.Run("Get-PWFolders -FolderName B -Slow").Single(f => f.Properties["ParentID"].Value.Equals(
                m_module.Run(@"Get-PWFolders -FolderPath 'J3\A' -JustOne").Single().Properties["ProjectID"].Value)).Properties["FullPath"].Value);
            PSObject byId = m_module.Run("Get-PWFolders -FolderID {0} -JustOne | Get-PWFolderPathAndProperties", leaf.Properties["ProjectID"].Value).Single();
            Assert.Equal(@"J3\A\B", byId.Properties["FullPath"].Value);
            Assert.Equal(leaf.Properties["ProjectGUIDString"].Value, byId.Properties["ProjectGUIDString"].Value);
            // With custom numeric setting 144 holding J3\A's id, the template list is expected to
            // be exactly J3\A's one child.
            m_module.Run(@"Set-PWCustomNumericSetting 144 (Get-PWFolders -FolderPath 'J3\A' -JustOne).ProjectID");
            Assert.Equal(@"J3\A\B", m_module.Run("Get-PWProjectTemplates").Single().Properties["FullPath"].Value);

            // A missing path gives no objects and a single error record with this exact text.
            Assert.Empty(m_module.Run("Get-PWFolders -FolderPath 'J3\\Nope'"));
            Assert.Equal(@"'J3\Nope' is not a valid folder name", m_module.Errors.Single().ToString());
        }

        [Fact]
        public void CreateMoveCopyRemoveFolders()
        {
            NewStorage("J4Store");
            m_module.Run(@"New-PWFolder 'J4\Tree\Leaf' J4Store; New-PWFolder 'J4\Target' J4Store");
            m_module.Run(@"Move-PWFolder 'J4\Tree' 'J4\Target'");
            Assert.Equal(new[] { "J4", @"J4\Target", @"J4\Target\Tree", @"J4\Target\Tree\Leaf" }, Paths("J4"));

            // The copy is made before J4\Target and its subtree are removed, so the paths left
            // afterwards are only the copied J4\Tree and its Leaf.
            m_module.Run(@"Copy-PWFolder -FolderPath J4 -FolderToCopy 'J4\Target\Tree' -IncludeSubFolders");
            m_module.Run(@"Remove-PWFolder -FolderPath 'J4\Target' -RemoveFolders -ProceedWithDelete");
            Assert.Equal(new[] { "J4", @"J4\Tree", @"J4\Tree\Leaf" }, Paths("J4"));

            m_module.Run(@"Remove-PWFolder -FolderPath 'J4\Nope' -RemoveFolders -ProceedWithDelete");
            Assert.Equal("Valid folder name must be provided if not pipeline input", m_module.Errors.Single().ToString());

            string sheet = Path.Combine(m_module.Folder, "folders.xlsx");
            using (XLWorkbook workbook = new XLWorkbook())
            {
                IXLWorksheet folders = workbook.AddWorksheet("Folders");
                // The header row names the columns the import reads. North has no storage, and
                // South names an area that doesn't exist; the assertions below expect South to end
                // up with the default area J4Store.
                string[][] rows =
                {
                    new[] { "FullPath", "Storage", "Environment", "Workflow", "Description" },
                    new[] { @"Plan\North", "", "", "", "north wing" },
                    new[] { @"Plan\South", "NoSuchStore", "", "", "" },
                };
                // ClosedXML cells are 1-based, hence r + 1 and c + 1.
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < rows[r].Length; c++)
                        folders.Cell(r + 1, c + 1).Value = rows[r][c];
                workbook.SaveAs(sheet);
            }
            m_module.Run("New-PWFoldersFromSpreadsheet '{0}' -DefaultNewParentPath J4 -DefaultStorageArea J4Store", sheet);
            // J4\Plan itself is expected as well, as the parent of the rows' Plan\ paths under the
            // default parent J4.
            PSObject[] plan = m_module.Run(@"Get-PWFolders -FolderPath 'J4\Plan' -Slow").OrderBy(f => (string)f.Properties["FullPath"].Value).ToArray();
            Assert.Equal(new[] { @"J4\Plan", @"J4\Plan\North", @"J4\Plan\South" }, plan.Select(f => (string)f.Properties["FullPath"].Value));
            Assert.Equal("north wing", plan[1].Properties["Description"].Value);
            Assert.Equal("J4Store", plan[2].Properties["Storage"].Value);
        }

        [Fact]
        public void StorageAreas()
        {
            NewStorage("J24From");
            string target = NewStorage("J24To");
            Assert.Contains("J24To", m_module.Run("Get-PWStorageAreaList").Select(s => (string)s.Properties["Name"].Value));
            // The name filter is given in lower case and still finds J24To. The area's Path is the
            // root that NewStorage returned.
            Assert.Equal(target, m_module.Run("Get-PWStorageAreaList -StorageAreaNames j24to").Single().Properties["Path"].Value);

            m_module.Run(@"New-PWFolder 'J24\Sub' J24From");
            File.WriteAllText(Path.Combine(m_module.Folder, "j24.txt"), "moved");
            m_module.Run(@"New-PWDocument -FolderPath 'J24\Sub' -FilePath '{0}'", Path.Combine(m_module.Folder, "j24.txt"));
            // The move of the tree to J24To is checked two ways: every folder under J24 reports
            // the new storage, and the document's file is found under the new root with its
            // content.
            m_module.Run("Update-PWStorageAreaForProjectTree J24 J24To");
            Assert.All(m_module.Run("Get-PWFolders -FolderPath J24 -Slow"), f => Assert.Equal("J24To", f.Properties["Storage"].Value));
            Assert.Equal("moved", File.ReadAllText(Directory.GetFiles(target, "j24.txt", SearchOption.AllDirectories).Single()));
            m_module.Run(@"New-PWFolder J24Keep J24From");
            // The wrapper is called directly to select J24Keep and read its folder name, which
            // gives the directory the source area keeps for it. The left.txt written there must
            // survive a move made with -DoNotDeleteFromSourceStorage.
            global::PWWrapper.PWWrapper.aaApi_SelectProject(global::PWWrapper.PWWrapper.ProjectNoFromPath("J24Keep"));
            string kept = Path.Combine(m_module.Folder, "J24From", global::PWWrapper.PWWrapper.aaApi_GetProjectStringProperty(global::PWWrapper.PWWrapper.ProjectProperty.Project_foldername, 0), "left.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(kept));
            File.WriteAllText(kept, "left");
            m_module.Run("Update-PWStorageAreaForProjectTree J24Keep J24To -DoNotDeleteFromSourceStorage");
            Assert.True(File.Exists(kept));

            File.WriteAllText(Path.Combine(target, "kept.txt"), "12345");
            PSObject usage = m_module.Run("Get-PWStorageDiskUsage -StorageAreaName J24To").Single();
            // 10 bytes is the five-byte j24.txt moved in above plus the five-byte kept.txt just
            // written into the root.
            Assert.Equal(10UL, usage.Properties["TotalStorageAreaFileSize"].Value);
            Assert.True((double)usage.Properties["PercentFree"].Value > 0);
        }

        [Fact]
        public void SqlToSQLite()
        {
            NewStorage("J30Store");
            m_module.Run("New-PWFolder J30 J30Store");
            string folder = Directory.CreateDirectory(Path.Combine(m_module.Folder, "sql")).FullName;
            // The query result comes back as a DataTable. It is also written to a new .db file in
            // the given folder, in a table named SQLSelect that is read back below.
            DataTable table = (DataTable)m_module.Run("Select-PWSQLDataTableToSQLite \"select o_projectno, o_projectname from dms_proj where o_projectname = 'J30'\" '{0}'", folder).Single().BaseObject;
            Assert.Equal("J30", table.Rows.Cast<DataRow>().Single()["o_projectname"]);
            using (SQLiteConnection connection = new SQLiteConnection(string.Format("Data Source={0};Version=3;", Directory.GetFiles(folder, "*.db").Single())))
            {
                connection.Open();
                Assert.Equal("J30", new SQLiteCommand("select o_projectname from SQLSelect", connection).ExecuteScalar());
            }

            using (SQLiteConnection datasource = new SQLiteConnection(string.Format("Data Source={0};Version=3;", Path.Combine(m_module.Folder, "datasources", "tests.db"))))
            {
                datasource.Open();
                // Adds a second user straight into the datasource's SQLite file. The password is
                // stored as the hex SHA-256 of its UTF-8 bytes, and the login below is expected to
                // accept it.
                SQLiteCommand insert = new SQLiteCommand("insert into dms_user (o_username, o_passwd) values ('reader', @p)", datasource);
                insert.Parameters.AddWithValue("@p", Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("pw"))));
                insert.ExecuteNonQuery();
            }
            try
            {
                Assert.True((bool)m_module.Run("New-PWLogin tests reader (ConvertTo-SecureString pw -AsPlainText -Force)").Single().BaseObject);
                // Logged in as this user, the same kind of query is expected to give no output.
                Assert.Empty(m_module.Run("Select-PWSQLDataTableToSQLite 'select o_projectno from dms_proj'"));
            }
            finally
            {
                // Restores the admin session for the rest of the collection, even if an assertion
                // above failed.
                m_module.Run("Undo-PWLogin");
                Assert.True(m_module.Login(ModuleFixture.Password));
            }
        }
    }
}
