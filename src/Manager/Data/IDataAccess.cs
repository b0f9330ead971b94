namespace zenroTia.Manager.Data
{
    /// <summary>Marks a class that gives access to data read from the manager.</summary>
    public interface IDataAccess
    {
    }
}
