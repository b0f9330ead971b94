/*
 * Holds custom dashboard publish data fetched on demand, along with the snapshot saved at the last
 * save. Start loads the snapshot from CustomDashBoard.xml, and GetData fetches fresh data and
 * wraps it with the snapshot and a deep clone. saveCurrentData makes the clone the new snapshot
 * and writes it to the file. CollectAction is empty and Start launches no thread, so no polling
 * happens.
 */
using System;
using System.Xml;
using zenroTia.Common.Config;
using System.IO;
using zenroTia.Common.Utilities;

namespace zenroTia.Manager.Data
{
    public class UIPublishDataProvider : DataCollectorThread
    {
        private static readonly String customDashboardFileName = "CustomDashBoard.xml";

        private XmlDataSource manager;
        private XmlDocument customDashBoardXmlDoc;
        protected readonly object _locker = new object();
        /// <summary>
        /// Starts empty and stays empty when the saved file cannot be loaded.
        /// </summary>
        XmlDocument previousCustomDashBoardXmlDoc = new XmlDocument();
        /// <summary>
        /// Deep copy of the last fetch. It is what saveCurrentData writes.
        /// </summary>
        XmlDocument customDashBoardXmlDocCopy;
        /// <summary>
        /// Last wrapper built. It is returned by GetCachedData and is null before the first
        /// successful fetch.
        /// </summary>
        private xmlUIPublishData uiPublishedData;
        private string customDashBoardFilePath = String.Empty;

        public UIPublishDataProvider(XmlDataSource manager)
        {
            this.manager = manager;
        }

        protected override void CollectAction()
        {
        }

        public override void Start()
        {
            try
            {
                customDashBoardFilePath = Path.Combine(Environment.CurrentDirectory, customDashboardFileName);
                // A missing file on first run is only logged, leaving an empty previous document.
                previousCustomDashBoardXmlDoc.Load(customDashBoardFilePath);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }

        public IUIPublishDataAccess GetCachedData()
        {
            return uiPublishedData;
        }

        public IUIPublishDataAccess GetData()
        {
            // Runs without _locker, so it can overlap with saveCurrentData.
            customDashBoardXmlDoc = manager.GetUIPublishData();
            if (customDashBoardXmlDoc != null)
            {
                customDashBoardXmlDocCopy = (XmlDocument)customDashBoardXmlDoc.CloneNode(true);//used for saving while shut down.
                uiPublishedData = new xmlUIPublishData(customDashBoardXmlDoc, previousCustomDashBoardXmlDoc, customDashBoardXmlDocCopy);
                return uiPublishedData;
            }
            else
            {
                Logger.Debug("UI Published data is null.");               
            }
            // GetCachedData keeps returning the older wrapper after a null fetch.
            return null;
        }

        public bool saveCurrentData()
        {
            bool saved = false;

            lock (_locker)
            {
                try
                {
                    // No fetch has succeeded yet, so there is nothing to persist.
                    if(customDashBoardXmlDocCopy == null)
                    {
                        return false;
                    }

                    // The in-memory snapshot advances before the write, so it changes even if
                    // writing fails.
                    previousCustomDashBoardXmlDoc = (XmlDocument)customDashBoardXmlDocCopy.CloneNode(true);

                    // The path is empty until Start runs, so saving before Start throws and
                    // returns false.
                    using (StreamWriter customDashBoardStreamWriter = new StreamWriter(customDashBoardFilePath))
                    {
                        previousCustomDashBoardXmlDoc.Save(customDashBoardStreamWriter);
                    }
                    saved = true;
                }
                catch (Exception ex)
                {
                    Logger.Debug("Error in saving UI Publish data file.", ex);
                }

                return saved;
            }
        }
    }
}
