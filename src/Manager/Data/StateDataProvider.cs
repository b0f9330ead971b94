using System;

using System.Xml;
using zenroTia.Common.Utilities;
using zenroTia.Common.Config;
using System.IO;

namespace zenroTia.Manager.Data
{
    /// <summary>
    /// Provider for accessing state data for the UI.
    /// Provides a cached version of the state data as well as refresh capability.
    /// </summary>
    public class StateDataProvider : DataCollectorThread
    {
        private static readonly String StateFileName = "StateData.xml";

        private IStateDataAccess stateData;
        private XmlDataSource manager;
        private XmlDocument xmlDoc;
        protected readonly object _locker = new object();
        XmlDocument previousXmlDoc = new XmlDocument();
        private string stateFilePath = String.Empty;
        

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="manager"></param>
        public StateDataProvider(XmlDataSource manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// This loads the baseline and sets the file path, so saveCurrentData fails until Start has
        /// run.
        /// </summary>
        public override void Start()
        {
            try
            {
                stateFilePath = Path.Combine(Environment.CurrentDirectory, StateFileName);
                previousXmlDoc.Load(stateFilePath);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }

        public IStateDataAccess GetData()
        {
            // The fetch runs under the same lock as saveCurrentData, so a save waits for any fetch
            // in progress.
            lock (_locker)
            {
                XmlDocument currentXmlDoc = manager.GetStateData();
                if (currentXmlDoc != null)
                {
                    xmlDoc = currentXmlDoc;
                    // XmlStateData compares the fetched document with the baseline from the last
                    // save.
                    stateData = new XmlStateData(previousXmlDoc, xmlDoc);
                }
                else
                {
                    Logger.Debug("state data is null.");
                    // A failed fetch clears the cached value. xmlDoc keeps the last successful
                    // fetch, so a save still writes that.
                    stateData = null;
                }
                return stateData;
            }

        }

        public IStateDataAccess GetCachedData()
        {
            return stateData;
        }

        protected override void CollectAction()
        {
        }

        public Boolean saveCurrentData()
        {
            lock (_locker)
            {
                Boolean saved = false;

                try
                {
                    if (xmlDoc == null)
                    {
                        return false;
                    }

                    // The clone keeps the baseline from sharing nodes with xmlDoc, which stateData
                    // still holds.
                    previousXmlDoc = (XmlDocument)xmlDoc.CloneNode(true);

                    using (StreamWriter stateStreamWriter = new StreamWriter(stateFilePath))
                    {
                        previousXmlDoc.Save(stateStreamWriter);
                    }

                    saved = true;
                }
                catch (Exception ex)
                {
                    Logger.Debug("Error saving state xml file", ex);
                }
                return saved;
            }
        }

    }
}
