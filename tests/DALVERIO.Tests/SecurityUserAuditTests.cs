/*
 * Checks the module's folder security, access mask, access control export and import, user, group
 * and user list, and audit trail cmdlets against the datasource shared through ModuleFixture. Each
 * test seeds its own accounts and folders under a prefix (j19, j21, j22, j23) so that tests in the
 * "Module" collection don't meet each other's rows. Accounts writes users and a group straight
 * into the tables and creates two user lists through the API. Security reads a folder's entries
 * back as sorted, pipe-joined strings so that whole sets can be compared. Scripts go through
 * m_module.Run, which fills {0}-style arguments into them.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>Folder security, access masks, access control files, users and the audit trail.</summary>
    [Collection("Module")]
    public class SecurityUserAuditTests
    {
        /// <summary>
        /// The fixture is shared by the whole collection, so anything a test creates stays in the
        /// datasource for the tests after it.
        /// </summary>
        private readonly ModuleFixture m_module;

        /// <summary>
        /// xUnit hands in the collection's one fixture instance.
        /// </summary>
        public SecurityUserAuditTests(ModuleFixture module)
        {
            m_module = module;
        }

        /// <summary>Accounts that no cmdlet creates: Windows users of a domain, a group and user lists.</summary>
        private static void Accounts(string prefix)
        {
            // The rows go straight into the tables, with no API checks, and the prefix keeps the
            // names apart from other tests' accounts.
            Assert.True(global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement(string.Format("insert into dms_user (o_username, o_type, o_secprovider, o_email) values " +
                "('{0}ann', 'W', '{0}DOM', '{0}ann@example.com'), ('{0}bob', 'W', '{0}DOM', '{0}bob@example.com')", prefix)));
            Assert.True(global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement(string.Format("insert into dms_group (o_groupname, o_groupdesc) values ('{0}Team', 'team')", prefix)));
            // The ref target is reused by both create calls and never read afterwards; later code
            // finds the lists by name.
            int list = 0;
            Assert.True(global::PWWrapper.PWWrapper.aaApi_CreateUserList(ref list, 1, 0, prefix + "Old", "old list"));
            Assert.True(global::PWWrapper.PWWrapper.aaApi_CreateUserList(ref list, 1, 0, prefix + "New", "new list"));
        }

        /// <summary>
        /// Each row becomes Type|Name|SecurityType|mask|State|Inheriting_From. For example,
        /// "user|j19ann|folder|6||J19" is a folder entry with mask 6, no state, inherited from J19.
        /// The sort makes the comparison independent of row order.
        /// </summary>
        private string[] Security(string folder)
        {
            return m_module.Run("Get-PWFolders -FolderPath '{0}' -JustOne | Get-PWFolderSecurity", folder).Select(r => (DataRow)r.BaseObject)
                .Select(r => string.Join("|", r["Type"], r["Name"], r["SecurityType"], r["Access_Control_Settings"], r["State"], r["Inheriting_From"])).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void FolderSecurity()
        {
            // These are accounts for the j19 prefix only; UsersGroupsAndUserLists uses its own j22
            // set.
            Accounts("j19");
            m_module.Run(@"New-PWStorageArea J19S localhost '{0}'; New-PWFolder 'J19\Sub' J19S; New-PWFolder 'J19\Doc' J19S; New-PWFolder J19B J19S", Path.Combine(m_module.Folder, "J19S"));
            // Ann gets r,w folder rights on J19 and J19B, the team gets the Project Leader role on
            // J19, and the Old list gets r document rights there.
            m_module.Run(@"$f = Get-PWFolders -FolderPath J19 -JustOne; $f, (Get-PWFolders -FolderPath J19B -JustOne) | Update-PWFolderSecurity -MemberType user -MemberName j19ann -MemberAccess r,w -FolderSecurity; " +
                "$f | Update-PWFolderSecurity -MemberType group -MemberName j19Team -Role 'Project Leader'; $f | Update-PWFolderSecurity -MemberType ul -MemberName j19Old -MemberAccess r -DocumentSecurity");
            // Sub holds no entries of its own and shows all four inherited from J19. r,w appears
            // as 6, r as 4, and the role as 102 on folders and 382 on documents.
            Assert.Equal(new[] { @"group|j19Team|document|382||J19", @"group|j19Team|folder|102||J19", @"user|j19ann|folder|6||J19", @"userlist|j19Old|document|4||J19" },
                Security(@"J19\Sub"));
            // -InputFolder takes both folders at once and gives four rows for each, J19's first.
            Assert.Equal(new[] { "J19", "J19", "J19", "J19", @"J19\Sub", @"J19\Sub", @"J19\Sub", @"J19\Sub" }, m_module.Run(
                @"Get-PWFolderSecurity -InputFolder (Get-PWFolders -FolderPath J19 -JustOne), (Get-PWFolders -FolderPath 'J19\Sub' -JustOne)").Select(r => ((DataRow)r.BaseObject)["FullPath"]));
            // ItemType comes back cut to four characters, so "Doc " keeps its trailing space.
            Assert.Equal(new[] { "Doc |j19Old|userlist|4", "Doc |j19Team|group|382", "Proj|j19ann|user|6", "Proj|j19Team|group|102" },
                m_module.Run("Get-PWFolders -FolderPath J19 -JustOne | Get-PWRichProjectRoles").Select(r => string.Join("|", r.Properties["ItemType"].Value,
                    r.Properties["Name"].Value, r.Properties["Type"].Value, r.Properties["Role"].Value)).OrderBy(s => s).ToArray());
            // The group's access control items carry the same role masks, keyed by dcType.
            Assert.Equal(new[] { "Document|382", "Project|102" }, m_module.Run("Get-PWAccessControlItems Group j19Team").Select(r => (DataRow)r.BaseObject)
                .Select(r => r["dcType"] + "|" + r["dcMaskValue"]).OrderBy(s => s).ToArray());
            // J19B is top level, so its entry has an empty Inheriting_From.
            Assert.Equal(new[] { "user|j19ann|folder|6||" }, Security("J19B"));
            // Access "full" comes back as mask 65535. With -IncludeInheritance the inherited team
            // entry is kept on Doc, and the next two asserts see it with an empty Inheriting_From,
            // as a local entry.
            m_module.Run(@"Get-PWFolders -FolderPath 'J19\Doc' -JustOne | Update-PWFolderSecurity -MemberType user -MemberName j19bob -MemberAccess full -DocumentSecurity -IncludeInheritance");
            Assert.Contains("user|j19bob|document|65535||", Security(@"J19\Doc"));
            Assert.Contains("group|j19Team|document|382||", Security(@"J19\Doc"));
            // A second update for the same member replaces mask 6 with 4 instead of adding a row.
            m_module.Run("Get-PWFolders -FolderPath J19B -JustOne | Update-PWFolderSecurity -MemberType user -MemberName j19ann -MemberAccess r -FolderSecurity");
            Assert.Equal(new[] { "user|j19ann|folder|4||" }, Security("J19B"));
            // An unknown right, or neither rights nor a role, gives no entry.
            foreach (string access in new[] { "-MemberAccess r,rx", "" })
                Assert.False((bool)m_module.Run("Get-PWFolders -FolderPath J19B -JustOne | Update-PWFolderSecurity -MemberType user -MemberName j19bob -FolderSecurity " + access).Single().BaseObject);
            Assert.Equal(new[] { "user|j19ann|folder|4||" }, Security("J19B"));
            // A call that stops on a folder that is gone leaves no switch set for the next call.
            const string gone = "$g = Get-PWFolders -FolderPath J19B -JustOne; $g.FullPath = 'J19Gone'; try {{ $g | ";
            // If the failed call's -Role carried over, bob's entry from the second call would not
            // come back as plain mask 4.
            m_module.Run(gone + "Update-PWFolderSecurity -MemberType user -MemberName j19bob -Role 'Project Leader' -ErrorAction Stop }} catch {{}}; " +
                "Get-PWFolders -FolderPath J19B -JustOne | Update-PWFolderSecurity -MemberType user -MemberName j19bob -MemberAccess r -FolderSecurity");
            Assert.Equal(new[] { "user|j19ann|folder|4||", "user|j19bob|folder|4||" }, Security("J19B"));

            // Every entry of the old list is handed to the new one with its mask and kind kept,
            // here document mask 4.
            m_module.Run("Get-PWFolders -FolderPath J19 -JustOne | Update-PWFolderSecurityByUserListSwap -NewUserListName j19New -OldUserListName j19Old");
            Assert.Contains(@"userlist|j19New|document|4||", Security("J19"));
            Assert.DoesNotContain(Security("J19"), r => r.Contains("j19Old"));

            // The folder gets a two-state workflow and starts in J19Draft.
            m_module.Run("New-PWWorkflow J19Flow; New-PWState J19Draft; New-PWState J19Done; Add-PWWorkflowState J19Flow J19Draft; Add-PWWorkflowState J19Flow J19Done; " +
                "Get-PWFolders -FolderPath J19 -JustOne | Set-PWFolderWorkflow J19Flow J19Draft");
            // This entry is bound to the J19Done state and is what the workflow swap below acts
            // on.
            m_module.Run("Get-PWFolders -FolderPath J19 -JustOne | Update-PWFolderSecurity -MemberType ul -MemberName j19New -MemberAccess r -FolderSecurity -WorkFlowName J19Flow -StateName J19Done");
            // The swap runs in reverse, so j19New is replaced by j19Old.
            m_module.Run("Get-PWFolders -FolderPath J19 -JustOne | Update-PWFolderSecurityByUserListSwapWithWorkflow -NewUserListName j19Old -OldUserListName j19New");
            // With a workflow on the folder only the lists of its states change.
            Assert.Contains(@"userlist|j19Old|folder|4|J19Done|", Security("J19"));
            // The old list no longer holds the J19Done entry.
            Assert.DoesNotContain(@"userlist|j19New|folder|4|J19Done|", Security("J19"));
            // The document entry outside the workflow is left alone.
            Assert.Contains(@"userlist|j19New|document|4||", Security("J19"));
            // No entry was made for the J19Draft state.
            Assert.DoesNotContain(Security("J19"), r => r.Contains("|J19Draft|"));
            // With -JustOne the swap back still reaches the J19Done entry.
            m_module.Run("Get-PWFolders -FolderPath J19 -JustOne | Update-PWFolderSecurityByUserListSwapWithWorkflow -NewUserListName j19New -OldUserListName j19Old -JustOne");
            Assert.Contains(@"userlist|j19New|folder|4|J19Done|", Security("J19"));

            // Reset first runs on the vanished folder and must not disturb the real reset that
            // follows, which clears J19's document security.
            m_module.Run(gone + "Reset-PWFolderSecurity -FolderSecurity -ErrorAction Stop }} catch {{}}; Get-PWFolders -FolderPath J19 -JustOne | Reset-PWFolderSecurity -DocumentSecurity");
            // This takes ann's folder entry off J19.
            m_module.Run("Get-PWFolders -FolderPath J19 -JustOne | Remove-PWFolderSecurity -MemberType user -MemberName j19ann");
            // Only the team's folder role is left for Sub to inherit. Ann's entry is removed, and
            // the reset dropped the document entries of the team and the lists.
            Assert.Equal(new[] { @"group|j19Team|folder|102||J19" }, Security(@"J19\Sub"));
        }

        [Fact]
        public void AccessMaskToString()
        {
            // Mask 102, the Project Leader folder value above, maps to this eleven-character
            // pattern with '-' where a right is absent.
            Assert.Equal("--CDrw-----", m_module.Run("Convert-PWAccessMaskToString -AccessType Folder -MaskValue 102").Single().BaseObject);
            // Mask 65535, the "full" document value, fills every position but the last.
            Assert.Equal("FPCDrwSRWf-", m_module.Run("Convert-PWAccessMaskToString -AccessType Document -MaskValue 65535").Single().BaseObject);
            // AccessType and MaskValue also bind by position.
            Assert.Equal("--CDrw-----", m_module.Run("Convert-PWAccessMaskToString Folder 102").Single().BaseObject);
        }

        [Fact]
        public void AccessControlToFileAndBack()
        {
            Accounts("j21");
            // J21Src gets folders two levels deep, so -AllLevels and -Levels 1 export different
            // rows.
            m_module.Run(@"New-PWStorageArea J21S localhost '{0}'; New-PWFolder 'J21Src\A\B' J21S; New-PWFolder 'J21Src\C' J21S", Path.Combine(m_module.Folder, "J21S"));
            m_module.Run(@"Get-PWFolders -FolderPath J21Src -JustOne | Update-PWFolderSecurity -MemberType group -MemberName j21Team -Role 'Project Observer'; " +
                @"Get-PWFolders -FolderPath 'J21Src\A\B' -JustOne | Update-PWFolderSecurity -MemberType user -MemberName j21bob -MemberAccess r,w,fr,fw -DocumentSecurity");
            // The import takes folders numbered 50 and up only.
            for (int i = 0, id = 0; id < 50; i++)
                id = (int)m_module.Run(@"New-PWFolder 'J21Pad\P{0}' J21S | Out-Null; (Get-PWFolders -FolderPath 'J21Pad\P{0}' -JustOne).ProjectID", i).Last().BaseObject;
            // The padding loop above has created folders until one got ProjectID 50 or more, so
            // these J21Dst folders are numbered high enough for the import.
            m_module.Run(@"New-PWFolder 'J21Dst\A\B' J21S; New-PWFolder 'J21Dst\C' J21S");
            // CreateDirectory returns the existing folder when it is already there.
            string export = Directory.CreateDirectory(Path.Combine(m_module.Folder, "J21Export")).FullName;
            // acl.csv holds every level under J21Src.
            m_module.Run("Export-PWAccessControlToExcel J21Src '{0}' acl -AllLevels", export);
            // The braces are doubled because {0} in the script is filled with the export folder.
            // The failing export on J21Gone must not stop the -Levels 1 export after it.
            m_module.Run("try {{ Export-PWAccessControlToExcel J21Gone '{0}' top -AllLevels -ErrorAction Stop }} catch {{}}; Export-PWAccessControlToExcel J21Src '{0}' top -Levels 1", export);
            // Two folder names piped in give one true result each, both written to the same file
            // name.
            Assert.Equal(new object[] { true, true }, m_module.Run("'J21Src', 'J21Src' | Export-PWAccessControlToExcel -ExportFolder '{0}' -ExportFileName piped", export).Select(r => r.BaseObject));
            // With -Levels 1 no rows for the subfolder A\B appear in top.csv.
            Assert.DoesNotContain(File.ReadLines(Path.Combine(export, "top.csv")), l => l.StartsWith(@"A\"));
            Assert.Equal("Folder,ObjectType,MemberType,Member,Workflow,State,Mask", File.ReadLines(Path.Combine(export, "acl.csv")).First());
            // The import maps the rows onto J21Dst by relative path and returns a single true.
            Assert.True((bool)m_module.Run("Import-PWAccessControlFromExcel J21Dst '{0}'", Path.Combine(export, "acl.csv")).Single().BaseObject);
            // r,w,fr,fw comes back as document mask 30.
            Assert.Contains("user|j21bob|document|30||", Security(@"J21Dst\A\B"));
            // Paths are compared with the top folder names removed, since the Inheriting_From
            // values name each tree's own top.
            Assert.Equal(Security(@"J21Src\A\B").Select(r => r.Replace("J21Src", "")), Security(@"J21Dst\A\B").Select(r => r.Replace("J21Dst", "")));
            // The top folders match exactly, as their entries carry no inherited path.
            Assert.Equal(Security("J21Src"), Security("J21Dst"));
        }

        /// <summary>
        /// The arguments are passed through to Run, and the names are sorted so that comparisons
        /// ignore output order.
        /// </summary>
        private string[] Names(string line, params object[] args)
        {
            return m_module.Run(line, args).Select(u => (string)u.Properties["Name"].Value).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// The member buffer is read by row, taking numeric property 3 of each. A zero pointer
        /// counts as no members.
        /// </summary>
        private static int[] Members(string listName)
        {
            IntPtr members = global::PWWrapper.PWWrapper.aaApi_SelectUserListMemberDataBufferByProp(global::PWWrapper.PWWrapper.GetUserListsByName()[listName].ID, -1, -1);
            int[] ids = Enumerable.Range(0, members == IntPtr.Zero ? 0 : global::PWWrapper.PWWrapper.aaApi_DmsDataBufferGetCount(members))
                .Select(i => global::PWWrapper.PWWrapper.aaApi_DmsDataBufferGetNumericProperty(members, 3, i)).ToArray();
            // The buffer is released after the ids are copied out, since they are plain ints.
            global::PWWrapper.PWWrapper.aaApi_DmsDataBufferFree(members);
            return ids;
        }

        [Fact]
        public void UsersGroupsAndUserLists()
        {
            Accounts("j22");
            // Accounts inserted rows only, so the IDs are looked up afterwards by name.
            var users = global::PWWrapper.PWWrapper.GetUsersByName();
            int ann = users["j22ann"].ID, bob = users["j22bob"].ID;
            Assert.Equal(new[] { "j22ann", "j22bob" }, Names("Get-PWUsersByMatch -UserName 'j22*'"));
            Assert.Equal(new[] { "j22bob" }, Names("Get-PWUsersByMatch -Email 'j22b*'"));
            // Ann has never logged in, so she is among the users without a login in the last day.
            // The fixture's admin has logged in and is not.
            string[] notSince = Names("Get-PWUserByLastLogin -DaysAgo 1");
            Assert.Contains("j22ann", notSince);
            Assert.DoesNotContain(ModuleFixture.Admin, notSince);
            // -Since turns the filter around and lists users who logged in within the day.
            Assert.Contains(ModuleFixture.Admin, Names("Get-PWUserByLastLogin -DaysAgo 1 -Since"));

            // Both cmdlets are used, one user each, and the group ends up with two members.
            m_module.Run("Add-PWUserToGroup -UserName j22ann -GroupName j22Team; Add-PWMemberToGroup -GroupName j22Team -UserNames j22bob");
            // aaApi_SelectGroupMembers returns the member count.
            Assert.Equal(2, global::PWWrapper.PWWrapper.aaApi_SelectGroupMembers(global::PWWrapper.PWWrapper.GetGroupsByName()["j22Team"].ID, -1));
            m_module.Run("Add-PWUserToUserList -UserName j22ann,j22bob -UserList j22Old; Add-PWMemberToUserList -UserList j22New -UserNames j22bob");
            // Bob is taken from the Old list only, so the New list keeps him.
            m_module.Run("Remove-PWUserFromUserList -UserName j22bob -UserList j22Old");
            Assert.Equal(new[] { ann }, Members("j22Old"));
            Assert.Equal(new[] { bob }, Members("j22New"));

            m_module.Run("Set-PWGroupOwners -GroupName j22Team -OwnerType u -Owner j22bob; Set-PWUserListOwners -UserListName j22Old -OwnerType u -Owner j22ann");
            // Owning the group gives bob exactly one access control item, with mask 512.
            Assert.Equal("512", m_module.Run("Get-PWAccessControlItems User j22bob").Select(r => ((DataRow)r.BaseObject)["dcMaskValue"].ToString()).Single());
            // Selecting the list returns one row and loads it, so the property read at index 0
            // gives its owner.
            Assert.Equal(1, global::PWWrapper.PWWrapper.aaApi_SelectUserList(global::PWWrapper.PWWrapper.GetUserListsByName()["j22Old"].ID));
            Assert.Equal(ann, global::PWWrapper.PWWrapper.aaApi_GetUserListNumericProperty(global::PWWrapper.PWWrapper.UserListProperty.OwnerId, 0));

            // The cmdlet passes the user on, so the pipeline output shows which users it changed.
            Assert.Equal(new[] { "j22bob" }, Names("Get-PWUsersByMatch -UserName j22bob | Set-PWUserLicenseSource -UseClient"));
            // The setting row for bob holds 1 after -UseClient.
            Assert.Equal(1, (long)global::PWWrapper.PWWrapper.CreateDataTableFromSQLSelect("select o_numval from dms_usetting where o_userno = " + bob, "s").Rows[0][0]);
            m_module.Run("Set-PWUserDisabled -UserName j22bob");
            Assert.Contains("j22bob", Names("Get-PWUsersByMatch -Disabled"));
            Assert.True((bool)m_module.Run("Get-PWUsersByMatch -UserName j22bob").Single().Properties["Disabled"].Value);
            m_module.Run("Set-PWUserEnabled -UserName j22bob");
            Assert.DoesNotContain("j22bob", Names("Get-PWUsersByMatch -Disabled"));

            // The rename keeps the user's ID and changes only the name and the security provider.
            m_module.Run("Set-PWUserNewNameAndDomain -UserName j22ann -Domain j22DOM -NewUserName j22anne -NewDomain j22NEW");
            PSObject renamed = m_module.Run("Get-PWUsersByMatch -UserName j22anne").Single();
            Assert.Equal(ann, renamed.Properties["ID"].Value);
            Assert.Equal("j22NEW", renamed.Properties["SecProvider"].Value);
            // Only ann is in j22Old and in domain j22NEW, so she is the one made Logical.
            m_module.Run("Set-PWUserToLogical -UserList j22Old -Domain j22NEW -PasswordPrefix pp");
            Assert.Equal("Logical", m_module.Run("Get-PWUsersByMatch -UserName j22anne").Single().Properties["Type"].Value.ToString());
            // The New list is nested in Old as member type 3, which brings bob in only through
            // that list.
            Assert.True(global::PWWrapper.PWWrapper.aaApi_AddUserListMember(global::PWWrapper.PWWrapper.GetUserListsByName()["j22Old"].ID, 3, global::PWWrapper.PWWrapper.GetUserListsByName()["j22New"].ID));
            // Bob, reached through the nested list and in j22DOM, becomes Logical as well.
            m_module.Run("Set-PWUserToLogical -UserList j22Old -Domain j22DOM -PasswordPrefix pp");
            Assert.Equal("Logical", m_module.Run("Get-PWUsersByMatch -UserName j22bob").Single().Properties["Type"].Value.ToString());
            // The password that converted users receive is the prefix, '&', and the user name.
            Assert.True((bool)m_module.Run("New-PWLogin {0} j22anne (ConvertTo-SecureString 'pp&j22anne' -AsPlainText -Force)", ModuleFixture.Datasource).Single().BaseObject);
            // Logging back in as admin keeps the session as admin for the tests that follow.
            Assert.True(m_module.Login(ModuleFixture.Password));
        }

        [Fact]
        public void AuditTrailLoginsAndStatistics()
        {
            // Both checks are lambdas so that they can be read once before and once after the
            // actions.
            Func<PSObject> statistics = () => m_module.Run("Get-PWStatistics -IgnoreLastLoginCount").Single();
            // SingleOrDefault gives 0 when admin has no row for the month yet.
            Func<int> logins = () => m_module.Run("Get-PWMonthlyLogins").Where(l => (string)l.Properties["UserName"].Value == ModuleFixture.Admin)
                .Select(l => (int)l.Properties["Logins"].Value).SingleOrDefault();
            PSObject before = statistics();
            int loginsBefore = logins();

            // This row stands behind the one-user rise in USER_COUNT below.
            Assert.True(global::PWWrapper.PWWrapper.aaApi_ExecuteSqlStatement("insert into dms_user (o_username, o_type) values ('j23user', 'D')"));
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(m_module.Folder, "J23Files")).FullName, "j23doc.txt");
            File.WriteAllText(file, "audited");
            m_module.Run(@"New-PWStorageArea J23S localhost '{0}'; New-PWFolder J23 J23S; New-PWDocument -FolderPath J23 -FilePath '{1}'", Path.Combine(m_module.Folder, "J23S"), file);
            m_module.Run("Get-PWDocumentsBySearch -FolderPath J23 | CheckOut-PWDocuments; Get-PWDocumentsBySearch -FolderPath J23 | CheckIn-PWDocumentsOrFree");
            // The new login adds one to admin's monthly count and writes one user audit record.
            Assert.True(m_module.Login(ModuleFixture.Password));

            // The three document actions come back in this order.
            Assert.Equal(new[] { 1001, 1009, 1007 }, m_module.Run("Get-PWDocumentAuditTrailRecords -FolderPath J23 -DocumentName j23doc.txt")
                .Select(r => (int)r.Properties["iAction"].Value).ToArray());
            // Making J23 writes the only folder record, made under admin's name.
            PSObject[] folderRecords = m_module.Run("Get-PWAuditTrailRecords -AuditTrailTypeValue J23").ToArray();
            Assert.Equal(new[] { 1 }, folderRecords.Select(r => (int)r.Properties["iAction"].Value).ToArray());
            Assert.Equal(ModuleFixture.Admin, folderRecords.Single().Properties["sUserName"].Value);
            Assert.Equal(loginsBefore + 1, logins());
            Assert.Equal(loginsBefore + 1, m_module.Run("Get-PWAuditTrailRecords -AuditTrailType user").Count(r => (int)r.Properties["iAction"].Value == 3001
                && (string)r.Properties["sUserName"].Value == ModuleFixture.Admin && ((DateTime)r.Properties["dtActTime"].Value).Month == DateTime.Now.Month));

            PSObject after = statistics();
            Func<PSObject, string, long> count = (s, name) => Convert.ToInt64(s.Properties[name].Value);
            // One user, one document and one folder were added. The storage area is not counted as
            // a folder.
            Assert.Equal(1, count(after, "USER_COUNT") - count(before, "USER_COUNT"));
            Assert.Equal(1, count(after, "DOC_COUNT") - count(before, "DOC_COUNT"));
            Assert.Equal(1, count(after, "FOLDER_COUNT") - count(before, "FOLDER_COUNT"));
            // Three document records, one folder record and one login record make five.
            Assert.Equal(5, count(after, "AUDIT_COUNT") - count(before, "AUDIT_COUNT"));
        }
    }
}
