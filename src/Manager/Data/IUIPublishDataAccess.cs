namespace zenroTia.Manager.Data
{
    /// <summary>Access to the UI-publish (custom dashboard) data of the manager.</summary>
    public interface IUIPublishDataAccess
    {
    }
}
