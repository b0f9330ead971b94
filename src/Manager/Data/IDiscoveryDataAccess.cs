/*
 * Declares queries over discovered components, their tests and their descriptors, and methods that
 * adjust the next discovery. The queries are keyed by Component objects, while the NextDiscovery
 * methods take the component name and type as strings, so callers must supply both values.
 */
using System.Collections.Generic;
using System.Xml;

namespace zenroTia.Manager.Data
{
    /// <summary>Access to the discovery data of the manager, compared with the saved copy.</summary>
    public interface IDiscoveryDataAccess
    {
        XmlDocument GetCurrentDiscoveryXml();
        List<Component> GetAllComponents();
        List<Component> GetAllComponents(string componentType);
        List<string> GetAllComponentTypes();
        List<Component> GetAddedComponents();
        List<Component> GetRemovedComponents();
        List<string> GetTests(Component component);
        List<string> GetDescriptors(string testName, Component component);
        /// <summary>
        /// Returns an int, unlike GetDescriptors, which returns the list itself.
        /// </summary>
        int CheckAvailableDescriptors(string testName, Component component);
        List<string> GetAddedTests(Component component);
        List<string> GetRemovedTests(Component component);
        List<string> GetAddedDescriptors(string testName, Component component);
        List<string> GetRemovedDescriptors(string TestName, Component component);
        bool IsComponentPropertyChanged(Component component);
        /// <summary>
        /// Kept apart from IsComponentPropertyChanged, which takes the same argument.
        /// </summary>
        bool isComponentIpPropertyChanged(Component component);
        List<string> GetComponentType(string componentName, string testName);
        void AddComponentIntoNextDiscovery(string componentName, string componentType);
        void RemoveComponentFromNextDiscovery(string componentName, string componentType);
        /// <summary>
        /// The Test and Descriptor variants take a list of names, so several tests or descriptors
        /// of one component can be handled in one call.
        /// </summary>
        void AddTestIntoNextDiscovery(string componentName, string componentType, List<string> failedTests);
        void RemoveTestFromNextDiscovery(string componentName, string componentType, List<string> failedTests);
        void AddDescriptorIntoNextDiscovery(string componentName, string componentType, string testName, List<string> failedDescriptors);
        void RemoveDescriptorFromNextDiscovery(string componentName, string componentType, string testName, List<string> failedDescriptors);
    }
}
