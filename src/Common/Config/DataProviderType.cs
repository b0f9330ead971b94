namespace zenroTia.Common.Config
{
    /// <summary>The kinds of data provider kept for a manager.</summary>
    public enum DataProviderType
    {
        Discovery,
        State,
        Config,
        UIPage,
        Redundancy
    }
}
