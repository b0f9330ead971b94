/*
 * Holds unknown-state data fetched on demand, along with the snapshot from UnknownState.xml. Start
 * loads that snapshot, and each GetData call fetches fresh data and returns a new wrapper over the
 * current and previous documents. Unlike the other providers, it keeps no cloned copy or cached
 * wrapper: saveCurrentData clones the last fetched document itself into the snapshot and writes it
 * to the file. CollectAction is empty and Start starts no thread.
 */
using zenroTia.Common.Config;
using zenroTia.Common.Utilities;
using System;
using System.IO;
using System.Xml;

namespace zenroTia.Manager.Data
{
    public class UnknownStateDataProvider : DataCollectorThread
    {
        private static readonly String unknownStateFileName = "UnknownState.xml";
        private XmlDataSource manager;
        private XmlDocument currentXmlDoc;
        protected readonly object _locker = new object();
        /// <summary>
        /// Empty until Start loads the saved file, and replaced on each successful save.
        /// </summary>
        XmlDocument previousXmlDoc = new XmlDocument();
        private string UnknownStateFilePath = String.Empty;

        public UnknownStateDataProvider(XmlDataSource manager)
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
                UnknownStateFilePath = Path.Combine(Environment.CurrentDirectory, unknownStateFileName);
                // Failure is logged, and previousXmlDoc stays an empty document.
                previousXmlDoc.Load(UnknownStateFilePath);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }
        public IUnknownStateDataAccess GetData()
        {
            // Overwrites the document that saveCurrentData will persist. A null fetch also clears
            // it, so a later save returns false.
            currentXmlDoc = manager.GetUnknownStateData();
            if (currentXmlDoc != null)
            {
                // A fresh wrapper is built on every call and is not stored.
                return new XmlUnknownStateData(currentXmlDoc, previousXmlDoc);
            }
            else
            { 
                Logger.Debug("Unknown State data is null");                
            }
            return null;
        }

        public bool saveCurrentData()
        {
            bool saved = false;

            lock (_locker)
            {

                try
                {
                    // Nothing fetched, or the last fetch returned null.
                    if (currentXmlDoc == null)
                    {
                        return false;
                    }

                    // The clone is taken from the live document, so changes made to it through a
                    // returned wrapper are included.
                    previousXmlDoc = (XmlDocument)currentXmlDoc.CloneNode(true);

                    // UnknownStateFilePath is empty before Start, so saving earlier throws and
                    // returns false.
                    using (StreamWriter unknownStateStreamWriter = new StreamWriter(UnknownStateFilePath))
                    {
                        previousXmlDoc.Save(unknownStateStreamWriter);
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
