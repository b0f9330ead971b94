/*
 * Runs each data provider once against the configured manager and prints what it gives:
 * configuration, discovery, state, unknown state, UI-publish data and redundancy. Along the way it
 * saves the discovery, state, unknown-state and UI-publish copies, then closes the first unhealthy
 * alert and stops. Initialize must succeed before any provider is fetched, and every
 * Get...Provider call is passed the same manager ID. The configuration is read first because the
 * state queries take it as an argument to build their measure paths. The process returns 0 when it
 * runs through and 1 when initialization fails.
 */
using System;
using System.Collections.Generic;
using zenroTia.Common.Config;
using zenroTia.Manager.Data;

namespace Example
{
    /// <summary>Plays the library's caller: uses each provider against the manager of App.config and prints what it returns.</summary>
    public static class Program
    {
        public static int Main()
        {
            eGManagerConfiguration settings = new eGManagerConfiguration();
            // The ID keys every provider lookup below; the URL, user and password of the same
            // settings object are reused for the direct connection at the end.
            string managerId = settings.eGManagerID;
            // The end-to-end tests expect every provider to be found by this ID once Initialize
            // has returned true.
            if (!DataProviderManager.Initialize())
            {
                Console.WriteLine("Initialize failed: see the reason logged above.");
                return 1;
            }
            Console.WriteLine("Initialize: connected to " + settings.eGManagerURL);

            ConfigDataProvider configProvider = DataProviderManager.GetConfigDataProvider(managerId);
            // Referesh returns whether the configuration was fetched; the result is printed but
            // not checked, so GetData still runs when it is false.
            Console.WriteLine("\n== Configuration (Referesh: " + configProvider.Referesh() + ")");
            IConfigAccess config = configProvider.GetData();
            foreach (string type in config.GetComponentTypeNames())
            {
                // Each line gives a component type's display name, its layers (highest number
                // first, per the unit tests) and its enabled tests mapped through
                // GetTestDisplayName.
                Console.WriteLine(type + " = " + config.GetComponentDisplayName(type) + "; layers: " + string.Join(", ", config.GetLayers(type))
                    + "; tests: " + string.Join(", ", config.GetEnabledTestsForComponentType(type).ConvertAll(config.GetTestDisplayName)));
            }

            DiscoveryDataProvider discoveryProvider = DataProviderManager.GetDisocveryDataProvider(managerId);
            IDiscoveryDataAccess discovery = discoveryProvider.GetData();
            Console.WriteLine("\n== Discovery");
            foreach (Component component in discovery.GetAllComponents())
            {
                // Formats each test with its descriptors, e.g.
                // OraTablespaceTest(SYSTEM,USERS,TEMP); a test without descriptors prints as
                // "Name()".
                List<string> tests = discovery.GetTests(component).ConvertAll(test =>
                    test + "(" + string.Join(",", discovery.GetDescriptors(test, component)) + ")");
                Console.WriteLine(component.Name + " [" + component.Type + "] " + component.IP + ": " + string.Join(" ", tests));
            }
            // Added and removed are judged against the copy saved by an earlier run, so they must
            // be read before the save below replaces that copy.
            Console.WriteLine("added since last run: " + string.Join(", ", discovery.GetAddedComponents().ConvertAll(c => c.Name)));
            Console.WriteLine("removed since last run: " + string.Join(", ", discovery.GetRemovedComponents().ConvertAll(c => c.Name)));
            Console.WriteLine("saved: " + discoveryProvider.saveCurrentData());

            StateDataProvider stateProvider = DataProviderManager.GetStateDataProvider(managerId);
            IStateDataAccess state = stateProvider.GetData();
            Console.WriteLine("\n== State");
            // Each entry is a list whose [0] is the measure path, [1] the state such as Critical
            // and [2] the alert text; the list is kept for the close step at the end.
            List<List<string>> unhealthy = state.GetUnhealthyMeasures(config);
            foreach (List<string> measure in unhealthy)
            {
                Console.WriteLine(measure[1] + " " + measure[0] + ": " + measure[2]);
            }
            // Like the discovery lists, new and became-healthy compare with the saved state, so
            // they come before the save.
            Console.WriteLine("new since last run: " + string.Join("; ", state.GetNewUnhealthyMeasures(config).ConvertAll(m => m[0])));
            Console.WriteLine("became healthy since last run: " + string.Join("; ", state.GetMeasuresBecameHealthy(config)));
            Console.WriteLine("saved: " + stateProvider.saveCurrentData());

            UnknownStateDataProvider unknownProvider = DataProviderManager.GetUnkownStateDataProvider(managerId);
            IUnknownStateDataAccess unknown = unknownProvider.GetData();
            Console.WriteLine("\n== Unknown state");
            foreach (Measure measure in unknown.GetUnknownMeasures())
            {
                // Prints component\test\descriptor\measure followed by the measure's state.
                Console.WriteLine(measure.ComponentName + "\\" + measure.TestName + "\\" + measure.DescriptorName + "\\" + measure.Name + ": " + measure.State);
            }
            Console.WriteLine("new since last run: " + string.Join(", ", unknown.GetNewUnknownMeasures().ConvertAll(m => m.ComponentName + "\\" + m.Name)));
            Console.WriteLine("old since last run: " + string.Join(", ", unknown.GetOldUnknownMeasures().ConvertAll(m => m.ComponentName + "\\" + m.Name)));
            Console.WriteLine("saved: " + unknownProvider.saveCurrentData());

            UIPublishDataProvider uiProvider = DataProviderManager.GetUIPublishDataProvider(managerId);
            // A null GetData prints as "none"; the save is still attempted and its result printed.
            Console.WriteLine("\n== UI publish: " + (uiProvider.GetData() != null ? "received" : "none") + ", saved: " + uiProvider.saveCurrentData());

            IRedundancyDataAccess redundancy = DataProviderManager.GetRedundancyDataProvider(managerId).GetData();
            Console.WriteLine("\n== Redundancy: enabled " + redundancy.IsRedundancyManager() + ", secondary managers: " + string.Join(", ", redundancy.GetSecondaryManagerURLs()));

            Console.WriteLine("\n== Close alert");
            if (unhealthy.Count > 0)
            {
                // component\type\layer\test[\descriptor]\measure
                string[] parts = unhealthy[0][0].Split('\\');
                // A path with a descriptor splits into six parts, e.g.
                // web01:80\Web_server\WEB_SERVER\HttpTest\login\Availability gives descriptor
                // "login". Without one there are five parts and the descriptor is null, so the
                // measure is always taken from the last part.
                string descriptor = parts.Length == 6 ? parts[4] : null;
                // Closing goes through a direct client built from the settings, not through a
                // provider.
                XmlDataSource manager = new XmlDataSource(settings.eGManagerURL, settings.eGUser, settings.eGPassword);
                string result = manager.CloseAlert(parts[0], parts[1], parts[2], parts[3], descriptor, parts[parts.Length - 1], null, null);
                // An empty result means closed. Any other text, or null, which concatenates as
                // nothing, is shown after "not closed: ".
                Console.WriteLine(unhealthy[0][0] + ": " + (result == "" ? "closed" : "not closed: " + result));
            }
            else
            {
                Console.WriteLine("no unhealthy measure to close");
            }

            // The end-to-end tests expect no saved copy to be rewritten after Stop.
            DataProviderManager.Stop();
            Console.WriteLine("\nStopped.");
            return 0;
        }
    }
}
