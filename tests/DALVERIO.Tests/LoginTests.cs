/*
 * Checks login, session switching and logout on the fixture's shared runspace, plus the datasource
 * configuration listing. The session test has to end logged in as admin again, since the other
 * tests of the collection use that same session.
 */
using System;
using System.Linq;
using System.Management.Automation;
using Xunit;

namespace DALVERIO.Tests
{
    [Collection("Module")]
    public class LoginTests
    {
        private readonly ModuleFixture m_module;

        public LoginTests(ModuleFixture module)
        {
            m_module = module;
        }

        [Fact]
        public void LoginSessionAndLogout()
        {
            // A wrong password returns false and gives an error naming the datasource. The session
            // current after it is captured as first.
            Assert.False(m_module.Login("wrong"));
            Assert.Contains("Error logging in to 'tests'", m_module.Errors.Single().ToString());

            IntPtr first = (IntPtr)m_module.Run("Get-PWCurrentDSSession").Single().BaseObject;
            Assert.True(m_module.Login(ModuleFixture.Password));
            IntPtr second = (IntPtr)m_module.Run("Get-PWCurrentDSSession").Single().BaseObject;
            Assert.NotEqual(first, second);

            // Switching back to the first handle returns true and makes it current. An unknown
            // handle returns false.
            Assert.True((bool)m_module.Run("Set-PWDSSession {0}", first).Single().BaseObject);
            Assert.Equal(first, (IntPtr)m_module.Run("Get-PWCurrentDSSession").Single().BaseObject);
            Assert.False((bool)m_module.Run("Set-PWDSSession 999999").Single().BaseObject);

            // Logging out clears the session-type variable. The second session is then made
            // current and logged out too; after that no session is left, and another logout writes
            // nothing.
            Assert.True((bool)m_module.Run("Undo-PWLogin").Single().BaseObject);
            Assert.Equal(string.Empty, System.Environment.GetEnvironmentVariable("DALVERIO_Session_Type") ?? string.Empty);
            Assert.Equal(second, (IntPtr)m_module.Run("Set-PWDSSession {0}; Get-PWCurrentDSSession", second).Last().BaseObject);
            Assert.True((bool)m_module.Run("Undo-PWLogin").Single().BaseObject);
            Assert.False((bool)m_module.Run("Get-PWCurrentDSSession").Single().BaseObject);
            Assert.Empty(m_module.Run("Undo-PWLogin"));

            // A new admin login sets the session type to ADMIN and passes the rights check.
            Assert.True(m_module.Login(ModuleFixture.Password));
            Assert.Equal("ADMIN", System.Environment.GetEnvironmentVariable("DALVERIO_Session_Type"));
            Assert.True(LoginUtilities.CheckRights(true, true));
        }

        [Fact]
        public void DatasourceListingAndGuid()
        {
            // The short name TES still finds the tests entry, so the name filter matches part of a
            // name regardless of case.
            var entry = m_module.Run("Get-PWDSConfigEntry -DatasourceName TES").Single();
            Assert.Equal("tests", entry.Properties["Name"].Value);
            Assert.Equal("localhost:tests", entry.Properties["FullName"].Value);
            Assert.Equal("localhost", entry.Properties["HostName"].Value);
            Assert.Equal("ODBC/Oracle", entry.Properties["Type"].Value);
            Assert.Equal("False", entry.Properties["SSO"].Value);
            Assert.Contains("tests", m_module.Run("Get-PWDSConfigEntry -Server localhost").Select(e => (string)e.Properties["Name"].Value));
            Assert.Empty(m_module.Run("Get-PWDSConfigEntry -DatasourceName other"));
            Assert.Empty(m_module.Run("Get-PWDSConfigEntry -Server elsewhere"));

            // An entry added with -IsSSO is listed under its host, with SSO True.
            m_module.Run("New-PWDatasourceConfigurationEntry dbhost configured odbcname dbadmin dbsecret -IsSSO");
            PSObject configured = m_module.Run("Get-PWDSConfigEntry -Server dbhost").Single();
            Assert.Equal("configured", configured.Properties["Name"].Value);
            Assert.Equal("SQL Server", configured.Properties["Type"].Value);
            Assert.Equal("True", configured.Properties["SSO"].Value);

            // The datasource GUID parses and stays the same across calls.
            string guid = (string)m_module.Run("Get-PWDatasourceGuid").Single().BaseObject;
            Assert.True(Guid.TryParse(guid, out _));
            Assert.Equal(guid, m_module.Run("Get-PWDatasourceGuid").Single().BaseObject);
        }
    }
}
