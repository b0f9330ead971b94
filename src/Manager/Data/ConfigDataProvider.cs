/*
 * Pulls six configuration XML documents from an XmlDataSource, wraps them together with the
 * previous snapshot of each in an xmlConfigData, and keeps that object for callers of GetData. It
 * runs on the base class's polling thread, and it also runs synchronously through Referesh. On a
 * normal collection it first reloads the previous snapshots of tables, aggregate,
 * aggregate-language and composite-language from files in the current directory. After each
 * complete fetch it replaces those four snapshots with deep clones and writes them back to the
 * same files. All document and result fields are read and written under _locker.
 */
using System;
using System.Xml;
using zenroTia.Common.Utilities;
using System.IO;
using zenroTia.Common.Config;

namespace zenroTia.Manager.Data
{
    /// <summary>
    /// Provider for accessing configuration data for the UI.
    /// Provides a cached version of the configuration as well as refresh capability.
    /// </summary>
    public class ConfigDataProvider : DataCollectorThread
    {
        /// <summary>
        /// Last complete configuration object. It stays null until one collection gets all six
        /// documents, and a failed collection leaves the earlier value in place.
        /// </summary>
        private IConfigAccess configData;
        private XmlDocument specsDoc;
        private XmlDocument tablesDoc;
        /// <summary>
        /// Serialises the polling thread, Referesh callers and GetData callers over the document
        /// fields and configData.
        /// </summary>
        protected readonly object _locker = new object();
        /// <summary>
        /// Previous snapshots start as empty documents. They are loaded from disk on normal
        /// collections and replaced by clones after each complete collection.
        /// </summary>
        XmlDocument previousspecsDoc = new XmlDocument();
        XmlDocument previoustablesDoc = new XmlDocument();
        XmlDocument previousaggregateDoc = new XmlDocument();
        XmlDocument previousaggregateLanguageDoc = new XmlDocument();
        XmlDocument previousCompositeLanguageDoc = new XmlDocument();
        private XmlDocument languageDoc;
        private XmlDocument aggregateDoc;
        private XmlDocument aggregateLanguageDoc;
        private XmlDocument compositeLanguageDoc;
        private XmlDataSource manager;
        /// <summary>
        /// Set by Referesh so that the next CollectAction skips the disk reload. It is cleared only
        /// after a complete collection, so if a document comes back null the flag stays set and the
        /// next timed run also skips the reload.
        /// </summary>
        bool isRefreshed;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        public ConfigDataProvider(XmlDataSource manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Get configuration info data
        /// </summary>
        /// <returns></returns>
        public IConfigAccess GetData()
        {
            lock (_locker)
            {
                return configData;
            }
        }

        /// <summary>
        /// Pulls out config data from the data provider
        /// </summary>
        /// <returns></returns>
        public Boolean Referesh()
        {
            // The flag is set before CollectAction runs so that this call compares against the
            // in-memory snapshots. Exceptions from the fetches are not caught inside CollectAction
            // and reach the catch below, which turns them into a false result.
            isRefreshed = true;
            try
            {
                CollectAction();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug("Referesh() Exception: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Call back method which is called at frequent interval to get the latest data
        /// </summary>
        protected override void CollectAction()
        {
            lock (_locker)
            {
                // On non-refresh runs, the previous snapshots come from the last saved files
                // rather than from memory.
                if (!isRefreshed) //Ignore Reading the Configration files,if its refresh.
                {
                    try
                    {
                        // The language mapping is fetched at most once and is not re-fetched after
                        // that.
                        if (languageDoc == null)
                        {
                            languageDoc = manager.GetConfigData(ConfigType.LanguageMapping);
                        }
                        // All four loads share one try block. If Tables.xml is missing, the three
                        // later files are not loaded and those documents keep their current
                        // content.
                        previoustablesDoc.Load(Path.Combine(Environment.CurrentDirectory, "Tables.xml"));
                        previousaggregateDoc.Load(Path.Combine(Environment.CurrentDirectory, "Aggregate.xml"));
                        previousaggregateLanguageDoc.Load(Path.Combine(Environment.CurrentDirectory, "AggregateLanguage.xml"));
                        previousCompositeLanguageDoc.Load(Path.Combine(Environment.CurrentDirectory, "CompositeLanguage.xml"));
                    }
                    catch (Exception)
                    {
                        Logger.Debug("No config files found in current directory.");
                    }
                }

                // Covers the refresh path, where the block above was skipped.
                if (languageDoc == null)
                {
                    languageDoc = manager.GetConfigData(ConfigType.LanguageMapping);
                }
                specsDoc = manager.GetConfigData(ConfigType.SpecsMapping);
                tablesDoc = manager.GetConfigData(ConfigType.TablesMapping);

                aggregateDoc = manager.GetConfigData(ConfigType.AggregateMapping);
                aggregateLanguageDoc = manager.GetConfigData(ConfigType.AggregateLanguageMapping);
                compositeLanguageDoc = manager.GetConfigData(ConfigType.CompositeLanguageMapping);

                // All six documents must be present. Otherwise configData and the previous
                // snapshots are left unchanged.
                if (specsDoc != null && tablesDoc != null && languageDoc != null &&
                    aggregateDoc != null && aggregateLanguageDoc != null && compositeLanguageDoc != null)
                {
                    // Each current document is passed alongside its previous version. The specs
                    // and language mappings get no on-disk snapshot.
                    configData = new xmlConfigData(specsDoc, tablesDoc, languageDoc, previousspecsDoc, previoustablesDoc, aggregateDoc,
                        aggregateLanguageDoc, previousaggregateDoc, previousaggregateLanguageDoc, compositeLanguageDoc, previousCompositeLanguageDoc);
                    // Deep clones make the stored snapshots independent of the documents now held
                    // by configData.
                    previoustablesDoc = (XmlDocument)tablesDoc.CloneNode(true);

                    previousaggregateDoc = (XmlDocument)aggregateDoc.CloneNode(true);
                    previousaggregateLanguageDoc = (XmlDocument)aggregateLanguageDoc.CloneNode(true);
                    previousCompositeLanguageDoc = (XmlDocument)compositeLanguageDoc.CloneNode(true);

                    saveConfigData(previoustablesDoc, "Tables.xml");
                    saveConfigData(previousaggregateDoc, "Aggregate.xml");
                    saveConfigData(previousaggregateLanguageDoc, "AggregateLanguage.xml");
                    saveConfigData(previousCompositeLanguageDoc, "CompositeLanguage.xml");

                    // Cleared only here, so the next timed run reloads the snapshots from the
                    // files just written.
                    isRefreshed = false;
                }
                else
                {
                    Logger.Debug("config data is null.");
                }
            }
        }

        /// <summary>
        /// To save the config data
        /// </summary>
        /// <param name="configFile">XmlDocument</param>
        public void saveConfigData(XmlDocument configFile, String FileName)
        {
            try
            {
                // Opening the writer creates or overwrites the file before the check below runs.
                using (StreamWriter configFileWriter = new StreamWriter(Path.Combine(Environment.CurrentDirectory, FileName)))
                {
                    // Convert.ToString returns an empty string for null, so a null document is not
                    // saved.
                    if (!Convert.ToString(configFile).Equals(String.Empty))
                    {
                        configFile.Save(configFileWriter);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not thrown, so CollectAction goes on to the next file.
                Logger.Debug("Error in saving config file. " + ex);
            }
        }
    }
}
