/*
 * Declares read operations over three configuration mappings, and IConfigAccess merges them so
 * that one object serves the specs, display-name and table queries. The state access takes an
 * IConfigAccess as an argument, so any implementation must answer all three groups.
 */
using System;
using System.Collections.Generic;

namespace zenroTia.Manager.Data
{
    /// <summary>Access to the configuration data of the manager: specs, tables and language mappings.</summary>
    public interface IConfigAccess : ISpecsMappingAccess, ILanguageMappingAccess, ITablesMappingAccess
    {
    }

    /// <summary>Reads the specs mapping: the tests of each component type.</summary>
    public interface ISpecsMappingAccess
    {
        List<string> GetEnabledTestsForComponentType(string componentType);
        List<string> GetDefaultTestsForComponentType(string componentType);
        List<string> GetComponentTypeNames();
        /// <summary>
        /// Answers per test name rather than per component type, unlike the other spec lookups.
        /// </summary>
        bool IsHostSystemTest(string testName);
    }

    /// <summary>Reads the language mappings: display names and alert descriptions.</summary>
    public interface ILanguageMappingAccess
    {
        string GetComponentDisplayName(string componentType);
        string GetLayerDisplayName(string layerName);
        string GetTestDisplayName(string testName);
        List<string> GetDisplayNameChangedTests(List<string> testNames);
        List<string> GetDisplayNameChangedTests(List<string> testNames, Dictionary<string, string> mpTestwithDisplayNames);
        string GetMeasureDisplayName(string testName, string measureName);
        List<String> GetDisplayNameChangedMeasures(String testName);
        List<String> GetDisplayNameChangedMeasures(String testName, Dictionary<string, string> mpTestMeasures);
        List<string> GetAlertDescriptionChangedMeasures(string testName, Dictionary<string, string> mpTestMeasures);
        string GetAlertDescription(string testName, string measureName);
    }

    /// <summary>Reads the tables mapping: layers, tests and measures.</summary>
    public interface ITablesMappingAccess
    {
        List<string> GetAllLayers();
        /// <summary>
        /// A call with only componentType binds to the one-parameter overload below, because C#
        /// prefers the candidate that needs no default value filled in; this overload is reached
        /// only by passing isIncludeRemovedLayers.
        /// </summary>
        List<string> GetLayers(string componentType, bool isIncludeRemovedLayers = false);
        List<string> GetLayers(string componentType);
        List<string> GetLayersForTest(string testName);
        List<string> GetTests(string layerName);
        List<string> GetMeasures(string testName);
        List<string> GetAddedMeasures(string testName);
        List<string> GetAddedMeasures(string testName, List<string> mpTestMeasures);
        List<string> GetRemovedMeasures(string testName);
        List<string> GetRemovedMeasures(string testName, List<string> mpTestMeasures);
        /// <summary>
        /// checkOldConfigData defaults to true here and in GetLayerName, so callers that leave it
        /// out get the true case.
        /// </summary>
        List<string> GetLayerNames(string testName, string componentType, bool checkOldConfigData = true);
        string GetLayerName(string testName, string componentType, bool checkOldConfigData = true);
        /// <summary>
        /// Takes the enabled tests as input, so the result depends on the list the caller passes
        /// along with the layer name.
        /// </summary>
        List<string> GetEnabledTestsForLayer(string layerName, List<string> enabledTests);
    }
}
