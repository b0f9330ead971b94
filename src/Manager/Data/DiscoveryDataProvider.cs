/*
 * Holds discovery data fetched on demand, along with the snapshot saved at the last save. Start
 * loads that snapshot from DiscoveryData.xml, and GetData fetches fresh data and wraps it with the
 * snapshot and a clone. saveCurrentData makes the clone the new snapshot in memory and writes it
 * to the file. CollectAction is empty and Start starts no thread, so nothing here polls.
 */
using zenroTia.Common.Config;
using zenroTia.Common.Utilities;
using System;
using System.Xml;
using System.IO;

namespace zenroTia.Manager.Data
{
    public class DiscoveryDataProvider : DataCollectorThread
    {
        private static readonly String discoveryFileName = "DiscoveryData.xml";

        private XmlDataSource manager;
        private XmlDocument currentXmlDoc;
        protected readonly object _locker = new object();
        /// <summary>
        /// Starts empty and stays empty if Start finds no readable file.
        /// </summary>
        XmlDocument previousXmlDoc = new XmlDocument();

        /// <summary>
        /// Deep copy of the last fetched document. It is the content that saveCurrentData persists.
        /// </summary>
        XmlDocument currentXmlDocCopy;
        /// <summary>
        /// Last wrapper built by GetData. It is returned by GetCachedData and stays null until a
        /// fetch succeeds.
        /// </summary>
        private XmlDiscoveryDataAccess discoveryData;
        private string discoveryFilePath = String.Empty;
         

        public DiscoveryDataProvider(XmlDataSource manager)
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
                discoveryFilePath = Path.Combine(Environment.CurrentDirectory, discoveryFileName);
                // A missing or unreadable file is logged, so the first run works against an empty
                // previous snapshot.
                previousXmlDoc.Load(discoveryFilePath);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);                
            }
        }

        public IDiscoveryDataAccess GetCachedData()
        {
            return discoveryData;
        }

        public IDiscoveryDataAccess GetData()
        {
            // Not taken under _locker, so it can run at the same time as saveCurrentData.
            currentXmlDoc = manager.GetDiscoveryData();
            if (currentXmlDoc != null)
            {
                currentXmlDocCopy = (XmlDocument)currentXmlDoc.CloneNode(true); //used for saving while shut down.
                
                discoveryData = new XmlDiscoveryDataAccess(currentXmlDoc, previousXmlDoc, currentXmlDocCopy);

                return discoveryData;
            }
            else
            {
                Logger.Debug("discovery data is null");
            }
            // On a null fetch, GetCachedData still returns the previous wrapper.
            return null;
        }

        public bool saveCurrentData()
        {
            bool saved = false;

            lock (_locker)
            {

                try
                {
                    // Nothing has been fetched yet.
                    if (currentXmlDocCopy == null)
                    {
                        return false;
                    }

                    // The in-memory snapshot is replaced before the write, so it advances even if
                    // the file write fails.
                    previousXmlDoc = (XmlDocument)currentXmlDocCopy.CloneNode(true);

                    // discoveryFilePath is empty until Start runs, so an earlier save throws here
                    // and returns false.
                    using (StreamWriter discoveryStreamWriter = new StreamWriter(discoveryFilePath))
                    {
                        previousXmlDoc.Save(discoveryStreamWriter);
                    }

                    saved = true;
                }
                catch (Exception ex)
                {
                    Logger.Debug("Error saving discovery file", ex);
                }

                return saved;
            }

        }

    }
}
