/*
 * Tests the module's cmdlets for managed workspaces, rendition profiles and requests, plot sets,
 * and folder and document geo-locations against the shared module fixture. Rows the cmdlets only
 * read are written straight into the store through the wrapper's SQL calls, and cmdlet output is
 * then compared with them. Setup builds the storage area, folder and documents each test needs
 * under its own name prefix. The address test starts its own services host and points the module
 * at it through an environment variable for that one call only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using ECComponentAssembly;
using Services;
using Xunit;
using Api = global::PWWrapper.PWWrapper;

namespace DALVERIO.Tests
{
    /// <summary>Managed workspaces, renditions, plot sets and geo-location.</summary>
    [Collection("Module")]
    public class WorkspaceRenditionPlotGeoTests
    {
        /// <summary>
        /// Shared with the other classes in the "Module" collection, so objects created here
        /// persist for later tests.
        /// </summary>
        private readonly ModuleFixture m_module;

        public WorkspaceRenditionPlotGeoTests(ModuleFixture module)
        {
            m_module = module;
        }

        /// <summary>A storage area and a folder under it, with a document for each file name given.</summary>
        private void Setup(string folder, params string[] files)
        {
            // The storage area and the source folder are named after the first path segment; for
            // example "J27\Sheets" gives area J27S and files under J27Files in the fixture folder.
            string top = folder.Split('\\')[0];
            m_module.Run("New-PWStorageArea {0}S localhost '{1}'", top, Path.Combine(m_module.Folder, top + "S"));
            m_module.Run("New-PWFolder '{0}' {1}S", folder, top);
            // CreateDirectory also returns an existing directory, so a second Setup with the same
            // prefix does not fail here.
            string source = Directory.CreateDirectory(Path.Combine(m_module.Folder, top + "Files")).FullName;
            foreach (string file in files)
            {
                // Each file gets small text content before New-PWDocument imports it into the
                // folder.
                File.WriteAllText(Path.Combine(source, file), "content of " + file);
                m_module.Run("New-PWDocument -FolderPath '{0}' -FilePath '{1}'", folder, Path.Combine(source, file));
            }
        }

        private static object[] Values(IEnumerable<PSObject> objects, string property)
        {
            // Reads one property from each object, keeping the input order so whole arrays can be
            // compared.
            return objects.Select(o => o.Properties[property].Value).ToArray();
        }

        [Fact]
        public void ManagedWorkspacesWithTheirVariables()
        {
            Setup(@"J25\Site");
            // The folder row is changed in place before configuration blocks are attached to it by
            // project number.
            Assert.True(Api.aaApi_ExecuteSqlStatement("update dms_proj set o_type = 2 where o_projectname = 'Site'"));
            // Civil (level 2) is inserted before Company (level 1); the expected listing has
            // Company first.
            Assert.True(Api.aaApi_ExecuteSqlStatement("insert into dms_cfgblock (o_objectno, o_level, o_name, o_desc) " +
                "select o_projectno, 2, 'J25 Civil', 'civil standards' from dms_proj where o_projectname = 'Site' union all " +
                "select o_projectno, 1, 'J25 Company', 'company standards' from dms_proj where o_projectname = 'Site'"));
            Assert.True(Api.aaApi_ExecuteSqlStatement("insert into dms_cfgvar (o_blockno, o_name, o_values) " +
                "select o_blockno, 'SEED', 'seed.dgn' from dms_cfgblock where o_name = 'J25 Civil' union all " +
                "select o_blockno, 'CELLS', '/std/cells' from dms_cfgblock where o_name = 'J25 Civil' union all " +
                "select o_blockno, 'LOGO', 'logo.png' from dms_cfgblock where o_name = 'J25 Company'"));

            // Every folder the J25 listing returns is piped in, yet both blocks report J25\Site,
            // the folder they were attached to.
            PSObject[] blocks = m_module.Run("Get-PWFolders -FolderPath J25 -Slow | Get-PWManagedWorkspaces").ToArray();
            Assert.Equal(new object[] { "J25 Company", "J25 Civil" }, Values(blocks, "Name"));
            Assert.Equal(new object[] { 1, 2 }, Values(blocks, "Level"));
            Assert.All(blocks, b => Assert.Equal(@"J25\Site", b.Properties["FolderPath"].Value));

            PSObject[] variables = m_module.Run("Get-PWFolders -FolderPath J25 -Slow | Get-PWManagedWorkspaces | Get-PWManagedWorkspaceVariables").ToArray();
            // Each variable is joined with its block's name; LOGO from Company comes first, then
            // CELLS and SEED from Civil, the reverse of their insert order.
            Assert.Equal(new object[] { "LOGO=logo.png@J25 Company", "CELLS=/std/cells@J25 Civil", "SEED=seed.dgn@J25 Civil" },
                variables.Select(v => string.Format("{0}={1}@{2}", v.Properties["Name"].Value, v.Properties["Values"].Value, v.Properties["ConfigurationBlockName"].Value)));
        }

        [Fact]
        public void RenditionProfilesFolderProfileAndRequest()
        {
            Setup("J26", "plan.dgn", "section.dgn");
            Assert.True(Api.aaApi_ExecuteSqlStatement("insert into dms_rendprof (o_name, o_desc, o_presentation, o_rendition, o_filename, o_destination) values " +
                "('J26 PDF', 'for review', 'A3 landscape', 'PDF', 'Same name', 'Beside source'), ('J26 TIFF', 'raster', 'A1', 'TIFF', 'Suffix _r', 'Renditions')"));

            // Only J26 profiles are kept, since other profiles may already exist in the store.
            PSObject[] defaults = m_module.Run("Get-PWRenditionProfiles | Get-PWRenditionProfileDefaults").Where(d => ((string)d.Properties["ProfileName"].Value).StartsWith("J26")).ToArray();
            Assert.Equal(new object[] { "J26 PDF", "J26 TIFF" }, Values(defaults, "ProfileName"));
            Assert.Equal(new object[] { "PDF", "TIFF" }, Values(defaults, "DefaultRenditionOptionName"));
            Assert.Equal(new object[] { "A3 landscape", "A1" }, Values(defaults, "DefaultPresentationOptionName"));

            // The lower-case 'j26 pdf' still selects the J26 PDF profile.
            Assert.Equal(true, m_module.Run("Set-PWFolderRenditionProfile J26 'j26 pdf'").Single().BaseObject);
            Assert.Equal("J26 PDF", m_module.Run("Get-PWFolderRenditionProfile J26").Single().Properties["Name"].Value);

            // Without a profile name the folder's default profile is used.
            Assert.Equal(2, m_module.Run("Get-PWDocumentsBySearch -FolderPath J26 | New-PWRenditionRequest").Count);
            // Both GUIDs are lower-cased before the join so they match whatever their case;
            // ordering by item name puts plan before section.
            DataTable requests = Api.CreateDataTableFromSQLSelect("select d.o_itemname, r.o_rendition, r.o_destination from dms_rendreq r, dms_doc d " +
                "where lower(d.o_docguid) = lower(r.o_docguid) and d.o_projectno = (select o_projectno from dms_proj where o_projectname = 'J26') order by d.o_itemname", "requests");
            // Both requests took the PDF rendition and Beside source destination from the folder's
            // profile.
            Assert.Equal(new[] { "plan.dgn PDF Beside source", "section.dgn PDF Beside source" },
                requests.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
        }

        [Fact]
        public void PlotSetListsItsPlots()
        {
            Setup(@"J27\Sheets", "A-101.dgn", "A-102.dgn", "A-103.pdf", "pen.set");
            // The {0} is filled with the password by each Run call, and every command appends its
            // file name after this prefix.
            string common = @"-UserPassword {0} -IPSFolderPath 'J27\Sheets' -IPSFileName ";
            // Associating .ips with the new application through File Property is what gives
            // plan.ips that application, as the next check shows.
            Assert.True(Api.aaApi_ExecuteSqlStatement("insert into dms_appl (o_applname) values ('J27IPlot')"));
            m_module.Run("Add-PWFileTypeAssocation 'File Property' -Application J27IPlot -ExtensionFrom ips -DoNotProcessFiles");
            Assert.Equal(true, m_module.Run("New-PWIPlotIPSFile " + common + "plan", ModuleFixture.Password).Single().BaseObject);
            Assert.Equal("J27IPlot", Api.CreateDataTableFromSQLSelect("select a.o_applname from dms_doc d join dms_appl a on a.o_applno = d.o_applno where d.o_filename = 'plan.ips'", "application").Rows[0][0]);
            foreach (string plot in new[] { "A-101.dgn", "A-103.pdf" })
                Assert.Equal(true, m_module.Run("Add-PWIPlotDocumentsToIPSFile " + common + "plan.ips -SetFileName pen.set -PlotFileName " + plot, ModuleFixture.Password).Single().BaseObject);

            // Values are read in key order; A-102 was added last and is listed last, each as name
            // and upper-case extension.
            var plots = (SortedList<int, string>)m_module.Run("Get-PWIPlotPlotsInIPSFile " + common + "plan.ips", ModuleFixture.Password).Single().BaseObject;
            Assert.Equal(new[] { "A-101:DGN", "A-103:PDF" }, plots.Values);

            m_module.Run("Add-PWIPlotDocumentsToIPSFile " + common + "plan.ips -SetFileName pen.set -PlotFileName A-102.dgn", ModuleFixture.Password);
            plots = (SortedList<int, string>)m_module.Run("Get-PWIPlotPlotsInIPSFile " + common + "plan.ips", ModuleFixture.Password).Single().BaseObject;
            Assert.Equal(new[] { "A-101:DGN", "A-103:PDF", "A-102:DGN" }, plots.Values);

            Assert.Equal(true, m_module.Run("Add-PWIPlotSetFile " + common + "plan.ips -SetFileName pen.set -AllPlots", ModuleFixture.Password).Single().BaseObject);
            Assert.Equal(true, m_module.Run("Publish-PWIPlotCreatePDF " + common + "plan.ips -PDFFileName plan", ModuleFixture.Password).Single().BaseObject);
        }

        [Fact]
        public void FolderAndDocumentLocationsAndAddress()
        {
            Setup(@"J28\Site", "survey.dgn");
            // WKT puts longitude before latitude, so -0.12, 51.5 becomes POINT (-0.12 51.5), and
            // KML coordinates keep the same order.
            m_module.Run(@"Set-PWFolderGeoSpatialLocation (Get-PWFolders -FolderPath J28 -JustOne) -Latitude 51.5 -Longitude -0.12 -Point");
            Assert.Equal("POINT (-0.12 51.5)", m_module.Run("Get-PWFolderGeoSpatialLocation -FolderPath J28").Single().BaseObject);
            Assert.Equal("<Point><coordinates>-0.12,51.5</coordinates></Point>", m_module.Run("Get-PWFolderGeoSpatialLocation -FolderPath J28 -GetKML").Single().BaseObject);

            // 004's call: a box of 36 arc-seconds (0.01 degrees) around the point.
            Assert.True(AddGeoSpatialLocation.AddLocation(Api.GetProjectNoFromPath(@"J28\Site"), 48.2, 16.37, 36));
            // The 0.01-degree box spans 0.005 each side: 16.37 gives 16.365 to 16.375, 48.2 gives
            // 48.195 to 48.205, and the ring is closed by repeating its first corner.
            Assert.Equal("POLYGON ((16.365 48.195, 16.375 48.195, 16.375 48.205, 16.365 48.205, 16.365 48.195))",
                m_module.Run(@"Get-PWFolderGeoSpatialLocation -FolderPath 'J28\Site'").Single().BaseObject);

            // The location is set as WKT and read back below as GeoJSON, whose coordinate pairs
            // are also longitude then latitude.
            m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J28\Site' | Set-PWDocumentGeoSpatialLocation -WKT 'LINESTRING (16.37 48.2, 16.38 48.21)'");
            Assert.Equal("{\"type\":\"LineString\",\"coordinates\":[[16.37,48.2],[16.38,48.21]]}",
                m_module.Run(@"Get-PWDocumentsBySearch -FolderPath 'J28\Site' | Get-PWDocumentGeoSpatialLocation -GetGeoJSON").Single().BaseObject);

            // A separate host is started and disposed after this block, apart from the
            // collection's services fixture.
            using (ServicesHost services = new ServicesHost())
            {
                // The variable points the address lookup at this host's geocode/xml path.
                System.Environment.SetEnvironmentVariable("DALVERIO_GEOCODE_URL", services.BaseUrl + "geocode/xml");
                try
                {
                    // The expected text is the input in degrees, minutes and seconds: 0.8568
                    // degrees is 51.408 minutes, and 0.408 minutes is 24.5 seconds, so -33.8568
                    // reads 33°51'24.5"S.
                    Assert.Equal("33°51'24.5\"S 151°12'55.1\"E", m_module.Run("Get-AddressForLatitudeLongitude -33.8568 151.2153").Single().BaseObject);
                }
                finally
                {
                    // Cleared in finally, so later tests never see the address of a host that has
                    // already been disposed.
                    System.Environment.SetEnvironmentVariable("DALVERIO_GEOCODE_URL", null);
                }
            }
        }
    }
}
