/*
 * Checks the rules of the config, state, unknown-state and discovery data classes by building them
 * straight from XML strings, with no server or provider involved. Ini turns ini text into the
 * Sections/Section/item XML those classes read, and Config fills the ini documents a test needs.
 * Bad, Unknown and Component write single measure and component elements for the state and
 * discovery documents. Where a class takes two documents, the expected added, removed, new, old
 * and became-healthy results show which document plays the earlier copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xunit;
using zenroTia.Manager.Data;

namespace zenroTia.Manager.Data.Tests
{
    /// <summary>The rules of the data classes that need only XML documents.</summary>
    public class DataRulesTests
    {
        /// <summary>Builds the Sections XML that the manager serves for an ini file.</summary>
        private static XmlDocument Ini(string text)
        {
            // Splits on '\n' with empty entries dropped, so Ini("") gives a bare <Sections/>. The
            // text must begin with a [SECTION] line, since an item before any section has a null
            // section to append to. Every other line needs an '=', or Substring gets a length of
            // -1.
            XmlDocument doc = Xml("<Sections/>");
            XmlElement section = null;
            foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("["))
                {
                    section = doc.CreateElement("Section");
                    // Trim strips brackets from both ends, so "[TEST_NAME_MAPPING]" becomes
                    // TEST_NAME_MAPPING.
                    section.SetAttribute("name", line.Trim('[', ']'));
                    doc.DocumentElement.AppendChild(section);
                    continue;
                }
                XmlElement item = doc.CreateElement("item");
                // The key ends at the first '=', so "a=b=c" gives key a and value b=c; neither
                // part is trimmed.
                item.SetAttribute("key", line.Substring(0, line.IndexOf('=')));
                item.InnerText = line.Substring(line.IndexOf('=') + 1);
                section.AppendChild(item);
            }
            return doc;
        }

        private static XmlDocument Xml(string text)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        /// <summary>
        /// The eleven documents are positional. Only the second (tables), third (language), fifth
        /// (oldTables), sixth and seventh (aggregate column mapping and aggregate language) and
        /// tenth (composite language) hold entries; the rest are empty Sections.
        /// </summary>
        private static xmlConfigData Config(string tables = "", string oldTables = "")
        {
            XmlDocument lang = Ini("[TYPE_NAME_MAPPING]\nOracle_server=Oracle Database\n[TEST_NAME_MAPPING]\nHttpTest=HTTP\nBackup_ex=Backup\n"
                + "[MEASURE_NAME_MAPPING]\nHttpTest:Availability=Availability (%)\n");
            XmlDocument aggregate = Ini("[COLUMN_NAME_MAPPING]\nHttpTest_ag:Availability=HttpTest:Availability\n");
            XmlDocument aggregateLang = Ini("[TEST_NAME_MAPPING]\nWebFarm_agx=Web Farm\n");
            XmlDocument compositeLang = Ini("[TEST_NAME_MAPPING]\nCheckout_rx=Checkout Service\n[ALARM_DISPLAY_STRING]\nCheckout_rx:Success_rate=Checkouts are failing\n");
            return new xmlConfigData(Ini(""), Ini(tables), lang, Ini(""), Ini(oldTables), aggregate, aggregateLang, Ini(""), Ini(""), compositeLang, Ini(""));
        }

        [Fact]
        public void DisplayNamesFollowTheTestAndTypeSuffixes()
        {
            // Backup_ex appears only in the alerts table that GetAlertDescription reads; with no
            // name mapping its display name stays as given.
            xmlConfigData config = Config("[MEASUREMENT_ALERTS_TABLE]\nBackup_ex:Last_run=The last backup failed\n");

            Assert.Equal("HTTP", config.GetTestDisplayName("HttpTest"));
            // With no mapping the expected name drops the "Test" suffix: ProcessTest gives
            // Process.
            Assert.Equal("Process", config.GetTestDisplayName("ProcessTest"));
            // An _ag test takes the display name of the test without the suffix and adds "
            // Aggregate", which also holds for unmapped DiskTest_ag, giving Disk Aggregate.
            Assert.Equal("HTTP Aggregate", config.GetTestDisplayName("HttpTest_ag"));
            Assert.Equal("Disk Aggregate", config.GetTestDisplayName("DiskTest_ag"));
            // _agx names come from the aggregate language file and _rx names from the composite
            // one, with nothing added.
            Assert.Equal("Web Farm", config.GetTestDisplayName("WebFarm_agx"));
            Assert.Equal("Checkout Service", config.GetTestDisplayName("Checkout_rx"));
            Assert.Equal("Backup_ex", config.GetTestDisplayName("Backup_ex"));

            // The aggregate measure maps through COLUMN_NAME_MAPPING to HttpTest:Availability,
            // whose MEASURE_NAME_MAPPING entry gives the result. An unmapped measure only has its
            // underscores turned into spaces.
            Assert.Equal("Availability (%)", config.GetMeasureDisplayName("HttpTest_ag", "Availability"));
            Assert.Equal("Last run", config.GetMeasureDisplayName("Backup_ex", "Last_run"));
            Assert.Equal("The last backup failed", config.GetAlertDescription("Backup_ex", "Last_run"));
            Assert.Equal("Checkouts are failing", config.GetAlertDescription("Checkout_rx", "Success_rate"));

            // Agg_ is dropped, the rest is mapped and " Aggregate" added. Unmapped, a _server
            // suffix is dropped and other underscores become spaces, yet Agg_Shop_ex keeps Shop_ex
            // untouched.
            Assert.Equal("Oracle Database Aggregate", config.GetComponentDisplayName("Agg_Oracle_server"));
            Assert.Equal("Apache", config.GetComponentDisplayName("Apache_server"));
            Assert.Equal("My App", config.GetComponentDisplayName("My_App"));
            Assert.Equal("Shop_ex Aggregate", config.GetComponentDisplayName("Agg_Shop_ex"));
        }

        [Fact]
        public void LayersComeInDescendingOrderWithDuplicatesLast()
        {
            xmlConfigData config = Config(
                "[COMPONENT_LAYER_TABLE]\nWeb_server:NETWORK=10\nWeb_server:WEB_SERVER=40\nWeb_server:OS=20\nWeb_server:TCP=20\n"
                + "[MEASUREMENT_LAYER_TABLE]\nHttpTest:Availability=DATABASE,OS,WEB_SERVER\n",
                "[COMPONENT_LAYER_TABLE]\nWeb_server:LEGACY=30\n[MEASUREMENT_LAYER_TABLE]\nOldTest:Hits=LEGACY\n");

            // Layers sort by number, highest first: WEB_SERVER 40, OS 20, NETWORK 10. TCP comes
            // last because its 20 repeats the number OS already holds.
            Assert.Equal(new[] { "WEB_SERVER", "OS", "NETWORK", "TCP" }, config.GetLayers("Web_server"));
            Assert.Equal(new[] { "WEB_SERVER", "OS", "NETWORK", "TCP" }, config.GetLayers("Agg_Web_server"));
            // With the flag true, LEGACY from the saved tables is appended after the current
            // layers instead of being placed by its number 30.
            Assert.Equal(new[] { "WEB_SERVER", "OS", "NETWORK", "TCP", "LEGACY" }, config.GetLayers("Web_server", true));
            // The table lists DATABASE,OS,WEB_SERVER; DATABASE is not a Web_server layer, and the
            // expected answer is OS although WEB_SERVER is listed too.
            Assert.Equal("OS", config.GetLayerName("HttpTest", "Web_server", true));
            Assert.Equal("LEGACY", config.GetLayerName("OldTest", "Web_server", true));
            // OldTest exists only in the saved tables, so without the flag it has no layer and
            // gives null.
            Assert.Null(config.GetLayerName("OldTest", "Web_server", false));
        }

        [Fact]
        public void MeasuresAreComparedWithTheSavedTables()
        {
            xmlConfigData config = Config("[MEASUREMENT_LAYER_TABLE]\nHttpTest:Availability=WEB\nHttpTest:Dns_time=WEB\n",
                "[MEASUREMENT_LAYER_TABLE]\nHttpTest:Availability=WEB\nHttpTest:Response_time=WEB\n");

            // A test's measures are compared by name between the current and saved
            // MEASUREMENT_LAYER_TABLE: Dns_time is only current, Response_time only saved.
            Assert.Equal(new[] { "Dns_time" }, config.GetAddedMeasures("HttpTest"));
            Assert.Equal(new[] { "Response_time" }, config.GetRemovedMeasures("HttpTest"));
        }

        /// <summary>
        /// All entries share test, component, type and alert text, so they differ only in measure,
        /// descriptor, state and services.
        /// </summary>
        private static string Bad(string name, string descriptor, string state, string services = "")
        {
            return "<Measure><Name>" + name + "</Name><Test>OraTablespaceTest</Test><Component>db01:1521</Component><Descriptor>" + descriptor
                + "</Descriptor><State>" + state + "</State><ServiceNames>" + services + "</ServiceNames><ComponentType>Oracle_server</ComponentType>"
                + "<StartTime>2026-12-10 10:00:00</StartTime><AlertDescription>The tablespace is full</AlertDescription></Measure>";
        }

        private static XmlDocument State(params string[] measures)
        {
            return Xml("<StateData><BadMeasures>" + string.Concat(measures) + "</BadMeasures></StateData>");
        }

        [Fact]
        public void ExcludedDescriptorsAreGroupedUnderTheWorstState()
        {
            xmlConfigData config = Config("[COMPONENT_LAYER_TABLE]\nOracle_server:ORACLE=40\n[MEASUREMENT_LAYER_TABLE]\nOraTablespaceTest:Percent_usage=ORACLE\n");
            XmlStateData state = new XmlStateData(State(Bad("Percent_usage", "USERS", "Major", "Shop,Portal,Billing"), Bad("Percent_usage", "TEMP", "Critical")));

            // Naming the test as excluded merges its descriptors into one entry per measure.
            List<List<string>> grouped = state.GetUnhealthyMeasures(config, new List<string> { "OraTablespaceTest" });
            List<List<string>> single = state.GetUnhealthyMeasures(config);

            // The grouped path drops the descriptor part and holds the worst state, Critical over
            // Major. Its text lists TEMP, USERS, not the order the entries were given in.
            Assert.Equal(@"db01:1521\Oracle_server\ORACLE\OraTablespaceTest\Percent_usage", Assert.Single(grouped)[0]);
            Assert.Equal("Critical", grouped[0][1]);
            Assert.Equal("The tablespace is full. The problem impacting descriptors are TEMP, USERS.", grouped[0][2]);
            // Ungrouped, USERS keeps its descriptor in the path. Its services
            // "Shop,Portal,Billing" get " and " before the last name, and no full stop separates
            // them from the description.
            Assert.Equal(@"db01:1521\Oracle_server\ORACLE\OraTablespaceTest\USERS\Percent_usage", single[0][0]);
            Assert.Equal("The tablespace is full The problem is impacting the following services: Shop,Portal and Billing.", single[0][2]);
        }

        [Fact]
        public void AGroupedMeasureBecomesHealthyWhenNoDescriptorIsLeft()
        {
            xmlConfigData config = Config("[COMPONENT_LAYER_TABLE]\nOracle_server:ORACLE=40\n[MEASUREMENT_LAYER_TABLE]\nOraTablespaceTest:Percent_usage=ORACLE\n");
            XmlDocument before = State(Bad("Percent_usage", "USERS", "Major"), Bad("Percent_usage", "TEMP", "Critical"));
            List<string> excluded = new List<string> { "OraTablespaceTest" };

            // The first document is the earlier state: dropping USERS while TEMP stays bad leaves
            // the grouped measure unhealthy, so nothing became healthy.
            Assert.Empty(new XmlStateData(before, State(Bad("Percent_usage", "TEMP", "Critical"))).GetMeasuresBecameHealthy(config, excluded));
            Assert.Equal(new[] { @"db01:1521\Oracle_server\ORACLE\OraTablespaceTest\Percent_usage" },
                new XmlStateData(before, State()).GetMeasuresBecameHealthy(config, excluded));
            // Without the exclusion, the same change reports one entry per descriptor, two here.
            Assert.Equal(2, new XmlStateData(before, State()).GetMeasuresBecameHealthy(config).Count);
        }

        private static string Unknown(string name, string component)
        {
            return "<Measure><Name>" + name + "</Name><Test>DiskSpaceTest</Test><Component>" + component + "</Component><Descriptor>data</Descriptor>"
                + "<State>Unknown</State><ServiceName /><ComponentType>Host_system</ComponentType></Measure>";
        }

        [Fact]
        public void UnknownMeasuresDropNullPortsAndAreComparedWithTheSavedCopy()
        {
            XmlDocument previous = Xml("<StateData><UnknownMeasures>" + Unknown("Old_one", "app01:NULL") + Unknown("Kept", "db01:1521") + "</UnknownMeasures></StateData>");
            XmlDocument current = Xml("<StateData><UnknownMeasures>" + Unknown("Kept", "db01:1521") + Unknown("New_one", "app01:NULL") + "</UnknownMeasures></StateData>");
            XmlUnknownStateData unknown = new XmlUnknownStateData(current, previous);

            // A ":NULL" port is dropped (app01:NULL gives app01) while a real port stays; the
            // order follows the document.
            Assert.Equal(new[] { "db01:1521", "app01" }, unknown.GetUnknownMeasures().Select(m => m.ComponentName));
            // Old means only in the saved copy, new only in the current one; Kept is in both and
            // shows in neither.
            Assert.Equal("Old_one app01", string.Join(",", unknown.GetOldUnknownMeasures().Select(m => m.Name + " " + m.ComponentName)));
            Assert.Equal("New_one app01", string.Join(",", unknown.GetNewUnknownMeasures().Select(m => m.Name + " " + m.ComponentName)));
        }

        private static string Component(string name, string type, string tests = "")
        {
            return "<Component Name=\"" + name + "\" Type=\"" + type + "\"><Settings><SystemName>" + name + "</SystemName><IP>192.0.2.1</IP><Port>80</Port></Settings>"
                + "<EnabledTests>" + tests + "</EnabledTests></Component>";
        }

        [Fact]
        public void ComponentsTestsAndDescriptorsAreComparedByNameAndType()
        {
            XmlDocument previous = Xml("<Components>" + Component("web01", "Web_server", "<Test Name=\"HttpTest\"><Descriptors><Descriptor Name=\"home\"/></Descriptors></Test><Test Name=\"OldTest\"/>")
                + Component("db01", "Oracle_server") + "</Components>");
            XmlDocument current = Xml("<Components>" + Component("web01", "Web_server", "<Test Name=\"HttpTest\"><Descriptors><Descriptor Name=\"login\"/></Descriptors></Test><Test Name=\"NewTest\"/>")
                + Component("db01", "Host_system") + Component("app01", "Host_system") + "</Components>");
            // The third document is a deep clone of the current one: a separate object with the
            // same content.
            XmlDiscoveryDataAccess discovery = new XmlDiscoveryDataAccess(current, previous, (XmlDocument)current.CloneNode(true));
            Component web = discovery.GetAllComponents("Web_server").Single();

            // Components match on name and type together, so db01 turning from Oracle_server into
            // Host_system counts both as added, as Host_system, and as removed, as Oracle_server.
            Assert.Equal("db01/Host_system app01/Host_system", string.Join(" ", discovery.GetAddedComponents().Select(c => c.Name + "/" + c.Type)));
            Assert.Equal("db01/Oracle_server", string.Join(" ", discovery.GetRemovedComponents().Select(c => c.Name + "/" + c.Type)));
            Assert.Equal(new[] { "NewTest" }, discovery.GetAddedTests(web));
            Assert.Equal(new[] { "OldTest" }, discovery.GetRemovedTests(web));
            // Descriptors are compared per test of the given component: login is only current,
            // home only saved.
            Assert.Equal(new[] { "login" }, discovery.GetAddedDescriptors("HttpTest", web));
            Assert.Equal(new[] { "home" }, discovery.GetRemovedDescriptors("HttpTest", web));
        }
    }
}
