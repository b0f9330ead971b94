/*
 * Exercises the library end to end against the test HTTP server. The fixture copies the server's
 * data files into a temporary work folder and moves the secondary manager entry to port 7178. It
 * then starts a server on the port of the configured manager URL, makes the work folder the
 * current directory and calls Initialize once. Every test in the collection shares that fixture,
 * so edited data files, alerts closed on the server and copies saved in the work folder stay in
 * place for the tests that run after. Each test fetches a provider or a direct client, checks what
 * it returns against the served data, and saves or compares with the saved copies.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using OrbisManager;
using Xunit;
using zenroTia.Common.Config;

namespace zenroTia.Manager.Data.Tests
{
    /// <summary>Starts the manager stand-in on its own copy of the data, works in a temporary folder and initializes once.</summary>
    public class OrbisFixture : IDisposable
    {
        /// <summary>
        /// Its URL gives the server's port, and its user and password are the ones the server is
        /// started to accept.
        /// </summary>
        public readonly eGManagerConfiguration Settings = new eGManagerConfiguration();
        /// <summary>
        /// A new GUID-named folder for each run, so runs never share saved copies.
        /// </summary>
        public readonly string WorkFolder = Path.Combine(Path.GetTempPath(), "zenroTia-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string DataFolder;
        public readonly Server Primary;
        public readonly bool Initialized;

        public OrbisFixture()
        {
            DataFolder = Path.Combine(WorkFolder, "data");
            Directory.CreateDirectory(DataFolder);
            // The data folder is found from the test binary folder, four levels up; copying lets
            // tests edit files without touching the originals.
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/OrbisManager/data")))
                File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));
            // Moves the secondary address to 7178, the port the redundancy test starts its
            // secondary server on.
            Edit("eg_managers.ini", "127.0.0.1:7078", "127.0.0.1:7178");
            Primary = new Server(Port(Settings.eGManagerURL), DataFolder, Settings.eGUser, Settings.eGPassword);
            Primary.Start();
            // Set before Initialize because the tests read and write the providers' saved copies
            // (Tables.xml, DiscoveryData.xml, StateData.xml and others) in the work folder.
            Environment.CurrentDirectory = WorkFolder;
            // Stored rather than asserted, so a failed initialization fails
            // ConnectCreatesEveryProvider instead of the fixture's constructor.
            Initialized = DataProviderManager.Initialize();
        }

        public static int Port(string url)
        {
            return new Uri(url).Port;
        }

        public void Edit(string file, string oldText, string newText)
        {
            string path = Path.Combine(DataFolder, file);
            // A plain text replace: if the old text is missing the file is rewritten unchanged,
            // and any change stays for every later test.
            File.WriteAllText(path, File.ReadAllText(path).Replace(oldText, newText));
        }

        public XmlDataSource Source(string password = null)
        {
            // A null password means the configured one; any other value is tried as given.
            return new XmlDataSource(Settings.eGManagerURL, Settings.eGUser, password ?? Settings.eGPassword);
        }

        public void Dispose()
        {
            // Stops the providers before the server they talk to, and moves the current directory
            // out of the work folder before deleting it with all its files.
            DataProviderManager.Stop();
            Primary.Stop();
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(WorkFolder, true);
        }
    }

    /// <summary>Runs one pass of the collector thread on demand.</summary>
    public class PolledConfigDataProvider : ConfigDataProvider
    {
        /// <summary>
        /// Built without DataProviderManager, so it is registered under no manager ID.
        /// </summary>
        public PolledConfigDataProvider(XmlDataSource manager) : base(manager)
        {
        }

        public void Poll()
        {
            // Runs one collector pass synchronously on the test thread, so its result can be read
            // without waiting for a background thread.
            CollectAction();
        }
    }

    /// <summary>
    /// The name ties EndToEndTests to one shared fixture instance; xUnit runs the tests of a
    /// collection one at a time, not in parallel.
    /// </summary>
    [CollectionDefinition("Orbis manager")]
    public class OrbisCollection : ICollectionFixture<OrbisFixture>
    {
    }

    /// <summary>One test per use of the library, through DataProviderManager and the stand-in, as its callers join it.</summary>
    [Collection("Orbis manager")]
    public class EndToEndTests
    {
        private readonly OrbisFixture orbis;
        private readonly string id;

        public EndToEndTests(OrbisFixture orbis)
        {
            this.orbis = orbis;
            id = orbis.Settings.eGManagerID;
        }

        /// <summary>
        /// Fetches the configuration anew on each call and fails the test unless Referesh reports
        /// success.
        /// </summary>
        private IConfigAccess Config()
        {
            ConfigDataProvider provider = DataProviderManager.GetConfigDataProvider(id);
            Assert.True(provider.Referesh());
            return provider.GetData();
        }

        /// <summary>A provider that has no data yet must not overwrite the copy saved last time.</summary>
        private void AssertSaveWithoutDataKeeps(string file, Func<bool> save)
        {
            // The file must already exist, so each caller first saves through the registered
            // provider. The fresh provider's save must then return false and leave the text
            // unchanged.
            string before = File.ReadAllText(Path.Combine(orbis.WorkFolder, file));
            Assert.False(save());
            Assert.Equal(before, File.ReadAllText(Path.Combine(orbis.WorkFolder, file)));
        }

        [Fact]
        public void ConnectCreatesEveryProvider()
        {
            Assert.True(orbis.Initialized);
            Assert.NotNull(DataProviderManager.GetDisocveryDataProvider(id));
            Assert.NotNull(DataProviderManager.GetStateDataProvider(id));
            Assert.NotNull(DataProviderManager.GetUnkownStateDataProvider(id));
            Assert.NotNull(DataProviderManager.GetConfigDataProvider(id));
            Assert.NotNull(DataProviderManager.GetUIPublishDataProvider(id));
            Assert.NotNull(DataProviderManager.GetRedundancyDataProvider(id));
        }

        [Fact]
        public void RefusesAWrongPasswordAndAnUnreachableManager()
        {
            Assert.Equal("Invalid user name or password", orbis.Source("guess").AuthenticateUserLogin());
            // Nothing listens on 7179 at this point, so the client reports the manager
            // unreachable.
            Assert.Equal("Orbis Manager could not be reached", new XmlDataSource("http://127.0.0.1:7179", orbis.Settings.eGUser, orbis.Settings.eGPassword).AuthenticateUserLogin());

            // A server with another password takes over the primary port, so Initialize fails at
            // login. The finally block restarts the original server, which keeps its in-memory
            // alerts.
            orbis.Primary.Stop();
            Server other = new Server(OrbisFixture.Port(orbis.Settings.eGManagerURL), orbis.DataFolder, orbis.Settings.eGUser, "another");
            other.Start();
            try
            {
                Assert.False(DataProviderManager.Initialize());
            }
            finally
            {
                other.Stop();
                orbis.Primary.Start();
            }
        }

        [Fact]
        public void ConfigurationComesFromTheServedIniFiles()
        {
            IConfigAccess config = Config();

            Assert.Equal("Oracle Database", config.GetComponentDisplayName("Oracle_server"));
            Assert.Equal(new[] { "WEB_SERVER", "TCP", "OPERATING_SYSTEM", "NETWORK" }, config.GetLayers("Web_server"));
            Assert.Equal(new[] { "HttpTest" }, config.GetTests("WEB_SERVER"));

            // Adds Dns_time to the served tables; the next Config() compares with the copy saved
            // by the previous call and reports it as added. The edit stays for later tests.
            orbis.Edit("eg_tables.ini", "HttpTest:Response_time=WEB_SERVER", "HttpTest:Response_time=WEB_SERVER\nHttpTest:Dns_time=WEB_SERVER");
            Assert.Equal(new[] { "Dns_time" }, Config().GetAddedMeasures("HttpTest"));

            // the collector's pass, with the saved copies in place, fetches the configuration too
            PolledConfigDataProvider polled = new PolledConfigDataProvider(orbis.Source());
            // Run by hand, since a provider built here starts no thread of its own.
            polled.Poll();
            Assert.Equal("Oracle Database", polled.GetData().GetComponentDisplayName("Oracle_server"));
        }

        [Fact]
        public void DiscoveryFindsComponentsAndKeepsEditsForNextTime()
        {
            DiscoveryDataProvider provider = DataProviderManager.GetDisocveryDataProvider(id);
            IDiscoveryDataAccess discovery = provider.GetData();
            Component db = discovery.GetAllComponents("Oracle_server").Single();
            Assert.Equal(new[] { "OraSessionsTest", "OraTablespaceTest" }, discovery.GetTests(db));
            // Descriptors keep document order rather than being sorted.
            Assert.Equal(new[] { "SYSTEM", "USERS", "TEMP" }, discovery.GetDescriptors("OraTablespaceTest", db));
            Assert.True(provider.saveCurrentData());

            // Adds mail01:25 to the served components, so the next GetData sees it as added since
            // the save above.
            orbis.Edit("ComponentsInfo.xml", "</Components>",
                "<Component Name=\"mail01:25\" Type=\"Mail_server\"><Settings><SystemName>mail01</SystemName><IP>192.0.2.40</IP><Port>25</Port></Settings><EnabledTests /></Component></Components>");
            discovery = provider.GetData();
            Assert.Equal(new[] { "mail01:25" }, discovery.GetAddedComponents().Select(c => c.Name));

            // Keeps mail01:25 out of what the next save writes; the saved file then lists only the
            // three original components.
            discovery.RemoveComponentFromNextDiscovery("mail01:25", "Mail_server");
            Assert.True(provider.saveCurrentData());
            XmlDocument saved = new XmlDocument();
            saved.Load(Path.Combine(orbis.WorkFolder, "DiscoveryData.xml"));
            Assert.Equal(new[] { "web01:80", "db01:1521", "app01" }, saved.SelectNodes("//Component").Cast<XmlElement>().Select(c => c.GetAttribute("Name")));

            // Started and saved at once, before it holds data, so the save must return false and
            // keep the file.
            DiscoveryDataProvider fresh = new DiscoveryDataProvider(orbis.Source());
            fresh.Start();
            AssertSaveWithoutDataKeeps("DiscoveryData.xml", fresh.saveCurrentData);
        }

        [Fact]
        public void StateGivesUnhealthyMeasuresAndWhatBecameHealthy()
        {
            IConfigAccess config = Config();
            StateDataProvider provider = DataProviderManager.GetStateDataProvider(id);
            // The alert closed below, with descriptor login in its path.
            string closed = @"web01:80\Web_server\WEB_SERVER\HttpTest\login\Availability";

            IStateDataAccess state = provider.GetData();
            // The measure's services are appended to its alert text, with " and " before the last
            // one.
            Assert.Contains(state.GetUnhealthyMeasures(config), m => m[0] == closed && m[1] == "Critical"
                && m[2] == "The web site is not available The problem is impacting the following services: Online Shop and Partner Portal.");
            Assert.Contains(state.GetUnhealthyMeasures(config), m => m[0] == @"app01\Host_system\OPERATING_SYSTEM\CpuTest\Summary\Cpu_utilization");
            // Saves the state so the comparison after closing has a baseline.
            Assert.True(provider.saveCurrentData());

            // Closes the alert on the server; an empty result means success, and the removal lasts
            // for the rest of the run.
            Assert.Equal("", orbis.Source().CloseAlert("web01:80", "Web_server", "WEB_SERVER", "HttpTest", "login", "Availability", null, null));
            state = provider.GetData();
            // Only the closed measure became healthy against the saved state, and nothing new
            // turned unhealthy.
            Assert.Equal(new[] { closed }, state.GetMeasuresBecameHealthy(config));
            Assert.Empty(state.GetNewUnhealthyMeasures(config));

            StateDataProvider fresh = new StateDataProvider(orbis.Source());
            fresh.Start();
            AssertSaveWithoutDataKeeps("StateData.xml", fresh.saveCurrentData);
        }

        [Fact]
        public void UnknownStateIsComparedWithTheSavedCopy()
        {
            XmlDocument saved = orbis.Source().GetUnknownStateData();
            // Renames the first unknown measure in the copy written as the saved file, so one
            // measure is old only and its real name new only.
            saved.SelectSingleNode("//UnknownMeasures/Measure/Name").InnerText = "Inodes_usage";
            saved.Save(Path.Combine(orbis.WorkFolder, "UnknownState.xml"));
            UnknownStateDataProvider provider = new UnknownStateDataProvider(orbis.Source());
            provider.Start();

            IUnknownStateDataAccess unknown = provider.GetData();
            Assert.Equal(new[] { "app01", "db01:1521" }, unknown.GetUnknownMeasures().Select(m => m.ComponentName));
            Assert.Equal(new[] { "Inodes_usage /data app01" }, unknown.GetOldUnknownMeasures().Select(m => m.Name + " " + m.DescriptorName + " " + m.ComponentName));
            Assert.Equal(new[] { "Percent_usage /data app01" }, unknown.GetNewUnknownMeasures().Select(m => m.Name + " " + m.DescriptorName + " " + m.ComponentName));
        }

        [Fact]
        public void UIPublishDataIsSavedAsCustomDashBoard()
        {
            UIPublishDataProvider provider = DataProviderManager.GetUIPublishDataProvider(id);
            Assert.NotNull(provider.GetData());
            Assert.True(provider.saveCurrentData());

            XmlDocument saved = new XmlDocument();
            saved.Load(Path.Combine(orbis.WorkFolder, "CustomDashBoard.xml"));
            // The saved file is the Sections XML of the dashboard data, with sections DASHBOARDS
            // and Operations.
            Assert.Equal(new[] { "DASHBOARDS", "Operations" }, saved.SelectNodes("/Sections/Section").Cast<XmlElement>().Select(s => s.GetAttribute("name")));

            UIPublishDataProvider fresh = new UIPublishDataProvider(orbis.Source());
            fresh.Start();
            AssertSaveWithoutDataKeeps("CustomDashBoard.xml", fresh.saveCurrentData);
        }

        [Fact]
        public void RedundancySendsRequestsToASecondaryWhenThePrimaryIsDown()
        {
            IRedundancyDataAccess redundancy = DataProviderManager.GetRedundancyDataProvider(id).GetData();
            Assert.True(redundancy.IsRedundancyManager());
            // Comes from eg_managers.ini as edited by the fixture.
            Assert.Equal(new[] { "http://127.0.0.1:7178" }, redundancy.GetSecondaryManagerURLs());

            // A separate primary on 7179 and a secondary on 7178, both serving the same data
            // folder.
            Server primary = new Server(7179, orbis.DataFolder, orbis.Settings.eGUser, orbis.Settings.eGPassword);
            Server secondary = new Server(7178, orbis.DataFolder, orbis.Settings.eGUser, orbis.Settings.eGPassword);
            primary.Start();
            secondary.Start();
            try
            {
                XmlDataSource source = new XmlDataSource("http://127.0.0.1:7179", orbis.Settings.eGUser, orbis.Settings.eGPassword, redundancy);
                Assert.Equal("", source.AuthenticateUserLogin());
                primary.Stop();
                // With the primary stopped the login still succeeds, so the client given the
                // redundancy data has sent it to the secondary.
                Assert.Equal("", source.AuthenticateUserLogin());
            }
            finally
            {
                secondary.Stop();
            }
        }

        [Fact]
        public void CloseAlertRemovesTheAlertAndNeedsAMeasure()
        {
            XmlDataSource source = orbis.Source();
            // Without a descriptor the call still closes the MemoryTest alert, which is then gone
            // from the served state.
            Assert.Equal("", source.CloseAlert("app01", "Host_system", "OPERATING_SYSTEM", "MemoryTest", null, "Free_memory", null, null));
            Assert.Null(source.GetStateData().SelectSingleNode("//BadMeasures/Measure[Test='MemoryTest']"));
            // An empty measure name gives null rather than an error text.
            Assert.Null(source.CloseAlert("app01", "Host_system", "OPERATING_SYSTEM", "CpuTest", "Summary", "", null, null));
        }

        [Fact]
        public void StopEndsTheCollectors()
        {
            // After Stop, Tables.xml is deleted and the test waits 17 seconds; the file must not
            // reappear, so no collector is still writing it. The providers stay stopped for the
            // rest of the shared fixture.
            DataProviderManager.Stop();
            File.Delete(Path.Combine(orbis.WorkFolder, "Tables.xml"));
            Thread.Sleep(TimeSpan.FromSeconds(17));
            Assert.False(File.Exists(Path.Combine(orbis.WorkFolder, "Tables.xml")));
        }
    }
}
