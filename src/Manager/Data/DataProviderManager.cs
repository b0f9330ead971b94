/*
 * Builds one authenticated XmlDataSource from the manager and connector settings. It creates one
 * provider of each kind on that data source and registers each in a static table keyed by manager
 * id plus provider type. It then starts the providers that have a Start method. The Get methods
 * look providers up by the same key, and Stop calls Stop on every registered provider that has
 * one.
 */
using System;
using System.Collections.Generic;
using zenroTia.Common.Config;

using zenroTia.Common.Utilities;
using System.Xml;


namespace zenroTia.Manager.Data
{
    public static class DataProviderManager
    {
        /// <summary>
        /// Keys have the form managerId + "_" + provider type. Initialize uses Add, so a second
        /// call with the same manager id throws.
        /// </summary>
        private static Dictionary<String, DiscoveryDataProvider> discoveryProviderTable = new Dictionary<string, DiscoveryDataProvider>();
        private static Dictionary<String, StateDataProvider> stateProviderTable = new Dictionary<string, StateDataProvider>();
        /// <summary>
        /// Uses the State type in its key, just like the state table. The two are separate
        /// dictionaries, so the keys do not collide.
        /// </summary>
        private static Dictionary<String, UnknownStateDataProvider> unknownStateProviderTable = new Dictionary<string, UnknownStateDataProvider>();
        private static Dictionary<String, ConfigDataProvider> configProviderTable = new Dictionary<string, ConfigDataProvider>();
        private static Dictionary<String, RedundancyDataProvider> redundancyProviderTable = new Dictionary<string, RedundancyDataProvider>();
        private static Dictionary<String, UIPublishDataProvider> uiPublishDataProviderTable = new Dictionary<string, UIPublishDataProvider>();

        public static bool Initialize()
        {
            ConnectorConfiguration connectorConfiguration = new ConnectorConfiguration();
            eGManagerConfiguration manager = new eGManagerConfiguration();
            XmlDataSource xmlDataSource;
            String managerId = manager.eGManagerID;
            String managerUrl = manager.eGManagerURL;
            String username = manager.eGUser;
            String password = manager.eGPassword;
            String managerVersion = manager.eGmanagerVersion;
            String cutOffFactor = manager.DefaultCutOffFactor;
            String connectionTimeout = manager.ManagerConnectionTimeout;
            String closeAlertConnectionTimeout = manager.CloseAlertManagerConnectionTimeout;
            String excludeVersion = manager.eGmanagerExcludeVersion;
            String stateDataInterval = connectorConfiguration.StateDataInterval;
            string ConfigDataInterval = connectorConfiguration.ConfigurationDataInterval;

            // These defaults survive only when conversion throws. Convert.ToInt32 returns 0 for a
            // null string, so a missing setting gives 0, and the collector then runs about every
            // 15 seconds.
            int stateInterval = 60;
            int configInterval = 1800;

            try { stateInterval = Convert.ToInt32(stateDataInterval); }
            catch (Exception ex) { Logger.Debug(ex.ToString()); }
            try { configInterval = Convert.ToInt32(ConfigDataInterval); }
            catch (Exception ex) { Logger.Debug(ex.ToString()); }
            // Settings are in seconds and are stored in milliseconds, so "30" becomes 30000. A bad
            // value leaves the timeout as it was.
            try { XmlDataSource.ConnectionTimeout = (int)TimeSpan.FromSeconds(Convert.ToInt32(connectionTimeout)).TotalMilliseconds; }
            catch (Exception ex) { Logger.Debug(ex.ToString()); }
            try { XmlDataSource.CloseAlertConnectionTimeout = (int)TimeSpan.FromSeconds(Convert.ToInt32(closeAlertConnectionTimeout)).TotalMilliseconds; }
            catch (Exception ex) { Logger.Debug(ex.ToString()); }
            // An empty cut-off leaves XmlDataSource's existing default unchanged.
            try { if (!String.IsNullOrEmpty(cutOffFactor)) XmlDataSource.DefaultCutOffFactor = Convert.ToInt32(cutOffFactor); }
            catch (Exception ex) { Logger.Debug(ex.ToString()); }

            // Set on the type before any instance is created.
            XmlDataSource.ManagerExcludeVersion = excludeVersion;
            xmlDataSource = new XmlDataSource(managerUrl, username, password, managerVersion);

            // A non-empty status is a failure message. In that case no providers are created and
            // the tables stay empty.
            String status = xmlDataSource.AuthenticateUserLogin();
            if (!status.Equals(String.Empty))
            {
                Logger.Error("Authentication Failed. " + status);
                return false;
            }

            // If the redundancy data marks a redundancy manager, the data source is rebuilt from
            // that data instead of from the manager version.
            XmlDocument xmlDoc = xmlDataSource.GetRedundancyData();
            if (xmlDoc != null)
            {
                IRedundancyDataAccess redundancyData = new xmlRedundancyData(xmlDoc);
                if (redundancyData.IsRedundancyManager())
                {
                    xmlDataSource = new XmlDataSource(managerUrl, username, password, redundancyData);
                }
            }

            // All six providers share this one data source.
            StateDataProvider stateData = new StateDataProvider(xmlDataSource);
            UnknownStateDataProvider unknownstateData = new UnknownStateDataProvider(xmlDataSource);
            DiscoveryDataProvider discoveryData = new DiscoveryDataProvider(xmlDataSource);
            ConfigDataProvider configData = new ConfigDataProvider(xmlDataSource);
            UIPublishDataProvider uiPublishData = new UIPublishDataProvider(xmlDataSource);
            RedundancyDataProvider redundancyDataProvider = new RedundancyDataProvider(xmlDataSource);

            discoveryProviderTable.Add(managerId + "_" + DataProviderType.Discovery, discoveryData);
            stateProviderTable.Add(managerId + "_" + DataProviderType.State, stateData);
            unknownStateProviderTable.Add(managerId + "_" + DataProviderType.State, unknownstateData);
            configProviderTable.Add(managerId + "_" + DataProviderType.Config, configData);
            uiPublishDataProviderTable.Add(managerId + "_" + DataProviderType.UIPage, uiPublishData);
            redundancyProviderTable.Add(managerId + "_" + DataProviderType.Redundancy, redundancyDataProvider);

            // Only state and config get configured intervals. The other collectors keep the
            // 300-second default.
            stateData.PollingInterval = stateInterval;
            configData.PollingInterval = configInterval;

            // The redundancy provider is never started because it has no Start. Discovery,
            // unknown-state and UI-publish override Start to load their saved files instead of
            // polling.
            configData.Start();
            discoveryData.Start();
            stateData.Start();
            unknownstateData.Start();
            uiPublishData.Start();

            return true;
        }

