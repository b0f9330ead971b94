namespace zenroTia.Common.Config
{
    /// <summary>The configuration files that can be read from the manager.</summary>
    public enum ConfigType
    {
        /// <summary>
        /// Each value maps to one ini file name requested in XmlDataSource.GetConfigData.
        /// </summary>
        TablesMapping,
        SpecsMapping,
        LanguageMapping,
        AggregateMapping,
        AggregateLanguageMapping,
        CompositeLanguageMapping
    }
}
