/*
 * Exercises the module's PowerShell cmdlets for folder environments, workflows, states,
 * environment attributes, file type associations and picklists, then checks the results both in
 * cmdlet output and by reading the datasource's SQLite store directly. Helpers create attribute
 * tables and environments through the datasource's own native functions, so the cmdlets meet
 * objects they did not make themselves. Each test works under its own name prefix (J7, J8, J9,
 * J10), and listings are filtered by that prefix where other tests' objects may also appear.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Runtime.InteropServices;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>Folder environments, workflows and views; workflows and states; environments; picklists.</summary>
    [Collection("Module")]
    public class WorkflowEnvironmentTests
    {
        /// <summary>
        /// Injected through the "Module" collection, so every test class in that collection shares
        /// this one instance, and rows written by one test stay in the store for the tests that run
        /// after it.
        /// </summary>
        private readonly ModuleFixture m_module;

        public WorkflowEnvironmentTests(ModuleFixture module)
        {
            m_module = module;
        }

        // The datasource's own creation functions, bound as the module's Import.cs binds them.
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        private static extern bool aaApi_CreateEnv(ref int environmentId, int type, string tableName, string tableDescription, string name, string description, int flags, int attrRecId);

        /// <summary>
        /// Sequential layout with Unicode strings makes this marshal field by field to the native
        /// attribute definition, so field order and types must match what aaApi_CreateEnvAttrDef
        /// reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct AttributeDefinition
        {
            public uint ulFlags;
            public int lEnvironmentId, lTableId, lColumnId, lCtlType;
            public string lpctstrEditFont;
            public int lEditFontHeight, lFieldFlags, lDefaultType;
            public string lpctstrDefValue;
            public int lFieldLength;
            public string lpctstrFldFormat;
            public int lFieldAccess, lValListType;
            public string lpctstrValListSource, lpctstrExtra1, lpctstrExtra2, lpctstrExtra3, lpctstrExtra4, lpctstrExtra5;
            public uint ulVerifyFlags;
        }

        /// <summary>
        /// The struct is passed by reference with [In], so the native side reads the definition,
        /// and changes it makes are not copied back into the managed struct.
        /// </summary>
        [DllImport("dmscli.dll", CharSet = CharSet.Unicode)]
        private static extern bool aaApi_CreateEnvAttrDef([In] ref AttributeDefinition definition);

        /// <summary>Runs SQL on the datasource's store; a select gives its rows.</summary>
        private DataTable Sql(string sql)
        {
            // A new connection is opened on each call, to the file named after the fixture's
            // datasource in its datasources folder; the using block closes it before the next step
            // runs.
            using (SQLiteConnection datasource = new SQLiteConnection(string.Format("Data Source={0};Version=3;", Path.Combine(m_module.Folder, "datasources", ModuleFixture.Datasource + ".db"))))
            {
                datasource.Open();
                DataTable table = new DataTable();
                // Fill runs any statement, so DDL and inserts come back as a table with no rows;
                // several statements separated by semicolons run in one call, which the tests rely
                // on.
                new SQLiteDataAdapter(sql, datasource).Fill(table);
                return table;
            }
        }

        /// <summary>An environment on a new attribute table with the given columns; returns its id.</summary>
        private int NewEnvironment(string name, string columns)
        {
            // The table is created in the store first and then passed by name to aaApi_CreateEnv;
            // for example NewEnvironment("J7Env", "title varchar(40)") creates J7Env_table (title
            // varchar(40)).
            Sql(string.Format("create table {0}_table ({1})", name, columns));
            int id = 0;
            // The new id comes back through the ref parameter, and a false return fails the test
            // here.
            Assert.True(aaApi_CreateEnv(ref id, 1, name + "_table", name + "_table", name, name + " documents", 0, 0));
            return id;
        }

        private PSObject Folder(string path)
        {
            // Single throws unless the cmdlet returns exactly one object, so a missing or
            // duplicated path fails at this point.
            return m_module.Run("Get-PWFolders -FolderPath '{0}' -JustOne -Slow", path).Single();
        }

        [Fact]
        public void FolderEnvironmentWorkflowAndView()
        {
            m_module.Run(@"New-PWStorageArea J7Store localhost '{0}'; New-PWFolder 'J7\Sub' J7Store", Path.Combine(m_module.Folder, "J7Store"));
            NewEnvironment("J7Env", "title varchar(40)");
            m_module.Run("New-PWWorkflow J7Flow; New-PWState J7Draft; New-PWState J7Done; Add-PWWorkflowState J7Flow J7Draft; Add-PWWorkflowState J7Flow J7Done");
            int folder = (int)Folder(@"J7\Sub").Properties["ProjectID"].Value;
            // The document and a view row are inserted straight into the store; view 70 is the
            // number checked later in dms_dview.
            Sql(string.Format("insert into dms_doc (o_projectno, o_itemname, o_docguid) values ({0}, 'plan', 'a1'); " +
                "insert into dms_view (o_viewno, o_viewtype, o_name) values (70, '2073fbc1-2fbf-496f-9de0-015ab4010e94', 'J7View')", folder));

            // All three setters receive the same piped folder object $f; the workflow setter is
            // also expected to move the folder's document to state J7Done.
            m_module.Run(@"$f = Get-PWFolders -FolderPath 'J7\Sub' -JustOne; $f | Set-PWFolderEnvironment -NewEnvironment J7Env; " +
                "$f | Set-PWFolderWorkflow -NewWorkflow J7Flow -NewState J7Done; $f | Set-PWFolderView -View J7View");
            Assert.Empty(m_module.Errors);
            PSObject set = Folder(@"J7\Sub");
            Assert.Equal("J7Env", set.Properties["Environment"].Value);
            Assert.Equal("J7Flow", set.Properties["Workflow"].Value);
            // The join on o_stateno turns the document's state number into its name, so the test
            // checks both workflow and state of 'plan'.
            DataRow document = Sql("select d.o_workflowno, s.o_statename from dms_doc d join dms_state s on s.o_stateno = d.o_stateno where o_itemname = 'plan'").Rows[0];
            Assert.Equal(set.Properties["WorkflowID"].Value, Convert.ToInt32(document[0]));
            Assert.Equal("J7Done", document[1]);
            // The view is recorded for the folder under user number 0; SQLite hands back integer
            // columns as Int64, hence 70L.
            Assert.Equal(70L, Sql(string.Format("select o_viewno from dms_dview where o_projectno = {0} and o_userno = 0", folder)).Rows[0][0]);

            m_module.Run(@"$f = Get-PWFolders -FolderPath 'J7\Sub' -JustOne; $f | Clear-PWFolderEnvironment; $f | Clear-PWFolderWorkflow");
            PSObject cleared = Folder(@"J7\Sub");
            Assert.Equal(0, cleared.Properties["EnvironmentID"].Value);
            Assert.Equal(0, cleared.Properties["WorkflowID"].Value);
            // Both numbers are checked in one query through their sum, expected to be 0L.
            Assert.Equal(0L, Sql("select o_workflowno + o_stateno from dms_doc where o_itemname = 'plan'").Rows[0][0]);

            // Every folder the J7 listing returns is piped into the setter, then cleared by path
            // with -SubFolders; Assert.All then requires EnvironmentID 0 on each folder that the
            // same listing returns.
            m_module.Run(@"Get-PWFolders -FolderPath J7 -Slow | Set-PWFolderEnvironment -NewEnvironment J7Env; Clear-PWEnvironmentByFolderPath J7 -SubFolders");
            Assert.All(m_module.Run("Get-PWFolders -FolderPath J7 -Slow"), f => Assert.Equal(0, f.Properties["EnvironmentID"].Value));
        }

        /// <summary>A folder whose environment holds link data of its own keeps that environment.</summary>
        [Fact]
        public void FolderWithLinkDataKeepsItsEnvironment()
        {
            m_module.Run(@"New-PWStorageArea J7LStore localhost '{0}'; New-PWFolder J7Linked J7LStore", Path.Combine(m_module.Folder, "J7LStore"));
            NewEnvironment("J7Old", "title varchar(40)");
            NewEnvironment("J7New", "title varchar(40)");
            m_module.Run("Get-PWFolders -FolderPath J7Linked -JustOne | Set-PWFolderEnvironment -NewEnvironment J7Old");
            // A row keyed to the folder's project number with o_itemno 0 goes into J7Old_table; it
            // is the folder's own link data that the summary refers to.
            Sql(string.Format("insert into J7Old_table (o_projectno, o_itemno, a_attrno, title) values ({0}, 0, 1, 'folder data')", Folder("J7Linked").Properties["ProjectID"].Value));

            m_module.Run("Get-PWFolders -FolderPath J7Linked -JustOne | Set-PWFolderEnvironment -NewEnvironment J7New; Clear-PWEnvironmentByFolderPath J7Linked");
            // Neither the switch to J7New nor the clear may move the folder off J7Old while that
            // row exists.
            Assert.Equal("J7Old", Folder("J7Linked").Properties["Environment"].Value);
        }

        /// <summary>
        /// State names are kept in the order the cmdlet returns the links, so a test can compare
        /// the whole chain.
        /// </summary>
        private string[] Chain(string workflow)
        {
            return m_module.Run("Get-PWWorkflowStateLinks {0}", workflow).Select(s => (string)s.Properties["Name"].Value).ToArray();
        }

        [Fact]
        public void WorkflowsAndStates()
        {
            PSObject workflow = m_module.Run("New-PWWorkflow J8Flow 'review flow'").Single();
            Assert.Equal("review flow", workflow.Properties["Description"].Value);
            // All three New-PWState results come back in one pipeline, and First() takes the
            // output of the first one.
            Assert.Equal("J8Draft", m_module.Run("New-PWState J8Draft; New-PWState J8Review; New-PWState J8Issued").First().Properties["Name"].Value);
            // J8Review is added last but with -PreviousStateName J8Draft, so it lands between
            // J8Draft and J8Issued, as the next assertion checks.
            m_module.Run("Add-PWWorkflowState J8Flow J8Draft; Add-PWWorkflowState J8Flow J8Issued; Add-PWWorkflowState J8Flow J8Review -PreviousStateName J8Draft");
            Assert.Contains("J8Flow", m_module.Run("Get-PWWorkflows").Select(w => (string)w.Properties["Name"].Value));
            Assert.Equal(new[] { "J8Draft", "J8Review", "J8Issued" }, Chain("J8Flow"));

            // The lower-case name still matches J8Review, and the cmdlet returns the remaining
            // chain as a PWState array.
            Assert.Equal(new[] { "J8Draft", "J8Issued" }, ((PWState[])m_module.Run("Remove-PWWorkflowStateLinks J8Flow j8review").Single().BaseObject).Select(s => s.Name));
            Assert.True((bool)m_module.Run("Remove-PWState J8Review").Single().BaseObject);
            Assert.DoesNotContain("J8Review", m_module.Run("Get-PWStates").Select(s => (string)s.Properties["Name"].Value));
            // -NextStateName J8Issued puts J8Hold in front of J8Issued, in the place J8Review
            // left.
            m_module.Run("New-PWState J8Hold; Add-PWWorkflowState J8Flow J8Hold -NextStateName J8Issued");
            Assert.Equal(new[] { "J8Draft", "J8Hold", "J8Issued" }, Chain("J8Flow"));

            Assert.True((bool)m_module.Run("Remove-PWWorkflow J8Flow").Single().BaseObject);
            Assert.DoesNotContain("J8Flow", m_module.Run("Get-PWWorkflows").Select(w => (string)w.Properties["Name"].Value));
        }

        [Fact]
        public void Environments()
        {
            int env = NewEnvironment("J9Env", "title varchar(40), sheet int, code char(10)");
            // The table number comes from dms_env and the column number from dms_cols, so the
            // definition points at rows the store already holds.
            int table = Convert.ToInt32(Sql("select o_tabno from dms_env where o_envname = 'J9Env'").Rows[0][0]);
            // Field flags 3, access 2 and length 30 are the values the report later shows as Flags
            // "Required,Unique", ReadOnly "True" and Length 30.
            AttributeDefinition title = new AttributeDefinition { lEnvironmentId = env, lTableId = table, lFieldFlags = 3, lFieldAccess = 2, lFieldLength = 30,
                lColumnId = Convert.ToInt32(Sql("select o_colno from dms_cols where o_colname = 'title'").Rows[0][0]) };
            Assert.True(aaApi_CreateEnvAttrDef(ref title));

            // Get-PWEnvironments yields one enumerable object, so it is cast as a whole and then
            // searched by name.
            Environment listed = ((System.Collections.IEnumerable)m_module.Run("Get-PWEnvironments").Single().BaseObject).Cast<Environment>().Single(e => e.Name == "J9Env");
            Assert.Equal("J9Env_table", listed.TableName);
            // a_attrno is listed first even though NewEnvironment did not name it; the later
            // insert also writes to that column.
            Assert.Equal(new[] { "a_attrno", "title", "sheet", "code" }, listed.AttributeNames);
            // The lower-case name still matches J9Env; the report comes back as two tables, the
            // environment rows and then its attribute rows.
            DataTable[] report = m_module.Run("New-PWEnvironmentsReport -Environment j9env").Select(t => (DataTable)t.BaseObject).ToArray();
            Assert.Equal("J9Env_table", report[0].Rows.Cast<DataRow>().Single()["TableName"]);
            // An empty filter sorted by ColumnName gives code, sheet, title, so attributes[2] is
            // title, the only column given a definition.
            DataRow[] attributes = report[1].Select("", "ColumnName");
            Assert.Equal(new[] { "code", "sheet", "title" }, attributes.Select(r => (string)r["ColumnName"]));
            Assert.Equal(new object[] { "Char", "Int", "VarChar" }, attributes.Select(r => r["DataType"]));
            Assert.Equal(new object[] { "Required,Unique", "True", 30 }, new[] { attributes[2]["Flags"], attributes[2]["ReadOnly"], attributes[2]["Length"] });

            Sql("insert into J9Env_table (o_projectno, o_itemno, a_attrno, code) values (1, 1, 1, 'C-1')");
            m_module.Run("Update-PWEnvironmentColumnName J9Env title doc_title; Update-PWEnvironmentColumnWidth J9Env doc_title 80; Update-PWEnvironmentCopyData J9Env code doc_title");
            Assert.Empty(m_module.Errors);
            // After the width change, the column's precision and the definition's field length
            // both read 80.
            Assert.Equal(new object[] { 162L, 80L, 80L }, Sql("select c.o_collen, c.o_precision, d.o_fldlength from dms_cols c join dms_eatd d on d.o_tabno = c.o_tabno and d.o_colno = c.o_colno " +
                "where c.o_colname = 'doc_title'").Rows[0].ItemArray);
            // The copy step moved code's 'C-1' into the renamed column of the existing row.
            Assert.Equal("C-1", Sql("select doc_title from J9Env_table").Rows[0][0]);
            // Last() takes the final output object; widening the int column sheet is expected to
            // return false.
            Assert.False((bool)m_module.Run("Update-PWEnvironmentColumnWidth J9Env sheet 80").Last().BaseObject);

            // With -DoNotProcessFiles the row for j9x is expected to hold application -2 and the
            // extension-to text \file-less\.
            Assert.True((bool)m_module.Run("Add-PWFileTypeAssocation 'Full Text' -ExtensionFrom j9x -DoNotProcessFiles").Single().BaseObject);
            Assert.Equal(new object[] { "4deaeff5-999f-44c8-a26e-b2e621304cb2", -2L, @"\file-less\" },
                Sql("select o_compguid, o_applno, o_extensionto from dms_ftypeassoc where o_extensionfrom = 'j9x'").Rows[0].ItemArray);
            Assert.True((bool)m_module.Run("Add-PWFileTypeAssocation Thumbnail '' j9p -DoNotProcessFiles").Single().BaseObject);
            m_module.Run("Add-PWFileTypeAssocation 'full text' -ExtensionFrom j9l -DoNotProcessFiles");
            // 'full text' in lower case resolves to the same component GUID as 'Full Text'.
            Assert.Equal("4deaeff5-999f-44c8-a26e-b2e621304cb2", Sql("select o_compguid from dms_ftypeassoc where o_extensionfrom = 'j9l'").Rows[0][0]);
        }

        [Fact]
        public void Picklists()
        {
            m_module.Run("Add-PWPicklist J10Colours red,green,blue; Add-PWPicklist J10Sizes S,M");
            // Only the J10 entries are compared, because picklists from other tests may share the
            // store.
            Assert.Equal(new[] { "J10Colours", "J10Sizes" }, m_module.Run("Get-PWPicklist").Select(p => (string)p.BaseObject).Where(p => p.StartsWith("J10")));
            // Items come back sorted, not in the order red,green,blue given.
            Assert.Equal(new[] { "blue", "green", "red" }, m_module.Run("Get-PWPicklistItems J10Colours").Select(p => (string)p.BaseObject));

            string file = Path.Combine(m_module.Folder, "picklists.xlsx");
            // The export happens before the removals, so the file still holds J10Colours and
            // J10Sizes with M.
            m_module.Run("Export-PWPicklist '{0}'; Remove-PWPicklist J10Colours; Remove-PWPicklistItem J10Sizes M", file);
            // For a missing picklist the cmdlet returns a single false rather than an empty list.
            Assert.False((bool)m_module.Run("Get-PWPicklistItems J10Colours").Single().BaseObject);
            Assert.Equal(new[] { "S" }, m_module.Run("Get-PWPicklistItems J10Sizes").Select(p => (string)p.BaseObject));

            // Naming J10Colours restores only that picklist; J10Sizes keeps just S although the
            // file holds M.
            m_module.Run("Import-PWPicklist '{0}' J10Colours", file);
            Assert.Equal(new[] { "blue", "green", "red" }, m_module.Run("Get-PWPicklistItems J10Colours").Select(p => (string)p.BaseObject));
            Assert.Equal(new[] { "S" }, m_module.Run("Get-PWPicklistItems J10Sizes").Select(p => (string)p.BaseObject));
        }
    }
}