        /// <summary>
        /// Throws KeyNotFoundException if Initialize did not register this manager id.
        /// </summary>
        public static DiscoveryDataProvider GetDisocveryDataProvider(String managerID)
        {
            return discoveryProviderTable[managerID + "_" + DataProviderType.Discovery];
        }

        public static StateDataProvider GetStateDataProvider(String managerID)
        {
            return stateProviderTable[managerID + "_" + DataProviderType.State];
        }

        public static UnknownStateDataProvider GetUnkownStateDataProvider(String managerID)
        {
            return unknownStateProviderTable[managerID + "_" + DataProviderType.State];
        }

        public static ConfigDataProvider GetConfigDataProvider(String managerID)
        {
            return configProviderTable[managerID + "_" + DataProviderType.Config];
        }

        public static UIPublishDataProvider GetUIPublishDataProvider(String managerID)
        {
            return uiPublishDataProviderTable[managerID + "_" + DataProviderType.UIPage];
        }

        public static RedundancyDataProvider GetRedundancyDataProvider(String managerID)
        {
            return redundancyProviderTable[managerID + "_" + DataProviderType.Redundancy];
        }

        /// <summary>
        /// The redundancy table is not visited because RedundancyDataProvider has no Stop.
        /// </summary>
        public static void Stop()
        {
            foreach (KeyValuePair<String, DiscoveryDataProvider> pair in discoveryProviderTable)
            {
                if (pair.Value != null)
                {
                    pair.Value.Stop();
                }
            }
            foreach (KeyValuePair<String, StateDataProvider> pair in stateProviderTable)
            {
                if (pair.Value != null)
                {
                    pair.Value.Stop();
                }
            }
            foreach (KeyValuePair<String, UnknownStateDataProvider> pair in unknownStateProviderTable)
            {
                if (pair.Value != null)
                {
                    pair.Value.Stop();
                }
            }
            foreach (KeyValuePair<String, ConfigDataProvider> pair in configProviderTable)
            {
                if (pair.Value != null)
                {
                    pair.Value.Stop();
                }
            }
            foreach (KeyValuePair<String, UIPublishDataProvider> pair in uiPublishDataProviderTable)
            {
                if (pair.Value != null)
                {
                    pair.Value.Stop();
                }
            }

            Logger.Debug("DataProviderManager Stopped.");
        }
    }
}
