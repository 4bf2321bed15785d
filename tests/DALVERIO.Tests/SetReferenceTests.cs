/*
 * Checks the flat set and reference cmdlets on documents made by Setup in new folders. FlatSet
 * builds a set through the cmdlets, changes its members, then deletes it and reads the tables to
 * see that no member rows are left. References has no cmdlet to build links, so it inserts set
 * rows of type 2 by SQL. It then checks the reference search, two spreadsheet reports and the
 * storage path listing against those links. Column and Sql turn results into sorted strings or
 * tables for the asserts.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>Flat sets and references.</summary>
    [Collection("Module")]
    public class SetReferenceTests
    {
        private readonly ModuleFixture m_module;

        public SetReferenceTests(ModuleFixture module)
        {
            m_module = module;
        }

        /// <summary>A storage area, folders under a top folder, and a document made from a new file in each folder named.</summary>
        private void Setup(string top, string[] folders, params string[] documents)
        {
            // The storage area and file folder are named after the top folder, so each test gets
            // its own.
            m_module.Run("New-PWStorageArea {0}S localhost '{1}'", top, Path.Combine(m_module.Folder, top + "S"));
            string files = Directory.CreateDirectory(Path.Combine(m_module.Folder, top + "Files")).FullName;
            // Distinct is needed because a folder may be named more than once to hold several
            // documents.
            foreach (string folder in folders.Distinct())
                m_module.Run(@"New-PWFolder '{0}\{1}' {0}S", top, folder);
            // Document i goes into folders[i % folders.Length]. With M, R, R, master.dgn goes to M
            // and ref1 and ref2 to R.
            for (int i = 0; i < documents.Length; i++)
            {
                // Each file holds its own name as content, so every file has something to store.
                File.WriteAllText(Path.Combine(files, documents[i]), documents[i]);
                m_module.Run(@"New-PWDocument -FolderPath '{0}\{1}' -FilePath '{2}'", top, folders[i % folders.Length], Path.Combine(files, documents[i]));
            }
        }

        private static string[] Column(PSObject[] rows, string name)
        {
            // The values are sorted as strings, so asserts can list them in order whatever the
            // cmdlet returns.
            return rows.Select(r => r.Properties[name].Value.ToString()).OrderBy(v => v).ToArray();
        }

        private static DataTable Sql(string sql)
        {
            return global::PWWrapper.PWWrapper.CreateDataTableFromSQLSelect(sql, "sql");
        }

        [Fact]
        public void FlatSet()
        {
            // With one folder, all three documents land in J17\A.
            Setup("J17", new[] { "A" }, "a.txt", "b.txt", "c.txt");
            // The set is created with a.txt as its first member and reports true.
            Assert.True((bool)m_module.Run(@"New-PWDocumentFlatSet -FolderPath 'J17\A' -SetName Set1 -SetDescription 'three files' -SetMemberName a.txt -SetMemberPath 'J17\A'").Single().BaseObject);
            m_module.Run(@"Add-PWDocumentFlatSetMember -FolderPath 'J17\A' -SetName Set1 -SetMemberName b.txt -SetMemberPath 'J17\A'; " +
                @"Add-PWDocumentFlatSetMember -FolderPath 'J17\A' -SetName Set1 -SetMemberName c.txt -SetMemberPath 'J17\A'");
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Column(m_module.Run(@"Get-PWDocumentFlatSetMembers 'J17\A' Set1").ToArray(), "MemberName"));

            // Removing b.txt leaves the set and its other members in place.
            Assert.True((bool)m_module.Run(@"Remove-PWDocumentFlatSetMember 'J17\A' Set1 b.txt").Single().BaseObject);
            Assert.Equal(new[] { "a.txt", "c.txt" }, Column(m_module.Run(@"Get-PWDocumentFlatSetMembers 'J17\A' Set1").ToArray(), "MemberName"));
            // The set can also be found from one of its members.
            Assert.Equal(new[] { "Set1" }, Column(m_module.Run(@"Get-PWDocumentFlatSetByDocument 'J17\A' c.txt").ToArray(), "SetDocumentName"));
            Assert.Equal(new[] { "Set1" }, Column(m_module.Run(@"Get-PWDocumentFlatSet 'J17\A'").ToArray(), "SetDocumentName"));

            Assert.True((bool)m_module.Run(@"Remove-PWDocumentFlatSet 'J17\A' Set1").Single().BaseObject);
            // Deleting the set removes the member rows of a.txt and c.txt.
            Assert.Empty(Sql("select * from dms_setm s join dms_doc d on d.o_itemno = s.o_childno where d.o_itemname in ('a.txt', 'c.txt')").Rows);
            // o_settype is 0 for all three documents afterwards. The zeros are written as 0L
            // because the column comes back as Int64.
            Assert.Equal(new object[] { "a.txt", 0L, "b.txt", 0L, "c.txt", 0L },
                Sql(@"select o_itemname, o_settype from dms_doc d join dms_proj p on p.o_projectno = d.o_projectno where p.o_projectname = 'A' order by o_itemname").Rows
                    .Cast<DataRow>().SelectMany(r => r.ItemArray).ToArray());
        }

        [Fact]
        public void References()
        {
            Setup("J18", new[] { "M", "R", "R" }, "master.dgn", "ref1.dgn", "ref2.dgn");
            // The cross join with the filter yields two rows, master.dgn to ref1.dgn and
            // master.dgn to ref2.dgn.
            global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement("insert into dms_setm (o_settype, o_parentprojno, o_parentno, o_pdocguid, o_childprojno, o_childno, o_cdocguid) " +
                "select 2, m.o_projectno, m.o_itemno, m.o_docguid, r.o_projectno, r.o_itemno, r.o_docguid from dms_doc m, dms_doc r " +
                "where m.o_itemname = 'master.dgn' and r.o_itemname in ('ref1.dgn', 'ref2.dgn')");
            string documents = Path.Combine(m_module.Folder, "J18documents.xlsx"), folder = Path.Combine(m_module.Folder, "J18folder.xlsx");
            string listing = Path.Combine(m_module.Folder, "J18.bprc");

            // Only the references of the piped master are returned.
            Assert.Equal(new[] { "ref1.dgn", "ref2.dgn" }, Column(m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J18\M' | Get-PWReferenceFiles").ToArray(), "Name"));
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J18\M' | Get-PWReferenceReportForDocuments -OutputFilePath '{0}'", documents);
            m_module.Run(@"Get-PWReferenceReportForFolder -FolderPath J18 -OutputFilePath '{0}'", folder);
            // The document report and the folder report both hold the same two reference rows, in
            // this order.
            foreach (string report in new[] { documents, folder })
                Assert.Equal(new object[] { @"J18\M", "master.dgn", @"J18\R", "ref1.dgn", @"J18\M", "master.dgn", @"J18\R", "ref2.dgn" },
                    XLSXDataSetTools.DataSetFromXSLX(report).Tables["References"].Rows.Cast<DataRow>()
                        .SelectMany(r => new[] { r["ParentFolder"], r["ParentFileNameBare"], r["ReferenceFolder"], r["ReferenceFileNameBare"] }).ToArray());

            // The listing holds one SOURCE line for the master and one for each reference, master
            // first.
            m_module.Run(@"Get-PWReferenceFileStoragePathListing -FolderPath 'J18\M' -OutputFileName '{0}'", listing);
            string[] sources = File.ReadAllLines(listing).Where(l => l.StartsWith("[SOURCE=")).ToArray();
            Assert.Equal(3, sources.Length);
            Assert.EndsWith(Path.Combine("M", "master.dgn") + "]", sources[0]);
            Assert.EndsWith(Path.Combine("R", "ref1.dgn") + "]", sources[1]);
            Assert.EndsWith(Path.Combine("R", "ref2.dgn") + "]", sources[2]);

            // A master whose references all share its folder is listed on its own.
            global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement("insert into dms_setm (o_settype, o_parentprojno, o_parentno, o_pdocguid, o_childprojno, o_childno, o_cdocguid) " +
                "select 2, m.o_projectno, m.o_itemno, m.o_docguid, r.o_projectno, r.o_itemno, r.o_docguid from dms_doc m, dms_doc r where m.o_itemname = 'ref1.dgn' and r.o_itemname = 'ref2.dgn'");
            // Now ref1.dgn in R refers to ref2.dgn, which is in the same folder.
            m_module.Run(@"Get-PWReferenceFileStoragePathListing -FolderPath 'J18\R' -OutputFileName '{0}'", listing);
            // Assert.Single checks that only ref1.dgn is listed.
            Assert.EndsWith(Path.Combine("R", "ref1.dgn") + "]", Assert.Single(File.ReadAllLines(listing), l => l.StartsWith("[SOURCE=")));
        }
    }
}
