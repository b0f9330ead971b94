/*
 * Each measure query takes the configuration access as an argument instead of holding it, and each
 * has an overload with a list of tests whose descriptors are excluded.
 */
using System.Collections.Generic;

namespace zenroTia.Manager.Data
{
    /// <summary>Access to the state data of the manager, compared with the saved copy.</summary>
    public interface IStateDataAccess
    {
        List<List<string>> GetUnhealthyMeasures(IConfigAccess configData);
        List<List<string>> GetUnhealthyMeasures(IConfigAccess configData, List<string> testsWithDescriptorsExcluded);
        List<List<string>> GetNewUnhealthyMeasures(IConfigAccess configData);
        List<List<string>> GetNewUnhealthyMeasures(IConfigAccess configData, List<string> testsWithDescriptorsExcluded);
        List<string> GetMeasuresBecameHealthy(IConfigAccess configData);
        List<string> GetMeasuresBecameHealthy(IConfigAccess configData, List<string> testsWithDescriptorsExcluded);
        /// <summary>
        /// The host-system flag comes from the caller; this method takes no IConfigAccess with
        /// which to look it up.
        /// </summary>
        Measure FindMeasure(string measureName, string testName, string descriptorName, string componentName, bool hostSystemTest);
        string GetServiceNames(string componentType, string componentName, string testName);
    }
}
