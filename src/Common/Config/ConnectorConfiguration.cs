/*
 * Exposes two interval settings as raw strings, reading appSettings again on every get; a missing
 * key gives null, and callers must parse the value.
 */
using System.Configuration;

namespace zenroTia.Common.Config
{
    /// <summary>Connector settings, read from the host program's appSettings.</summary>
    public class ConnectorConfiguration
    {
        public string StateDataInterval
        {
            get { return ConfigurationManager.AppSettings["StateDataInterval"]; }
        }

        public string ConfigurationDataInterval
        {
            get { return ConfigurationManager.AppSettings["ConfigurationDataInterval"]; }
        }
    }
}
