using System.Collections.Generic;

namespace zenroTia.Manager.Data
{
    /// <summary>Access to the redundancy settings of the manager.</summary>
    public interface IRedundancyDataAccess
    {
        bool IsRedundancyManager();
        List<string> GetSecondaryManagerURLs();
    }
}
