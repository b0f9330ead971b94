using System.Collections.Generic;

namespace zenroTia.Manager.Data
{
    /// <summary>Access to the unknown measures of the manager, compared with the saved copy.</summary>
    public interface IUnknownStateDataAccess
    {
        List<Measure> GetUnknownMeasures();
        /// <summary>
        /// Old and new are judged against the document written by the provider's saveCurrentData.
        /// </summary>
        List<Measure> GetOldUnknownMeasures();
        List<Measure> GetNewUnknownMeasures();
    }
}
