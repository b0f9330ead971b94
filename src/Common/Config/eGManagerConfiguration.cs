/*
 * Exposes the manager's connection settings, credentials, version filters, cut-off factor and
 * timeouts as raw strings from appSettings. Nothing is cached or parsed: each property reads the
 * setting on every get, and a missing key gives null.
 */
using System.Configuration;

namespace zenroTia.Common.Config
{
    /// <summary>Settings of the manager to connect to, read from the host program's appSettings.</summary>
    public class eGManagerConfiguration
    {
        public string eGManagerID
        {
            get { return ConfigurationManager.AppSettings["eGManagerID"]; }
        }

        public string eGManagerURL
        {
            get { return ConfigurationManager.AppSettings["eGManagerURL"]; }
        }

        public string eGUser
        {
            get { return ConfigurationManager.AppSettings["eGUser"]; }
        }

        /// <summary>
        /// The password comes back exactly as stored in appSettings; this class does no decoding of
        /// it.
        /// </summary>
        public string eGPassword
        {
            get { return ConfigurationManager.AppSettings["eGPassword"]; }
        }

        public string eGmanagerVersion
        {
            get { return ConfigurationManager.AppSettings["eGmanagerVersion"]; }
        }

        public string DefaultCutOffFactor
        {
            get { return ConfigurationManager.AppSettings["DefaultCutOffFactor"]; }
        }

        /// <summary>
        /// Returned as text; any unit or number format is up to the caller that parses it.
        /// </summary>
        public string ManagerConnectionTimeout
        {
            get { return ConfigurationManager.AppSettings["ManagerConnectionTimeout"]; }
        }

        public string CloseAlertManagerConnectionTimeout
        {
            get { return ConfigurationManager.AppSettings["CloseAlertManagerConnectionTimeout"]; }
        }

        public string eGmanagerExcludeVersion
        {
            get { return ConfigurationManager.AppSettings["eGmanagerExcludeVersion"]; }
        }
    }
}
