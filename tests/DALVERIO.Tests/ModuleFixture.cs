using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Xunit;

namespace DALVERIO.Tests
{
    /// <summary>
    /// A fresh datasource folder in the temp folder, and a runspace that has imported the built
    /// module and logged in to the datasource "tests" as its administrator.
    /// </summary>
    public sealed class ModuleFixture : IDisposable
    {
        public const string Datasource = "tests", Admin = "admin", Password = "secret";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "dalverio-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Runspace m_runspace;

        public ModuleFixture()
        {
            System.Environment.SetEnvironmentVariable("DALVERIO_DATASOURCES", Path.Combine(Folder, "datasources"));
            System.Environment.SetEnvironmentVariable("DALVERIO_WORKDIR", Path.Combine(Folder, "work"));
            System.Environment.SetEnvironmentVariable("DALVERIO_LOG", Path.Combine(Folder, "dalverio.log"));
            InitialSessionState state = InitialSessionState.CreateDefault2();
            state.ImportPSModule(typeof(NewPWLogin).Assembly.Location);
            m_runspace = RunspaceFactory.CreateRunspace(state);
            m_runspace.Open();
            Assert.True(Login(Password));
        }

        /// <summary>Logs in as the administrator; the first login creates the datasource.</summary>
        public bool Login(string password)
        {
            return (bool)Run("New-PWLogin {0} {1} (ConvertTo-SecureString '{2}' -AsPlainText -Force)", Datasource, Admin, password).Single().BaseObject;
        }

        /// <summary>Runs a line as a user types it; errors stay in Errors.</summary>
        public Collection<PSObject> Run(string format, params object[] args)
        {
            using (PowerShell shell = PowerShell.Create())
            {
                shell.Runspace = m_runspace;
                shell.AddScript(string.Format(format, args));
                Collection<PSObject> output = shell.Invoke();
                Errors = shell.Streams.Error.ToArray();
                return output;
            }
        }

        public ErrorRecord[] Errors { get; private set; }

        /// <summary>Hands an object the test made to the session, as $name.</summary>
        public void SetVariable(string name, object value)
        {
            m_runspace.SessionStateProxy.SetVariable(name, value);
        }

        public void Dispose()
        {
            Run("Undo-PWLogin");
            m_runspace.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("Module")]
    public class ModuleCollection : ICollectionFixture<ModuleFixture>
    {
    }
}
