/*
 * Fetches redundancy data from an XmlDataSource on demand and keeps the last successful result.
 * GetCachedData fetches only while nothing is cached.
 */
using zenroTia.Common.Config;
using zenroTia.Common.Utilities;
using System.Xml;

namespace zenroTia.Manager.Data
{
    public class RedundancyDataProvider
    {
        private IRedundancyDataAccess redundancyData;
        private XmlDataSource manager;
        protected readonly object _locker = new object();

        public RedundancyDataProvider(XmlDataSource manager)
        {
            this.manager = manager;
        }

        public IRedundancyDataAccess GetCachedData()
        {
            lock (_locker)
            {
                // Once one fetch succeeds, cached data is returned without contacting the source
                // again.
                if (redundancyData != null)
                {
                    return redundancyData;
                }
                // GetData runs inside the lock here, but direct GetData calls take no lock.
                return GetData();
            }
        }

        public IRedundancyDataAccess GetData()
        {
            // A null response keeps the earlier redundancy data, which may still be null.
            XmlDocument xmlDoc = manager.GetRedundancyData();
            if (xmlDoc != null)
            {
                redundancyData = new xmlRedundancyData(xmlDoc);
            }
            return redundancyData;
        }

    }
}
