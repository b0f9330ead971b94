/*
 * Answers configuration queries about component types, tests, layers, measures, display names and
 * alert texts. It does this with XPath lookups over XML documents laid out as
 * Sections/Section[@name]/item[@key], where the item text holds the value. A test name's suffix
 * picks the source: plain and "_ag" tests use the main language document, "_ag" going through an
 * aggregate column mapping back to a base test. "_agx" tests use the aggregate language document,
 * "_rx" tests the composite one, and "_ex" tests the tables document. A parallel set of old
 * documents serves as a fallback when a current mapping is gone, and as the baseline when diffing
 * for added, removed or renamed items; overloads taking a dictionary or list diff against
 * caller-supplied values instead. The only state is the documents given to the constructor, which
 * every method reads and none modifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace zenroTia.Manager.Data
{
    /// <summary>
    /// Implements five lookup interfaces over one shared set of documents. Every query rebuilds its
    /// result from the XML on each call, with no caching between calls.
    /// </summary>
    public class xmlConfigData : IConfigAccess, ISpecsMappingAccess, IDataAccess, ITablesMappingAccess, ILanguageMappingAccess
    {

        /// <summary>
        /// Current specs document, read for TEST_MAPPING and DEFAULT_TEST_MAPPING. The item text
        /// there is a comma-separated test list keyed by component type or by Host_system.
        /// </summary>
        private XmlDocument specsData;
        /// <summary>
        /// Current tables document. COMPONENT_LAYER_TABLE keys are "component:layer" with an
        /// integer order as text. MEASUREMENT_LAYER_TABLE keys are "test:measure" with a
        /// comma-separated layer list as text. MEASUREMENT_ALERTS_TABLE holds alert texts for "_ex"
        /// tests.
        /// </summary>
        private XmlDocument tablesData;
        /// <summary>
        /// Main language document for plain and "_ag" tests: TYPE_NAME_MAPPING, LAYER_NAME_MAPPING,
        /// TEST_NAME_MAPPING, MEASURE_NAME_MAPPING and MEASUREMENT_ALERTS_MAPPING.
        /// </summary>
        private XmlDocument langData;
        /// <summary>
        /// Aggregate definitions. AGGREGATE_TEST maps an "_agx" test to a base test name, and
        /// COLUMN_NAME_MAPPING maps "aggTest:measure" to a "baseTest:baseMeasure" pair.
        /// </summary>
        private XmlDocument aggregateData;
        /// <summary>
        /// Language entries for "_agx" tests, keyed by the full test name or by "test:measure".
        /// </summary>
        private XmlDocument aggregateLangData;
        /// <summary>
        /// Language entries for "_rx" tests, including ALARM_DISPLAY_STRING, which serves as their
        /// alert text.
        /// </summary>
        private XmlDocument compositeLangData;

        /// <summary>
        /// Earlier versions of the documents above. They are read as fallbacks when a current
        /// mapping has been removed, and as the baseline when diffing for changes.
        /// </summary>
        private XmlDocument oldSpecsData;
        private XmlDocument oldTablesData;
        private XmlDocument oldAggregateData;
        private XmlDocument oldAggregateLangData;
        private XmlDocument oldCompositeLangData;

        /// <summary>
        /// Stores all eleven documents by reference without validating them, so a null document
        /// only fails when a method that reads it is called. The parameters interleave old and new
        /// documents, so callers must match positions exactly.
        /// </summary>
        public xmlConfigData(XmlDocument specsData, XmlDocument tablesData, XmlDocument langData,
                                XmlDocument oldSpecsData, XmlDocument oldTablesData,
                                XmlDocument aggregateData, XmlDocument aggregateLangData, XmlDocument oldAggregateData, XmlDocument oldAggregateLangData,
                                XmlDocument compositeLangData, XmlDocument oldCompositeLangData)
        {
            this.specsData = specsData;
            this.tablesData = tablesData;
            this.langData = langData;
            this.aggregateData = aggregateData;
            this.aggregateLangData = aggregateLangData;

            //old data
            this.oldSpecsData = oldSpecsData;
            this.oldTablesData = oldTablesData;
            this.oldAggregateData = oldAggregateData;
            this.oldAggregateLangData = oldAggregateLangData;
            //Composite data
            this.compositeLangData = compositeLangData;
            this.oldCompositeLangData = oldCompositeLangData;
        }

        /// <summary>
        /// Returns the TEST_MAPPING list for the component type, with names trimmed and "_cf" tests
        /// dropped; see GetTestMapping.
        /// </summary>
        public List<string> GetEnabledTestsForComponentType(string componentType)
        {
            return GetTestMapping(componentType, "TEST_MAPPING");
        }

        /// <summary>
        /// Same as GetEnabledTestsForComponentType, but reads DEFAULT_TEST_MAPPING.
        /// </summary>
        public List<string> GetDefaultTestsForComponentType(string componentType)
        {
            return GetTestMapping(componentType, "DEFAULT_TEST_MAPPING");
        }

        /// <summary>
        /// Splits the item text keyed by componentType in the given specs section. Example: " Cpu,
        /// Disk_cf ,Mem" yields ["Cpu","Mem"]. Precondition: the item must exist, since the
        /// selected node is dereferenced without a null check. Split keeps empty entries, so "a,,b"
        /// also adds an empty string.
        /// </summary>
        private List<string> GetTestMapping(string componentType, string section)
        {
            List<string> tests = new List<string>();
            foreach (string test in specsData.SelectSingleNode("//Sections/Section[@name='" + section + "']/item[@key='" + componentType + "']").InnerText.Split(','))
            {
                // The name is trimmed before the suffix test, so " Disk_cf " is still excluded.
                if (!test.Trim().EndsWith("_cf"))
                {
                    tests.Add(test.Trim());
                }
            }
            return tests;
        }

        public List<string> GetComponentTypeNames()
        {
            List<string> names = new List<string>();
            // Only TEST_MAPPING is read, so types present only in DEFAULT_TEST_MAPPING are not
            // listed. Keys are kept in document order, untrimmed and not deduplicated.
            XmlNodeList itemList = specsData.SelectNodes("//Sections/Section[@name='TEST_MAPPING']/item");
            foreach (XmlElement item in itemList)
            {
                string key = item.GetAttribute("key");
                // Skips the Host_system list, the Format:serverType item, and keys starting with
                // "#".
                if (!key.Equals("Host_system") &&
                    !key.Equals("Format:serverType") &&
                    !key.StartsWith("#"))
                {
                    names.Add(key);
                }
            }
            return names;
        }

        /// <summary>
        /// Checks whether a test is in the Host_system list of DEFAULT_TEST_MAPPING. An "_agx" test
        /// is first replaced by its base test from AGGREGATE_TEST, so an aggregate counts as
        /// host-system when its base test does.
        /// </summary>
        public bool IsHostSystemTest(string testName)
        {
            if (testName.EndsWith("_agx"))
            {
                XmlElement aggregateNode = (XmlElement)aggregateData.SelectSingleNode("//Sections/Section[@name='AGGREGATE_TEST']/item[@key=\"" + testName + "\"]");
                // Convert.ToString gives an empty string for a null reference and the type name
                // for a found element, so this works as a null check. Without an AGGREGATE_TEST
                // entry, the "_agx" name itself is compared.
                if (!Convert.ToString(aggregateNode).Equals(String.Empty))
                    testName = aggregateNode.InnerText;
            }

            bool hostSystemTest = false;
            // Precondition: the Host_system item must exist, since element is used without a null
            // check. Each list entry is trimmed and then compared exactly.
            XmlElement element = (XmlElement)specsData.SelectSingleNode("//Sections/Section[@name='DEFAULT_TEST_MAPPING']/item[@key='Host_system']");
            foreach (string test in element.InnerText.Split(','))
            {
                if (test.Trim().Equals(testName))
                {
                    hostSystemTest = true;
                    break;
                }
            }
            return hostSystemTest;
        }

        /// <summary>
        /// Builds a component display name, preferring a TYPE_NAME_MAPPING entry and otherwise
        /// tidying the type name. An "Agg_" prefix is stripped before the lookup unless the name
        /// ends in "_EX" (any case), and " Aggregate" is then appended to whichever result is
        /// returned.
        /// </summary>
        public string GetComponentDisplayName(string componentType)
        {
            bool isAggregate = false;
            // Example: "Agg_Web_server" sets isAggregate and looks up "Web_server".
            if (!componentType.ToUpper().EndsWith("_EX") && componentType.StartsWith("Agg_"))
            {
                isAggregate = true;
                componentType = componentType.Remove(0, 4);
            }
            XmlElement node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name=\"TYPE_NAME_MAPPING\"]/item[@key=\"" + componentType + "\"]");
            if (node != null)
            {
                // A mapped name also gets the suffix: a mapping "Web Server" for "Web_server"
                // yields "Web Server Aggregate" for "Agg_Web_server".
                if (isAggregate)
                    return (node.InnerText + " Aggregate");
                else
                    return node.InnerText;
            }
            else
            {
                // Fallback when no mapping exists. At most one server suffix is removed, checked
                // as "_server", then " server", then bare "server". Examples: "Mail_server" gives
                // "Mail", "Web server" gives "Web", "Appserver" gives "App", and "My_App_server"
                // gives "My App" once underscores become spaces.
                if (!componentType.ToUpper().EndsWith("_EX"))
                {
                    if (componentType.EndsWith("_server"))
                    {
                        componentType = componentType.Substring(0, componentType.LastIndexOf("_"));
                    }
                    else if (componentType.EndsWith(" server"))
                    {
                        componentType = componentType.Substring(0, componentType.LastIndexOf(" "));
                    }
                    else if (componentType.EndsWith("server"))
                    {
                        // A type named just "server" reduces to an empty string here.
                        componentType = componentType.Substring(0, componentType.LastIndexOf("server"));
                    }
                    componentType = componentType.Replace('_', ' ');
                    if (isAggregate)
                        return (componentType + " Aggregate");
                    else
                        return componentType;
                }
                else if (componentType.ToUpper().EndsWith("_EX") && componentType.StartsWith("Agg_"))
                {
                    // Reached only for "_EX" names, which kept their "Agg_" prefix at the top.
                    // Replace removes every "Agg_" occurrence, so "Agg_Db_EX" becomes "Db_EX
                    // Aggregate".
                    return componentType.Replace("Agg_", string.Empty) + " Aggregate";
                }
                else
                {
                    // Any other "_EX" name is returned unchanged, underscores included.
                    return componentType;
                }
            }
        }

        /// <summary>
        /// Returns the LAYER_NAME_MAPPING text if present. Otherwise underscores become spaces
        /// ("Network_Layer" gives "Network Layer"), except that names ending in "_EX" in any case
        /// are returned untouched.
        /// </summary>
        public string GetLayerDisplayName(string layerName)
        {
            XmlElement node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name='LAYER_NAME_MAPPING']/item[@key=\"" + layerName + "\"]");
            if (node != null)
            {
                return node.InnerText;
            }
            else
            {
                if (!layerName.ToUpper().EndsWith("_EX"))
                {
                    return layerName.Replace('_', ' ');
                }
                else
                {
                    return layerName;
                }
            }
        }

        /// <summary>
        /// Resolves a test display name by suffix. Plain tests are looked up directly, "_ag" tests
        /// by their base name with " Aggregate" appended, "_agx" in the aggregate language document
        /// and "_rx" in the composite one, while "_ex" skips the lookup. When nothing is found, the
        /// untouched original in defaultTestName is tidied below.
        /// </summary>
        public string GetTestDisplayName(string testName)
        {
            string defaultTestName = testName;
            // The suffix checks here are lowercase, so a name ending "_EX" in capitals is looked
            // up as a plain test but still skips the later tidying.
            if (!testName.EndsWith("_ag") && !testName.EndsWith("_agx") && !testName.EndsWith("_ex") && !testName.EndsWith("_rx"))
            {
                XmlElement node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + testName + "\"]");
                if (node != null)
                {
                    return node.InnerText;
                }
            }
            else
            {
                if (testName.EndsWith("_ag"))
                {
                    // Removes the three characters "_ag" starting at the last underscore, so
                    // "CpuTest_ag" becomes "CpuTest".
                    testName = testName.Remove(testName.LastIndexOf('_'), 3);
                    XmlElement node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + testName + "\"]");
                    if (node != null)
                    {
                        return node.InnerText + " Aggregate";
                    }
                }
                else if (testName.EndsWith("_agx"))
                {
                    // The "_agx" entry is keyed by the full name including its suffix, and its
                    // text is returned as is, with no " Aggregate" added.
                    XmlElement node = (XmlElement)aggregateLangData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + testName + "\"]");
                    if (node != null)
                    {
                        return node.InnerText;
                    }
                }
                else if (testName.EndsWith("_rx"))
                {
                    XmlElement node = (XmlElement)compositeLangData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + testName + "\"]");
                    if (node != null)
                    {
                        return node.InnerText;
                    }
                }
            }
            // Fallback rules. Names ending "_ex" in any case stay unchanged. Plain names lose a
            // trailing "Test" ("DiskTest" gives "Disk"). "_ag" names lose "_ag" and "Test" and
            // gain " Aggregate" ("CpuTest_ag" gives "Cpu Aggregate"). "_agx" and "_rx" names fall
            // through unchanged.
            if (!defaultTestName.ToUpper().EndsWith("_EX"))
            {
                //aggregate/external test mapping not found, modify the test name and return. (old behaviour) 
                if (!defaultTestName.EndsWith("_ag") && !defaultTestName.EndsWith("_agx"))
                {
                    if (defaultTestName.EndsWith("Test"))
                    {
                        // The name is known to end with "Test", so LastIndexOf finds that trailing
                        // occurrence and not an earlier one.
                        defaultTestName = defaultTestName.Substring(0, defaultTestName.LastIndexOf("Test"));
                    }
                }
                else if (defaultTestName.EndsWith("_ag"))
                {
                    defaultTestName = defaultTestName.Remove(defaultTestName.LastIndexOf('_'), 3);
                    if (defaultTestName.EndsWith("Test"))
                    {
                        defaultTestName = defaultTestName.Substring(0, defaultTestName.LastIndexOf("Test"));
                    }
                    defaultTestName += " Aggregate";
                }
            }
            return defaultTestName;
        }

        /// <summary>
        /// Finds "_agx" and "_rx" tests whose display name in the current language document differs
        /// from the old one, using an ordinal, case-sensitive comparison. A test is reported only
        /// when both the current and old entries exist, and tests with other suffixes are never
        /// reported.
        /// </summary>
        public List<string> GetDisplayNameChangedTests(List<string> testNames)
        {
            List<string> modifiedTest = new List<string>();
            foreach (string test in testNames)
            {
                if (test.EndsWith("_agx"))
                {
                    XmlElement node = (XmlElement)aggregateLangData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + test + "\"]");
                    if (node != null)
                    {
                        string newAggregateDisplayName = node.InnerText;
                        XmlElement oldNode = (XmlElement)oldAggregateLangData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + test + "\"]");
                        if (oldNode != null)
                        {
                            string oldAggregateDisplayName = oldNode.InnerText;
                            if (!newAggregateDisplayName.Equals(oldAggregateDisplayName))
                            {
                                modifiedTest.Add(test);
                            }
                        }

                    }
                }
                else if (test.EndsWith("_rx"))
                {
                    XmlElement node = (XmlElement)compositeLangData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + test + "\"]");
                    if (node != null)
                    {
                        string newCompositeDisplayName = node.InnerText;
                        XmlElement oldNode = (XmlElement)oldCompositeLangData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + test + "\"]");
                        if (oldNode != null)
                        {
                            string oldCompositeDisplayName = oldNode.InnerText;
                            if (!newCompositeDisplayName.Equals(oldCompositeDisplayName))
                            {
                                modifiedTest.Add(test);
                            }
                        }

                    }
                }
            }
            return modifiedTest;
        }

        /// <summary>
        /// Compares against caller-supplied names (test name to stored display name) instead of the
        /// old documents. Tests missing from the dictionary or from the current language document
        /// are skipped. A null or empty stored name differs from any non-empty current name, so
        /// such a test is reported.
        /// </summary>
        public List<string> GetDisplayNameChangedTests(List<string> testNames, Dictionary<string, string> mpTestwithDisplayNames)
        {
            List<string> modifiedTest = new List<string>();
            foreach (string test in testNames)
            {
                if (test.EndsWith("_agx"))
                {
                    if (mpTestwithDisplayNames.ContainsKey(test))
                    {
                        XmlElement node = (XmlElement)aggregateLangData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + test + "\"]");
                        if (node != null && !node.InnerText.Equals(mpTestwithDisplayNames[test]))
                        {
                            modifiedTest.Add(test);
                        }
                    }
                }
                else if (test.EndsWith("_rx"))
                {
                    if (mpTestwithDisplayNames.ContainsKey(test))
                    {
                        XmlElement node = (XmlElement)compositeLangData.SelectSingleNode("//Sections/Section[@name=\"TEST_NAME_MAPPING\"]/item[@key=\"" + test + "\"]");
                        if (node != null && !node.InnerText.Equals(mpTestwithDisplayNames[test]))
                        {
                            modifiedTest.Add(test);
                        }
                    }
                }
            }
            return modifiedTest;
        }

        /// <summary>
        /// Resolves a measure display name from the "test:measure" key, routing by suffix as
        /// GetTestDisplayName does. "_ag" keys are first translated through COLUMN_NAME_MAPPING to
        /// a base pair, which is then looked up in the main language document. "_agx" and "_rx" try
        /// the current document first, then old data, so a removed mapping keeps its last name.
        /// "_ex" tests have no lookup and go straight to the fallback.
        /// </summary>
        public string GetMeasureDisplayName(string testName, string measureName)
        {
            if (!testName.EndsWith("_ag") && !testName.EndsWith("_agx") && !testName.EndsWith("_ex") && !testName.EndsWith("_rx"))
            {
                XmlElement node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                if (node != null)
                {
                    return node.InnerText;
                }
            }
            else
            {
                if (testName.EndsWith("_ag"))
                {
                    XmlElement node = (XmlElement)aggregateData.SelectSingleNode("//Sections/Section[@name=\"COLUMN_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                    if (node != null)
                    {
                        // Precondition: the mapping text must contain a colon, since tokens[1] is
                        // read. For "CpuTest_ag:Load" mapped to "CpuTest:Load", the second lookup
                        // uses the key "CpuTest:Load"; anything after a second colon is ignored.
                        string[] tokens = node.InnerText.Split(':');
                        testName = tokens[0];
                        measureName = tokens[1];
                        node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                        if (node != null)
                        {
                            return node.InnerText;
                        }
                    }
                }
                else if (testName.EndsWith("_agx"))
                {
                    XmlElement node = (XmlElement)aggregateLangData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                    if (node != null)
                    {
                        return node.InnerText;
                    }
                    else
                    {
                        // if the measure mapping is removed, the old measure should be used.
                        node = (XmlElement)oldAggregateData.SelectSingleNode("//Sections/Section[@name=\"COLUMN_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                        // The fallback uses the old aggregate column mapping and not the old
                        // language document. The name therefore resolves through the base measure
                        // in the current main language document.
                        if (node != null)
                        {
                            string[] tokens = node.InnerText.Split(':');
                            testName = tokens[0];
                            measureName = tokens[1];
                            node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                            if (node != null)
                            {
                                return node.InnerText;
                            }
                        }
                    }
                }
                else if (testName.EndsWith("_rx"))
                {
                    XmlElement node = (XmlElement)compositeLangData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                    if (node != null)
                    {
                        return node.InnerText;
                    }
                    else
                    {
                        // Composite tests fall back to the old composite language document
                        // directly, with no column translation.
                        node = (XmlElement)oldCompositeLangData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                        if (node != null)
                            return node.InnerText;
                    }
                }
            }
            //hack: ideally we should log this scenario, but logging here leads to lot of logging
            measureName = measureName.Replace("_", " ");
            // If a column mapping was found but the language lookup then failed, measureName
            // already holds the base measure from that mapping. In every fallback its underscores
            // have just become spaces, so "Free_space" is returned as "Free space".
            return measureName;
        }
        /// <summary>
        /// Lists measures of an "_agx" or "_rx" test whose display name differs between the old and
        /// current language documents. Measures come from the current tables document via
        /// GetMeasures, and a measure needs an entry in both documents to be reported. Any other
        /// suffix yields an empty list.
        /// </summary>
        public List<String> GetDisplayNameChangedMeasures(String testName)
        {
            List<String> modifiedMeasures = new List<string>();
            if (testName.EndsWith("_agx"))
            {
                foreach (string measure in GetMeasures(testName))
                {
                    XmlElement oldNode = (XmlElement)oldAggregateLangData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measure + "\"]");
                    XmlElement newNode = (XmlElement)aggregateLangData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measure + "\"]");
                    if (oldNode != null && newNode != null && !oldNode.InnerText.Equals(newNode.InnerText))
                    {
                        modifiedMeasures.Add(measure);
                    }
                }
            }
            else if (testName.EndsWith("_rx"))
            {
                foreach (string measure in GetMeasures(testName))
                {
                    XmlElement oldNode = (XmlElement)oldCompositeLangData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measure + "\"]");
                    XmlElement newNode = (XmlElement)compositeLangData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measure + "\"]");
                    if (oldNode != null && newNode != null && !oldNode.InnerText.Equals(newNode.InnerText))
                    {
                        modifiedMeasures.Add(measure);
                    }
                }
            }
            return modifiedMeasures;
        }

        /// <summary>
        /// Compares current display names with caller-supplied ones (measure to stored name). A
        /// measure is reported when the current entry exists, the stored name is non-empty and the
        /// two differ. The Contains check lists a measure once even if GetMeasures returns it
        /// several times.
        /// </summary>
        public List<String> GetDisplayNameChangedMeasures(String testName, Dictionary<string, string> mpTestMeasures)
        {
            List<String> modifiedMeasures = new List<String>();
            if (testName.EndsWith("_agx"))
            {
                foreach (string measure in GetMeasures(testName))
                {
                    XmlElement newNode = (XmlElement)aggregateLangData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measure + "\"]");

                    if (newNode != null)
                    {
                        if (mpTestMeasures.ContainsKey(measure))
                        {
                            string newMeasureDisplayName = newNode.InnerText;
                            string oldMeasureDisplayName = mpTestMeasures[measure];
                            if (!String.IsNullOrEmpty(oldMeasureDisplayName) && newMeasureDisplayName != oldMeasureDisplayName)
                            {
                                if (!modifiedMeasures.Contains(measure))
                                {
                                    modifiedMeasures.Add(measure);
                                }
                            }
                        }
                    }
                }
            }
            else if (testName.EndsWith("_rx"))
            {
                foreach (String measure in GetMeasures(testName))
                {
                    XmlElement newNode = (XmlElement)compositeLangData.SelectSingleNode("//Sections/Section[@name=\"MEASURE_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measure + "\"]");

                    if (newNode != null)
                    {
                        if (mpTestMeasures.ContainsKey(measure))
                        {
                            string newMeasureDisplayName = newNode.InnerText;
                            string oldMeasureDisplayName = mpTestMeasures[measure];
                            if (!String.IsNullOrEmpty(oldMeasureDisplayName) && newMeasureDisplayName != oldMeasureDisplayName)
                            {
                                if (!modifiedMeasures.Contains(measure))
                                {
                                    modifiedMeasures.Add(measure);
                                }
                            }
                        }
                    }
                }
            }
            return modifiedMeasures;
        }


        /// <summary>
        /// Lists measures whose alert description differs from the caller-supplied one. For "_ex"
        /// the current text is the MEASUREMENT_ALERTS_TABLE entry, or the measure name with spaces
        /// for underscores when absent, as GetAlertDescription does. "_rx" requires a non-empty
        /// ALARM_DISPLAY_STRING entry. Empty stored descriptions are never reported, and other
        /// suffixes return an empty list.
        /// </summary>
        public List<string> GetAlertDescriptionChangedMeasures(string testName, Dictionary<string, string> mpTestMeasures)
        {
            List<string> modifiedMeasures = new List<string>();
            if (testName.EndsWith("_ex"))
            {
                foreach (string measure in GetMeasures(testName))
                {
                    // Example: measure "Disk_free" with no table entry is compared as "Disk free".
                    string newMeasureDescriptionName = measure.Replace("_", " ");
                    XmlElement newNode = (XmlElement)tablesData.SelectSingleNode("//Sections/Section[@name=\"MEASUREMENT_ALERTS_TABLE\"]/item[@key=\"" + testName + ":" + measure + "\"]");
                    if (newNode != null)
                    {
                        newMeasureDescriptionName = newNode.InnerText;
                    }
                    //perform comparisons only if mapping is present for this measure in mapping file
                    if (mpTestMeasures.ContainsKey(measure))
                    {
                        string oldMeasureDescriptionName = mpTestMeasures[measure];
                        if (!String.IsNullOrEmpty(oldMeasureDescriptionName) && newMeasureDescriptionName != oldMeasureDescriptionName)
                        {
                            if (!modifiedMeasures.Contains(measure))
                            {
                                modifiedMeasures.Add(measure);
                            }
                        }
                    }
                }
            }
            else if (testName.EndsWith("_rx"))
            {
                foreach (string measure in GetMeasures(testName))
                {
                    if (mpTestMeasures.ContainsKey(measure))
                    {
                        XmlElement newNode = (XmlElement)compositeLangData.SelectSingleNode("//Sections/Section[@name=\"ALARM_DISPLAY_STRING\"]/item[@key=\"" + testName + ":" + measure + "\"]");
                        if (newNode != null)
                        {
                            string newMeasureDescriptionName = newNode.InnerText;
                            string oldMeasureDescriptionName = mpTestMeasures[measure];
                            if (!String.IsNullOrEmpty(oldMeasureDescriptionName) && !String.IsNullOrEmpty(newMeasureDescriptionName) && newMeasureDescriptionName != oldMeasureDescriptionName)
                            {
                                if (!modifiedMeasures.Contains(measure))
                                {
                                    modifiedMeasures.Add(measure);
                                }
                            }
                        }
                    }
                }
            }
            return modifiedMeasures;
        }

        /// <summary>
        /// Returns alert text for a test measure, routing as GetMeasureDisplayName does,
        /// "_ag"/"_agx" column translation included, but reading MEASUREMENT_ALERTS_MAPPING. "_ex"
        /// reads MEASUREMENT_ALERTS_TABLE from the tables document, and "_rx" reads
        /// ALARM_DISPLAY_STRING. Neither of those two has an old-data fallback.
        /// </summary>
        public string GetAlertDescription(string testName, string measureName)
        {
            if (!testName.EndsWith("_ag") && !testName.EndsWith("_agx") && !testName.EndsWith("_ex") && !testName.EndsWith("_rx"))
            {
                XmlElement node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name=\"MEASUREMENT_ALERTS_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                if (node != null)
                {
                    return node.InnerText;
                }
            }
            else
            {
                if (testName.EndsWith("_ag"))
                {
                    XmlElement node = (XmlElement)aggregateData.SelectSingleNode("//Sections/Section[@name=\"COLUMN_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                    if (node != null)
                    {
                        string[] tokens = node.InnerText.Split(':');
                        testName = tokens[0];
                        measureName = tokens[1];
                        node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name=\"MEASUREMENT_ALERTS_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                        if (node != null)
                        {
                            return node.InnerText;
                        }
                    }
                }
                else if (testName.EndsWith("_agx"))
                {
                    XmlElement node = (XmlElement)aggregateLangData.SelectSingleNode("//Sections/Section[@name=\"MEASUREMENT_ALERTS_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                    if (node != null)
                    {
                        return node.InnerText;
                    }
                    else
                    {
                        // if the measure mapping is removed, the old measure should be used.
                        node = (XmlElement)oldAggregateData.SelectSingleNode("//Sections/Section[@name=\"COLUMN_NAME_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                        if (node != null)
                        {
                            string[] tokens = node.InnerText.Split(':');
                            testName = tokens[0];
                            measureName = tokens[1];
                            node = (XmlElement)langData.SelectSingleNode("//Sections/Section[@name=\"MEASUREMENT_ALERTS_MAPPING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                            if (node != null)
                            {
                                return node.InnerText;
                            }
                        }
                    }
                }
                else if (testName.EndsWith("_ex"))
                {
                    XmlElement node = (XmlElement)tablesData.SelectSingleNode("//Sections/Section[@name=\"MEASUREMENT_ALERTS_TABLE\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                    if (node != null)
                    {
                        return node.InnerText;
                    }
                }
                else if (testName.EndsWith("_rx"))
                {
                    XmlElement node = (XmlElement)compositeLangData.SelectSingleNode("//Sections/Section[@name=\"ALARM_DISPLAY_STRING\"]/item[@key=\"" + testName + ":" + measureName + "\"]");
                    if (node != null)
                    {
                        return node.InnerText;
                    }
                }
            }
            // Same fallback as GetMeasureDisplayName: underscores become spaces, possibly on a
            // base measure name taken from a column mapping.
            return measureName.Replace("_", " ");
        }

        /// <summary>
        /// Collects the layer part of every COMPONENT_LAYER_TABLE key, across all components.
        /// Precondition: every key must contain a colon, since tokens[1] is read.
        /// </summary>
        public List<string> GetAllLayers()
        {
            XmlNodeList itemList = tablesData.SelectNodes("//Sections/Section[@name='COMPONENT_LAYER_TABLE']/item");
            string[] tokens = null;
            List<string> layerNames = new List<string>();
            foreach (XmlElement item in itemList)
            {
                tokens = item.GetAttribute("key").Split(':');
                layerNames.Add(tokens[1]);
            }
            // Distinct removes layers that several components share.
            layerNames = layerNames.Distinct().ToList();
            return layerNames;
        }

        /// <summary>
        /// Returns the component's ordered current layers. When isIncludeRemovedLayers is set,
        /// layers found only in the old tables document are appended after them, in old-document
        /// order. Stripping "Agg_" makes an aggregate share its base component's layers.
        /// </summary>
        public List<string> GetLayers(string componentType, bool isIncludeRemovedLayers = false)
        {

            List<string> layerNames = new List<string>();
            if (componentType.StartsWith("Agg_"))
            {
                componentType = componentType.Substring(4);
            }

            // Binds to the one-argument overload, because C# prefers a candidate that needs no
            // default arguments; the call therefore does not recurse.
            layerNames = GetLayers(componentType);

            if (isIncludeRemovedLayers == true)
            {
                // The colon in the starts-with pattern limits matches to this exact component:
                // "Web" matches "Web:Http" but not "WebApp:Http".
                XmlNodeList itemList = oldTablesData.SelectNodes("//Sections/Section[@name='COMPONENT_LAYER_TABLE']/item[starts-with(@key,'" + componentType + ":')]");
                foreach (XmlElement item in itemList)
                {
                    if (item.GetAttribute("key").Contains(componentType))
                    {
                        string layerName = item.GetAttribute("key").Split(':')[1];
                        if (!layerNames.Contains(layerName))
                        {
                            layerNames.Add(layerName);
                        }
                    }
                }
            }
            return layerNames;
        }
        /// <summary>
        /// Orders a component's current layers by the integer in each item's text, highest first.
        /// Example: Http=1, Tcp=3, Disk=2 gives Tcp, Disk, Http. Items with empty text are skipped.
        /// Non-empty text must parse as an integer, because Convert.ToInt32 throws otherwise.
        /// </summary>
        public List<string> GetLayers(string componentType)
        {
            Dictionary<int, string> mappings = new Dictionary<int, string>();
            List<string> layerNames = new List<string>();
            List<string> duplicateLayerNames = new List<string>();
            if (componentType.StartsWith("Agg_"))
            {
                componentType = componentType.Substring(4);
            }

            XmlNodeList itemList = tablesData.SelectNodes("//Sections/Section[@name='COMPONENT_LAYER_TABLE']/item[starts-with(@key,'" + componentType + ":')]");
            foreach (XmlElement item in itemList)
            {
                if (item.GetAttribute("key").Contains(componentType))
                {
                    string[] tokens = item.GetAttribute("key").Split(':');
                    string order = item.InnerText;
                    if (!string.IsNullOrEmpty(order) && tokens != null && tokens.Length > 1)
                    {
                        string layerName = tokens[1];
                        // When two layers share an order number, the first keeps that slot. Later
                        // ones are logged and collected, then appended after the ordered list if
                        // not already in it.
                        if (!mappings.ContainsKey(Convert.ToInt32(order)))
                        {
                            mappings.Add(Convert.ToInt32(order), layerName);
                        }
                        else
                        {
                            Common.Utilities.Logger.Debug("Duplicate Layer ID Found and Handled for " + componentType + ":" + layerName + ". Same ID (" + order + ") associated for more than one Layers in Tables.ini.");
                            duplicateLayerNames.Add(layerName);
                        }
                    }
                }
            }
            // Sorting ascending and then reversing gives descending order.
            List<Int32> knownOrders = mappings.Keys.ToList<int>();
            knownOrders.Sort();
            knownOrders.Reverse();
            foreach (int order in knownOrders)
            {
                layerNames.Add(mappings[order]);
            }
            if (duplicateLayerNames != null && duplicateLayerNames.Count > 0)
            {
                foreach (String duplicateLayerName in duplicateLayerNames)
                {
                    if (!layerNames.Contains(duplicateLayerName))
                    {
                        layerNames.Add(duplicateLayerName);
                    }
                }
            }
            return layerNames;
        }

        /// <summary>
        /// Joins the layer lists of every MEASUREMENT_LAYER_TABLE item for the test into one
        /// comma-separated string, then splits and deduplicates. Example: items "Http,Tcp" and
        /// "Tcp,Os" give ",Http,Tcp,Tcp,Os", then Http, Tcp, Os; empty entries, the leading one
        /// included, are dropped. Entries are not trimmed, so " Tcp" and "Tcp" stay distinct.
        /// </summary>
        public List<string> GetLayersForTest(string testName)
        {
            List<string> layerNames = new List<string>();
            string tempNames = String.Empty;
            XmlNodeList itemList = tablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            foreach (XmlElement item in itemList)
            {
                if (item.GetAttribute("key").Contains(testName + ":"))
                {
                    tempNames = tempNames + "," + item.InnerText;
                }
            }
            char[] tokens = new char[] { ',' };
            layerNames = tempNames.Split(tokens, StringSplitOptions.RemoveEmptyEntries).Distinct().ToList();
            return layerNames;
        }

        /// <summary>
        /// Lists tests that have any measure mapped to the given layer, each test once and in
        /// first-seen order.
        /// </summary>
        public List<string> GetTests(string layerName)
        {
            List<string> testNames = new List<string>();
            string[] tokens;
            // contains() is only a substring prefilter, so "Net" also selects items listing
            // "Network". The exact comparison of each untrimmed split entry below does the real
            // match.
            XmlNodeList itemList = tablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[contains(text(),'" + layerName + "')]");
            foreach (XmlElement item in itemList)
            {
                foreach (string name in item.InnerText.Split(','))
                {
                    if (name.Equals(layerName))
                    {
                        // The test name is the trimmed part of the key before its first colon.
                        tokens = item.GetAttribute("key").Split(':');
                        if (!testNames.Contains(tokens[0].Trim()))
                        {
                            testNames.Add(tokens[0].Trim());
                        }
                    }
                }
            }
            return testNames;
        }

        /// <summary>
        /// Returns the trimmed measure part of each MEASUREMENT_LAYER_TABLE key for the test, in
        /// document order, with duplicates kept. The "test:" pattern guarantees a colon, so
        /// tokens[1] exists, and it stops "Cpu" from matching "CpuLoad:..." keys.
        /// </summary>
        public List<string> GetMeasures(string testName)
        {
            List<string> names = new List<string>();
            XmlNodeList itemList = tablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            foreach (XmlElement item in itemList)
            {
                string[] tokens = item.GetAttribute("key").Split(':');
                names.Add(tokens[1].Trim());
            }
            return names;
        }

        /// <summary>
        /// Returns measures present for the test in the current tables document but absent from the
        /// old one. Names are not trimmed here.
        /// </summary>
        public List<string> GetAddedMeasures(string testName)
        {
            List<string> measureNames = new List<string>();

            // get the old measures
            string oldMeasures = String.Empty;
            XmlNodeList oldItemList = oldTablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            foreach (XmlElement item in oldItemList)
            {
                string[] tokens = item.GetAttribute("key").Split(':');
                // Old names are joined as "::A::B::", so testing for "::X::" matches whole names
                // only: "Disk" is not found in "::DiskFree::".
                oldMeasures = oldMeasures + "::" + tokens[1];
            }
            // The closing delimiter lets the last name match too. With no old measures the string
            // is "::", and every current measure counts as added.
            oldMeasures = oldMeasures + "::";
            // get the new measures. Check whether any new measures has been added
            XmlNodeList itemList = tablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            foreach (XmlElement item in itemList)
            {
                string[] tokens = item.GetAttribute("key").Split(':');
                if (!(oldMeasures.Contains("::" + tokens[1] + "::")))
                {
                    measureNames.Add(tokens[1]);
                }
            }
            return measureNames;
        }


        /// <summary>
        /// Same diff, but against a caller-supplied measure list instead of the old document. With
        /// an empty list, every current measure is returned.
        /// </summary>
        public List<string> GetAddedMeasures(string testName, List<string> mpTestMeasures)
        {
            List<string> measureNames = new List<string>();
            //get the database measures
            string databaseMeasures = string.Empty;
            foreach (string tempMeasure in mpTestMeasures)
            {
                databaseMeasures = databaseMeasures + "::" + tempMeasure;
            }
            databaseMeasures = databaseMeasures + "::";
            // get the current config files measures. Check whether any measures has been added
            XmlNodeList itemList = tablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            foreach (XmlElement item in itemList)
            {
                string[] tokens = item.GetAttribute("key").Split(':');
                if (tokens.Length > 1 && !(databaseMeasures.Contains("::" + tokens[1] + "::")))
                {
                    measureNames.Add(tokens[1]);
                }
            }
            return measureNames;
        }

        //---------------------------
        //remove mesure 
        //---------------------------
        public List<string> GetRemovedMeasures(string testName)
        {
            // Reverse of GetAddedMeasures: measures listed for the test in the old tables document
            // but absent from the current one, using the same "::"-delimited whole-name matching.
            List<string> removedMeasureNames = new List<string>();

            // get the current measures
            string currentMeasures = string.Empty;
            XmlNodeList currentItemList = tablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            foreach (XmlElement item in currentItemList)
            {
                string[] tokens = item.GetAttribute("key").Split(':');
                currentMeasures = currentMeasures + "::" + tokens[1];
            }
            currentMeasures = currentMeasures + "::";
            // get the old measures. Check whether any measures has been removed
            XmlNodeList itemList = oldTablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            foreach (XmlElement item in itemList)
            {
                string[] tokens = item.GetAttribute("key").Split(':');
                if (!(currentMeasures.Contains("::" + tokens[1] + "::")))
                {
                    removedMeasureNames.Add(tokens[1]);
                }
            }
            return removedMeasureNames;
        }

        /// <summary>
        /// Returns the caller-supplied measures no longer present for the test in the current
        /// tables document, in the caller's order. A duplicated input name is returned as many
        /// times as it appears.
        /// </summary>
        public List<string> GetRemovedMeasures(string testName, List<string> mpTestMeasures)
        {
            List<string> removedMeasureNames = new List<string>();

            // get the current measures
            string currentMeasures = string.Empty;
            XmlNodeList currentItemList = tablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            foreach (XmlElement item in currentItemList)
            {
                string[] tokens = item.GetAttribute("key").Split(':');
                currentMeasures = currentMeasures + "::" + tokens[1];
            }
            currentMeasures = currentMeasures + "::";
            // get the database measures. Check whether any measures has been removed
            foreach (string tempMeasure in mpTestMeasures)
            {
                if (!(currentMeasures.Contains("::" + tempMeasure + "::")))
                {
                    removedMeasureNames.Add(tempMeasure);
                }
            }
            return removedMeasureNames;
        }


        /// <summary>
        /// Returns the known component layers named in the first MEASUREMENT_LAYER_TABLE item for
        /// the test that names any of them. All known layers in that item are returned, and later
        /// items are ignored.
        /// </summary>
        public List<string> GetLayerNames(string testName, string componentType, bool checkOldConfigData = true)
        {
            List<string> layerNames = new List<string>();
            bool layerFound = false;
            XmlNodeList itemList = tablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            List<string> knownLayers = GetLayers(componentType);
            foreach (XmlElement item in itemList)
            {
                foreach (string name in item.InnerText.Split(','))
                {
                    if (knownLayers.Contains(name))
                    {
                        string layer = name.Trim();
                        layerNames.Add(layer);
                        layerFound = true;
                    }
                }
                if (layerFound)
                {
                    break;
                }
            }
            // if we haven't found any valid layer, then try to get the layer from old mapping
            if (layerNames.Count.Equals(0) & checkOldConfigData)
            {
                // Fallback when nothing matched. The old document is scanned against layers that
                // include those existing only in old tables, so a test whose layer was removed
                // still resolves. The & on two plain bools behaves like && here.
                itemList = oldTablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
                knownLayers = GetLayers(componentType, true);
                foreach (XmlElement item in itemList)
                {
                    foreach (string name in item.InnerText.Split(','))
                    {
                        if (knownLayers.Contains(name))
                        {
                            string layer = name.Trim();
                            layerNames.Add(layer);
                            layerFound = true;
                        }
                    }
                    if (layerFound)
                    {
                        break;
                    }
                }
            }

            // Distinct removes repeats when an item lists the same layer twice.
            layerNames = layerNames.Distinct().ToList();
            return layerNames;
        }

        /// <summary>
        /// Single-layer form of GetLayerNames: returns the first known layer in the first matching
        /// item, trying old data in the same way. Returns null when nothing matches, or when the
        /// current data has no match and checkOldConfigData is false.
        /// </summary>
        public string GetLayerName(string testName, string componentType, bool checkOldConfigData = true)
        {
            string layer = null;
            bool layerFound = false;
            XmlNodeList itemList = tablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
            List<string> knownLayers = GetLayers(componentType);
            foreach (XmlElement item in itemList)
            {
                foreach (string name in item.InnerText.Split(','))
                {
                    if (knownLayers.Contains(name))
                    {
                        layer = name.Trim();
                        layerFound = true;
                        break;
                    }
                }
                if (layerFound)
                {
                    break;
                }
            }
            // if we haven't found any valid layer, then try to get the layer from old mapping
            if (layerFound.Equals(false) & checkOldConfigData)
            {
                itemList = oldTablesData.SelectNodes("//Sections/Section[@name='MEASUREMENT_LAYER_TABLE']/item[starts-with(@key,'" + testName + ":')]");
                knownLayers = GetLayers(componentType, true);
                foreach (XmlElement item in itemList)
                {
                    foreach (string name in item.InnerText.Split(','))
                    {
                        if (knownLayers.Contains(name))
                        {
                            layer = name.Trim();
                            layerFound = true;
                            break;
                        }
                    }
                    if (layerFound)
                    {
                        break;
                    }
                }
            }
            return layer;
        }

        /// <summary>
        /// Intersects the layer's tests, from GetTests, with the caller's enabled list, keeping
        /// GetTests order. A test appearing twice in enabledTests is added twice.
        /// </summary>
        public List<string> GetEnabledTestsForLayer(string layerName, List<string> enabledTests)
        {
            List<string> modifiedEnabledTests = new List<string>();
            List<string> tests = GetTests(layerName);
            foreach (string tempTest in tests)
            {
                foreach (string enabledTest in enabledTests)
                {
                    if (enabledTest.Equals(tempTest))
                    {
                        modifiedEnabledTests.Add(enabledTest);
                    }
                }
            }
            return modifiedEnabledTests;
        }
    }
}
