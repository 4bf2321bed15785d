/*
 * Builds rich projects on the shared datasource and checks their properties, copied template
 * content, resources and the folder-tree reports. The first test sets up a project type, a
 * document environment whose client column defaults from the project property Client, and a
 * template folder. It then creates a project from that template and moves property values through
 * updates, a DataTable import, propagation to sub-projects and propagation to documents. The
 * second test fills two folders with documents of known sizes, quantities and workflow states,
 * then checks the counts, sums and spreadsheet rows the reports give.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Xunit;
using W = global::PWWrapper.PWWrapper;

namespace DALVERIO.Tests
{
    /// <summary>Rich projects and project / folder-tree reports.</summary>
    [Collection("Module")]
    public class RichProjectTests
    {
        private readonly ModuleFixture m_module;

        public RichProjectTests(ModuleFixture module)
        {
            m_module = module;
        }

        /// <summary>A project type (a class with the project-type qualifier) made through the object-store API, as the archive import makes them.</summary>
        internal static void NewProjectType(string name, params string[] properties)
        {
            // Returns at once when a class with this name already has an id, so a second call with
            // the same name does nothing.
            if (W.GetClassIdFromClassName(name) > 0)
                return;
            // The new class is made as a child of PWProject. Each && chain stops at the first call
            // that fails, and Assert.True reports it.
            IntPtr parent = W.aaOApi_FindClassPtrByName("PWProject"), cls = IntPtr.Zero;
            Assert.True(W.aaOApi_NewClass(parent, ref cls) && W.aaOApi_SetClassName(name, cls));
            foreach (string property in properties)
            {
                IntPtr attribute = IntPtr.Zero;
                int visibility = 0, type = 1, length = 255, flags = 0;
                // An attribute already in the store is reused. Otherwise it is created, named,
                // given its common and database properties, and saved before it is added to the
                // class.
                if (!W.aaOApi_FindAttributeByName(ref attribute, property))
                    Assert.True(W.aaOApi_CreateAttribute(IntPtr.Zero, ref attribute) && W.aaOApi_SetAttributeName(attribute, property)
                        && W.aaOApi_SetAttributeCmnProps(attribute, property, ref visibility, ref type, ref length) && W.aaOApi_SetAttributeDbProps(attribute, ref flags, property)
                        && W.aaOApi_SaveAttribute(ref attribute));
                Assert.True(W.aaOApi_AddClassAttribute(attribute, 0, -1, cls));
            }
            int parentId = 1, key = 0, logClass = 0, qualifierFlags = 0;
            // The class keeps its values in <name>_props with the sequence <name>_seq. After the
            // qualifier is added, the class is saved, added under PWProject in the hierarchy and
            // synced to the database, in that order.
            Assert.True(W.aaOApi_SetClassProps(cls, name, ref parentId, ref key, ref logClass, name + "_props", name + "_seq", null, 0));
            Assert.True(W.aaOApi_AddClassQualifier(cls, W.aaOApi_GetQualifierId(W.aaOApi_FindQualifierPtrByName("AAQUAL_PROJECTTYPE")), ref qualifierFlags));
            Assert.True(W.aaOApi_SaveClass(ref cls) && W.aaOApi_HrchyAddClass(cls, parent, 1) && W.aaOApi_ClassSyncDataBase(cls, 1));
        }

        private Dictionary<string, string> Properties(string folderPath)
        {
            // Returns the ProjectProperties dictionary of the single folder at the path, keyed by
            // property name.
            return (Dictionary<string, string>)m_module.Run("(Get-PWFolders -FolderPath '{0}' -JustOne -Slow).ProjectProperties", folderPath).Single().BaseObject;
        }

        [Fact]
        public void RichProjectsAndTheirProperties()
        {
            string files = Directory.CreateDirectory(Path.Combine(m_module.Folder, "J5Files")).FullName;
            File.WriteAllText(Path.Combine(files, "plan.txt"), "plan");
            m_module.Run("New-PWStorageArea J5S localhost '{0}'", Path.Combine(m_module.Folder, "J5S"));
            NewProjectType("Job", "Client", "Budget");
            // The environment table has o_projectno, o_itemno and a_attrno columns, plus one
            // client column that receives the project value.
            W.aaApi_ExecuteSqlStatement("create table j5attrs (o_projectno integer, o_itemno integer, a_attrno integer, client varchar(40))");
            int environment = 0, table = 0, idColumn = 0;
            Assert.True(W.CreateEnv(ref environment, "j5attrs", "J5Attrs", "project values on documents"));
            m_module.Run(@"New-PWFolder 'J5\Templates\JobTemplate\Drawings' J5S -Environment J5Attrs; New-PWDocument -FolderPath 'J5\Templates\JobTemplate\Drawings' -FilePath '{0}'", Path.Combine(files, "plan.txt"));
            int folder = (int)m_module.Run(@"(Get-PWFolders -FolderPath 'J5\Templates\JobTemplate\Drawings' -JustOne).ProjectID").Single().BaseObject;
            // Looks up the environment and table ids of the template's Drawings folder, so the
            // default below lands on that environment's client column.
            Assert.True(W.aaApi_GetEnvTableInfoByProject(folder, ref environment, ref table, ref idColumn));
            // The default is a variable expression naming project property Client, which is how
            // the document later gets Acme. If the client column isn't found as an int, column 0
            // is passed.
            Assert.True(W.CreateEnvAttrDef(environment, table, W.GetAttributeColumnNamesFromEnvironment(environment)["client"] is int column ? column : 0, 0,
                (int)W.AttributeDefaultValueTypes.Variable, "$PROJECT#Client$", 40, "", 0, 0, ""));
            // Run passes its text through string.Format, so the hashtable's braces are doubled.
            m_module.Run(@"New-PWRichProject -InputFolder (Get-PWFolders -FolderPath 'J5\Templates\JobTemplate' -JustOne) -UpgradeIfExists -ProjectType Job -ProjectProperties @{{Client='template'}}");
            // Custom numeric setting 144 is set to J5\Templates before a project is made from
            // JobTemplate, as in the template listing of the folder tests.
            m_module.Run(@"Set-PWCustomNumericSetting 144 (Get-PWFolders -FolderPath 'J5\Templates' -JustOne).ProjectID");

            PSObject project = m_module.Run(@"New-PWRichProject -NewFolderPath 'J5\Jobs\J-1' -TemplateName JobTemplate -StorageArea J5S -ProjectType Job -ProjectProperties @{{Client='Acme'}}").Single();
            Assert.Equal(@"J5\Jobs\J-1", project.Properties["FullPath"].Value);
            Assert.True((bool)project.Properties["IsRichProject"].Value);
            // The template's plan.txt is expected to be copied into the new project.
            Assert.Equal("plan.txt", m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J5\Jobs\J-1'").Single().Properties["Name"].Value);
            Assert.Equal(new[] { @"J5\Jobs\J-1" }, m_module.Run(@"Get-PWRichProjects -FolderPath 'J5\Jobs'").Select(p => (string)p.Properties["FullPath"].Value));

            m_module.Run(@"Update-PWRichProjectProperties -FolderPath 'J5\Jobs\J-1' -ProjectProperties @{{Budget='2500'}}");
            // Updating Budget keeps the Client given at creation.
            Assert.Equal("Acme", Properties(@"J5\Jobs\J-1")["Client"]);
            Assert.Equal("2500", Properties(@"J5\Jobs\J-1")["Budget"]);
            Assert.Equal(new[] { @"J5\Jobs\J-1" }, m_module.Run(@"Get-PWRichProjectStateCount -FolderPath 'J5\Jobs'").Select(p => (string)p.Properties["TopLevelFolderPath"].Value).Distinct());

            // The table is named after the project type Job. Each row names an existing folder in
            // ExistingProjectPath and gives it a new Budget. J-2 is made as a plain folder first,
            // and the import gives it a Budget too.
            DataTable rows = new DataTable("Job");
            rows.Columns.Add("ExistingProjectPath");
            rows.Columns.Add("Budget");
            rows.Rows.Add(@"J5\Jobs\J-1", "3000");
            rows.Rows.Add(@"J5\Jobs\J-2", "400");
            m_module.Run(@"New-PWFolder 'J5\Jobs\J-2' J5S");
            m_module.SetVariable("rows", new[] { rows });
            m_module.Run("Update-PWRichProjectsFromDataTables -Data $rows");
            Assert.Equal("3000", Properties(@"J5\Jobs\J-1")["Budget"]);
            Assert.Equal("400", Properties(@"J5\Jobs\J-2")["Budget"]);

            // Drawings under J-1 becomes a rich project with no properties, so its Client can only
            // come from the propagation to sub-projects that follows.
            m_module.Run(@"New-PWRichProject -InputFolder (Get-PWFolders -FolderPath 'J5\Jobs\J-1\Drawings' -JustOne) -UpgradeIfExists -ProjectType Job");
            m_module.Run(@"Update-PWPropagateProjectPropertiesToSubProjects -InputFolders (Get-PWRichProjects -FolderPath 'J5\Jobs\J-1')");
            Assert.Equal("Acme", Properties(@"J5\Jobs\J-1\Drawings")["Client"]);

            // This propagation fills document attributes: plan.txt's client value comes from the
            // $PROJECT#Client$ default set on the environment above.
            m_module.Run(@"Update-PWPropagateProjectProperties -FolderPath 'J5\Jobs\J-1'");
            Assert.Equal("Acme", m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J5\Jobs\J-1' -GetAttributes").Single().Properties["Attributes"].Value is List<SortedList<string, string>> rowsOfDocument ? rowsOfDocument.Single()["client"] : null);

            // J-2, which got properties from the table import, is converted back and must no
            // longer be listed as a rich project.
            m_module.Run(@"Convert-PWRichProjectToFolder 'J5\Jobs\J-2'");
            Assert.DoesNotContain(@"J5\Jobs\J-2", m_module.Run(@"Get-PWRichProjects -FolderPath 'J5\Jobs'").Select(p => (string)p.Properties["FullPath"].Value));

            m_module.Run(@"Set-PWRichProjectResource -FolderPath 'J5\Jobs\J-1' -ResourceType storagearea -ResourceMemberName J5S");
            // Joins project resources to storage areas to find the row the first call added for
            // J5S.
            DataTable resources = W.CreateDataTableFromSQLSelect("select o_resid from dms_projres r join dms_stor s on s.o_storno = r.o_resid where s.o_storname = 'J5S'", "Resources");
            Assert.Single(resources.Rows);
            // An unknown area name is expected not to leave a resource row with id -1.
            m_module.Run(@"Set-PWRichProjectResource -FolderPath 'J5\Jobs\J-1' -ResourceType storagearea -ResourceMemberName NoSuchArea");
            Assert.Empty(W.CreateDataTableFromSQLSelect("select o_resid from dms_projres where o_resid = -1", "Resources").Rows);
        }
    
        [Fact]
        public void FolderTreeAndRichProjectReports()
        {
            string files = Directory.CreateDirectory(Path.Combine(m_module.Folder, "J6Files")).FullName;
            m_module.Run("New-PWStorageArea J6S localhost '{0}'", Path.Combine(m_module.Folder, "J6S"));
            W.aaApi_ExecuteSqlStatement("create table j6attrs (o_projectno integer, o_itemno integer, a_attrno integer, qty varchar(20))");
            int environment = 0;
            Assert.True(W.CreateEnv(ref environment, "j6attrs", "J6Attrs", "report attributes"));
            m_module.Run("New-PWWorkflow J6Flow; New-PWState J6Draft; New-PWState J6Issued; Add-PWWorkflowState J6Flow J6Draft; Add-PWWorkflowState J6Flow J6Issued");
            m_module.Run(@"New-PWFolder 'J6\Draft' J6S -Environment J6Attrs; New-PWFolder 'J6\Issued' J6S -Environment J6Attrs");
            // Three documents of 10, 20 and 30 bytes carry qty 4, 8 and 30. The first two go to
            // Draft, the third to Issued.
            int[] quantities = { 4, 8, 30 };
            string[] folders = { "Draft", "Draft", "Issued" };
            for (int i = 0; i < 3; i++)
            {
                string file = Path.Combine(files, "d" + i + ".txt");
                File.WriteAllText(file, new string('x', 10 * (i + 1)));
                m_module.Run(@"New-PWDocument -FolderPath 'J6\{0}' -FilePath '{1}' | Out-Null", folders[i], file);
                m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J6\{0}' -DocumentName d{1}.txt | Update-PWDocumentAttributes -Attributes @{{qty='{2}'}}", folders[i], i, quantities[i]);
            }
            m_module.Run(@"Set-PWWorkflowByFolderPath 'J6\Draft' J6Flow -State J6Draft; Set-PWWorkflowByFolderPath 'J6\Issued' J6Flow -State J6Issued");

            // Over the whole J6 tree the expected values are 3 documents, a sum of 4 + 8 + 30 =
            // 42, and an average of 42 / 3 = 14.
            PSObject scalar = m_module.Run("Get-PWFolders -FolderPath J6 -JustOne | Get-PWFolderTreeScalar -DocumentAttributeName qty").Single();
            Assert.Equal(3, scalar.Properties["NumberOfContainedDocuments"].Value);
            Assert.Equal(42.0, scalar.Properties["Summation"].Value);
            Assert.Equal(14.0, scalar.Properties["Average"].Value);

            PSObject[] states = m_module.Run("Get-PWFolders -FolderPath J6 -JustOne | Get-PWFolderTreeDocumentStateCount").ToArray();
            // Draft's state holds two documents and Issued's state holds one, from the workflow
            // states set on each folder.
            Assert.Equal(new[] { "J6Draft:2", "J6Issued:1" }, states.Select(r => r.Properties["StateName"].Value + ":" + r.Properties["NumberOfDocumentsInState"].Value).OrderBy(x => x));

            // 10 + 20 + 30 = 60 bytes over the tree.
            Assert.Equal(60L, m_module.Run("Get-PWFolders -FolderPath J6 -JustOne | Get-PWFolderTreeDocumentSize").Single().Properties["SumOfDocumentSizes"].Value);

            string report = Path.Combine(files, "sizes.xlsx");
            m_module.Run("Get-PWFolders -FolderPath J6 -JustOne | Get-PWFolderTreeDocumentSize -OutputFileName '{0}'", report);
            DataRow row = XLSXDataSetTools.DataSetFromXSLX(report).Tables[0].Rows[0];
            Assert.Equal("60", row["DocumentsFileSize"]);
            Assert.Equal("3", row["DocumentCount"]);
            // Two folders piped in give one spreadsheet row each, where the single folder above
            // gave one row of 60 bytes and 3 documents.
            m_module.Run(@"'J6\Draft', 'J6\Issued' | ForEach-Object {{ Get-PWFolders -FolderPath $_ -JustOne }} | Get-PWFolderTreeDocumentSize -OutputFileName '{0}'", report);
            Assert.Equal(2, XLSXDataSetTools.DataSetFromXSLX(report).Tables[0].Rows.Count);
        }
    }
}
