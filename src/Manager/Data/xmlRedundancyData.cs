/*
 * Answers redundancy queries by XPath over a manager settings document held by reference, so later
 * changes to that XmlDocument show up in the answers.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace zenroTia.Manager.Data
{
    /// <summary>Reads the redundancy settings out of eg_managers.ini, as served by the manager.</summary>
    public class xmlRedundancyData : IRedundancyDataAccess
    {
        private XmlDocument managersData;

        public xmlRedundancyData(XmlDocument managersData)
        {
            this.managersData = managersData;
        }

        public bool IsRedundancyManager()
        {
            XmlNode node = managersData.SelectSingleNode("//Sections/Section[@name='REDUNDANCY']/item[@key='RedundancyEnabled']");
            // A missing item, or any text other than "true" after trimming, gives false; the match
            // ignores case, so " TRUE " gives true.
            return node != null && node.InnerText.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public List<string> GetSecondaryManagerURLs()
        {
            List<string> urls = new List<string>();
            foreach (XmlElement item in managersData.SelectNodes("//Sections/Section[@name='SECONDARY_MANAGERS']/item"))
            {
                // Adds one URL per item in document order, trimmed; if there is no such section,
                // the list stays empty.
                urls.Add(item.InnerText.Trim());
            }
            return urls;
        }
    }
}
