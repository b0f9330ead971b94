/*
 * Compares two XML snapshots of discovered components, their enabled tests and those tests'
 * descriptors, and edits a third snapshot. The read and diff methods query a "previous" and a
 * "current" document, both with the path //Components/Component and keyed on the Name and Type
 * attributes. The *NextDiscovery methods change only the copy document: add methods import nodes
 * from the previous document into it, and remove methods delete nodes from it. The class keeps no
 * state beyond the three documents supplied by the caller, so the caller must load them before any
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using zenroTia.Common.Utilities;

namespace zenroTia.Manager.Data
{
    /// <summary>
    /// Implements IDiscoveryDataAccess over three in-memory XmlDocument instances; no method loads
    /// or saves a document.
    /// </summary>
    public class XmlDiscoveryDataAccess : IDiscoveryDataAccess
    {
        /// <summary>
        /// Earlier snapshot, used as the baseline for every diff and as the source of nodes
        /// re-added to the copy.
        /// </summary>
        private XmlDocument previousXmlDoc = new XmlDocument();
        /// <summary>
        /// Latest snapshot; every plain query and the "current" side of every diff read this
        /// document only.
        /// </summary>
        private XmlDocument currentXmlDoc = new XmlDocument();
        /// <summary>
        /// The only document this class changes; the *NextDiscovery methods build on it by adding
        /// and removing nodes.
        /// </summary>
        private XmlDocument currentXmlDocCopy = new XmlDocument();

        /// <summary>
        /// The constructor replaces the instances created by the field initializers, so the three
        /// documents are exactly the objects passed in, shared by reference with the caller.
        /// </summary>
        public XmlDiscoveryDataAccess(XmlDocument currentXmlDoc, XmlDocument previousXmlDoc, XmlDocument currentXmlDocCopy)
        {
            this.currentXmlDoc = currentXmlDoc;
            this.previousXmlDoc = previousXmlDoc;
            this.currentXmlDocCopy = currentXmlDocCopy;
        }

        public XmlDocument GetCurrentDiscoveryXml()
        {
            return currentXmlDoc;
        }

        /// <summary>
        /// Returns one Component per //Components/Component element in the current document, in
        /// document order. Name and Type come from attributes, and an absent attribute gives "".
        /// SystemName, IP and Port come from the Settings child elements, which each component
        /// element is expected to have.
        /// </summary>
        public List<Component> GetAllComponents()
        {
            List<Component> list = new List<Component>();

            XmlNodeList components = currentXmlDoc.SelectNodes(@"//Components/Component");

            foreach (XmlElement component in components)
            {
                XmlElement systemNameElement = (XmlElement)component.SelectSingleNode("Settings/SystemName");
                XmlElement ipElement = (XmlElement)component.SelectSingleNode("Settings/IP");
                XmlElement portElement = (XmlElement)component.SelectSingleNode("Settings/Port");

                Component componentObject = new Component();

                componentObject.Name = component.GetAttribute("Name");
                componentObject.Type = component.GetAttribute("Type");
                componentObject.SystemName = systemNameElement.InnerText;
                componentObject.IP = ipElement.InnerText;
                componentObject.Port = portElement.InnerText;

                list.Add(componentObject);
            }

            return list;
        }

        /// <summary>
        /// Same mapping as GetAllComponents, filtered by an exact, case-sensitive match on the Type
        /// attribute; a null or empty componentType returns an empty list rather than every
        /// component.
        /// </summary>
        public List<Component> GetAllComponents(string componentType)
        {
            List<Component> list = new List<Component>();

            XmlNodeList components = currentXmlDoc.SelectNodes(@"//Components/Component");

            foreach (XmlElement component in components)
            {
                if (!string.IsNullOrEmpty(componentType) && componentType.Equals(component.GetAttribute("Type")))
                {
                    XmlElement systemNameElement = (XmlElement)component.SelectSingleNode("Settings/SystemName");
                    XmlElement ipElement = (XmlElement)component.SelectSingleNode("Settings/IP");
                    XmlElement portElement = (XmlElement)component.SelectSingleNode("Settings/Port");

                    Component componentObject = new Component();

                    componentObject.Name = component.GetAttribute("Name");
                    componentObject.Type = component.GetAttribute("Type");
                    componentObject.SystemName = systemNameElement.InnerText;
                    componentObject.IP = ipElement.InnerText;
                    componentObject.Port = portElement.InnerText;

                    list.Add(componentObject);
                }

            }

            return list;
        }


        /// <summary>
        /// Distinct Type attribute values in first-seen order, e.g. types Db, Web, Db give [Db,
        /// Web]; a component without a Type attribute contributes "".
        /// </summary>
        public List<string> GetAllComponentTypes()
        {
            List<string> componentTypes = new List<string>();
            foreach (XmlElement xe in currentXmlDoc.SelectNodes(@"//Components/Component"))
            {
                string componentType = xe.GetAttribute("Type");

                if (!(componentTypes.Contains(componentType)))
                {
                    componentTypes.Add(componentType);
                }
            }
            return componentTypes;
        }

        /// <summary>
        /// Components in the current snapshot whose Name/Type pair does not appear in the previous
        /// one, found by building one delimited string of the previous pairs and checking each
        /// current pair against it.
        /// </summary>
        public List<Component> GetAddedComponents()
        {
            string previousList = string.Empty;
            string currentComponent = string.Empty;

            List<Component> added = new List<Component>();

            XmlNodeList previousComponents = previousXmlDoc.SelectNodes(@"//Components/Component");
            XmlNodeList currentComponents = currentXmlDoc.SelectNodes(@"//Components/Component");

            foreach (XmlElement xe in previousComponents)
            {
                // Builds "::Name/Type" entries; for previous components Alpha/Db and Beta/Web the
                // string becomes "::Alpha/Db::Beta/Web" before the closing "::" is added.
                previousList += ("::" + xe.GetAttribute("Name") + "/" + xe.GetAttribute("Type"));
            }
            // The closing delimiter lets every entry be matched as "::pair::", so "Alpha/Db"
            // cannot match inside "::Alpha/DbX::". With an empty previous snapshot the string is
            // just "::", and every current component counts as added.
            previousList += "::";

            foreach (XmlElement xe in currentComponents)
            {
                string name = xe.GetAttribute("Name");
                string type = xe.GetAttribute("Type");

                currentComponent = name + "/" + type;

                // For example, current Gamma/Db checked against "::Alpha/Db::Beta/Web::" is not
                // found, so Gamma is returned with its settings read from the current document.
                if (!previousList.Contains("::" + currentComponent + "::"))
                {
                    XmlElement systemNameElement = (XmlElement)xe.SelectSingleNode("Settings/SystemName");
                    XmlElement ipElement = (XmlElement)xe.SelectSingleNode("Settings/IP");
                    XmlElement portElement = (XmlElement)xe.SelectSingleNode("Settings/Port");

                    Component component = new Component();

                    component.Name = name;
                    component.Type = type;
                    component.SystemName = systemNameElement.InnerText;
                    component.IP = ipElement.InnerText;
                    component.Port = portElement.InnerText;

                    added.Add(component);
                }
            }

            return added;
        }

        /// <summary>
        /// Mirror of GetAddedComponents: builds the delimited list from the current snapshot and
        /// returns previous components missing from it. Their settings are read from the previous
        /// document, because the node no longer exists in the current one.
        /// </summary>
        public List<Component> GetRemovedComponents()
        {
            string currentList = string.Empty;
            string previousComponent = string.Empty;

            List<Component> removed = new List<Component>();

            XmlNodeList previousComponents = previousXmlDoc.SelectNodes(@"//Components/Component");
            XmlNodeList currentComponents = currentXmlDoc.SelectNodes(@"//Components/Component");

            foreach (XmlElement xe in currentComponents)
            {
                currentList += ("::" + xe.GetAttribute("Name") + "/" + xe.GetAttribute("Type"));
            }
            currentList += "::";

            foreach (XmlElement xe in previousComponents)
            {
                string name = xe.GetAttribute("Name");
                string type = xe.GetAttribute("Type");

                previousComponent = name + "/" + type;

                // A component renamed or retyped counts as removed here and as added in
                // GetAddedComponents, since the key is the Name/Type pair.
                if (!currentList.Contains("::" + previousComponent + "::"))
                {
                    XmlElement systemNameElement = (XmlElement)xe.SelectSingleNode("Settings/SystemName");
                    XmlElement ipElement = (XmlElement)xe.SelectSingleNode("Settings/IP");
                    XmlElement portElement = (XmlElement)xe.SelectSingleNode("Settings/Port");

                    Component component = new Component();

                    component.Name = name;
                    component.Type = type;
                    component.SystemName = systemNameElement.InnerText;
                    component.IP = ipElement.InnerText;
                    component.Port = portElement.InnerText;

                    removed.Add(component);
                }
            }

            return removed;
        }

        /// <summary>
        /// Trimmed Name attributes of the Test elements under the component matching both Name and
        /// Type in the current snapshot; an unmatched component yields an empty list.
        /// </summary>
        public List<string> GetTests(Component component)
        {
            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            // The name and type values are placed inside single-quoted XPath literals, so the
            // query selects by exact attribute equality.
            XmlNodeList tests = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");

            foreach (XmlElement test in tests)
            {
                list.Add(test.GetAttribute("Name").Trim());
            }
            return list;
        }    
        
        /// <summary>
        /// Trimmed names of descriptors under one named test of the component in the current
        /// snapshot, in document order.
        /// </summary>
        public List<string> GetDescriptors(string testName, Component component)
        {
            List<string> list = new List<string>();       

            string name = component.Name;
            string type = component.Type;

            XmlNodeList descriptors = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + testName + "']/Descriptors/Descriptor");

            foreach (XmlElement descriptor in descriptors)
            {
                list.Add(descriptor.GetAttribute("Name").Trim());
            }

            return list;
        }

        /// <summary>
        /// Counts the same nodes GetDescriptors selects; 0 when the component, the test or its
        /// Descriptors element is absent.
        /// </summary>
        public int CheckAvailableDescriptors(string testName, Component component)
        {
            string name = component.Name;
            string type = component.Type;
            XmlNodeList descriptors = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + testName + "']/Descriptors/Descriptor");
            return descriptors.Count;
        }

        /// <summary>
        /// Test names enabled for the component now but not in the previous snapshot, using the
        /// same "::name::" delimited-string check as the component diff. Names are compared exactly
        /// as stored, without trimming.
        /// </summary>
        public List<string> GetAddedTests(Component component)
        {
            string previousNames = string.Empty;
            string testName = string.Empty;

            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            XmlNodeList previousTests = previousXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");
            XmlNodeList currentTests = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");

            foreach (XmlElement test in previousTests)
            {
                previousNames = previousNames + "::" + test.GetAttribute("Name");
            }
            // If the component did not exist before, previousNames is just "::" and all of its
            // current tests are reported as added.
            previousNames += "::";

            foreach (XmlElement test in currentTests)
            {
                testName = test.GetAttribute("Name");
                if (!previousNames.Contains("::" + testName + "::"))
                {
                    list.Add(testName);
                }
            }

            return list;
        }

        /// <summary>
        /// Test names the component had in the previous snapshot but no longer has in the current
        /// one; a component absent from the current snapshot reports all its previous tests.
        /// </summary>
        public List<string> GetRemovedTests(Component component)
        {
            string testName = string.Empty;
            string currentNames = string.Empty;

            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            XmlNodeList previousTests = previousXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");
            XmlNodeList currentTests = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");

            foreach (XmlElement test in currentTests)
            {
                currentNames = currentNames + "::" + test.GetAttribute("Name");
            }
            currentNames += "::";

            foreach (XmlElement test in previousTests)
            {
                testName = test.GetAttribute("Name");
                if (!currentNames.Contains("::" + testName + "::"))
                {
                    list.Add(testName);
                }
            }

            return list;
        }

        /// <summary>
        /// Descriptor names added under one test since the previous snapshot. Unlike the test
        /// diffs, names are trimmed on both sides, so " D1 " and "D1" are treated as the same
        /// descriptor.
        /// </summary>
        public List<string> GetAddedDescriptors(string testName, Component component)
        {
            string previousNames = string.Empty;
            string descriptorName = string.Empty;

            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            XmlNodeList previousDescriptors = previousXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + testName + "']/Descriptors/Descriptor");
            XmlNodeList currentDescriptors = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + testName + "']/Descriptors/Descriptor");
            foreach (XmlElement descriptor in previousDescriptors)
            {
                previousNames = previousNames + "::" + (descriptor.GetAttribute("Name")).Trim();
            }
            previousNames += "::";

            foreach (XmlElement descriptor in currentDescriptors)
            {
                descriptorName = (descriptor.GetAttribute("Name")).Trim();
                if (!previousNames.Contains("::" + descriptorName + "::"))
                {
                    list.Add(descriptorName);
                }
            }

            return list;
        }

        /// <summary>
        /// Descriptor names present under the test in the previous snapshot and gone from the
        /// current one, compared after trimming.
        /// </summary>
        public List<string> GetRemovedDescriptors(string TestName, Component component)
        {
            string descriptorName = string.Empty;
            string currentNames = string.Empty;

            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            XmlNodeList previousDescriptors = previousXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + TestName + "']/Descriptors/Descriptor");

            XmlNodeList currentDescriptors = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + TestName + "']/Descriptors/Descriptor");
            foreach (XmlElement descriptor in currentDescriptors)
            {
                currentNames = currentNames + "::" + (descriptor.GetAttribute("Name")).Trim();
            }
            currentNames += "::";

            foreach (XmlElement descriptor in previousDescriptors)
            {
                descriptorName = (descriptor.GetAttribute("Name")).Trim();
                if (!currentNames.Contains("::" + descriptorName + "::"))
                {
                    list.Add(descriptorName);
                }
            }

            return list;
        }

        /// <summary>
        /// Compares the concatenated text of the whole Settings element between the two snapshots,
        /// so a change to any child (SystemName, IP, Port or others) returns true. For example,
        /// "hostA10.0.0.18080" against "hostA10.0.0.28080" differs and returns true. The component
        /// must exist with a Settings element in both documents before this is called.
        /// </summary>
        public bool IsComponentPropertyChanged(Component component)
        {
            string currentValue = string.Empty;
            string previousValue = string.Empty;

            string name = component.Name;
            string type = component.Type;

            XmlElement previousSettings = (XmlElement)previousXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/Settings");
            XmlElement currentSettings = (XmlElement)currentXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/Settings");
            currentValue = currentSettings.InnerText;
            previousValue = previousSettings.InnerText;
            // InnerText returns a string even for empty elements, so the comparison runs whenever
            // both Settings elements were found.
            if ((previousValue != null) && (currentValue != null))
            {
                if (!(currentValue.Equals(previousValue)))
                {
                    return true;

                }
            }
            return false;
        }

        /// <summary>
        /// Compares the IP held by the passed Component object, not the current document, against
        /// the IP stored for the same Name/Type in the previous snapshot.
        /// </summary>
        public bool isComponentIpPropertyChanged(Component component)
        {
            string name = component.Name;
            string type = component.Type;
            string currentIp = component.IP;
            string previousIp = string.Empty;

            XmlElement previousIpElement = (XmlElement)previousXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']" + "/Settings/IP");

            // No previous entry means nothing to compare against, so a newly added component
            // reports no IP change.
            if (previousIpElement != null)
            {
                previousIp = previousIpElement.InnerText;
                if (!string.IsNullOrEmpty(previousIp) && !previousIp.Trim().Equals(currentIp))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Looks up by component Name only, so one component name used with several types can
        /// return several entries, one per matching test node, in document order.
        /// </summary>
        public List<string> GetComponentType(string componentName, string testName)
        {
            XmlNodeList tests = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + componentName + "']/EnabledTests/Test[@Name='" + testName + "']");
            List<string> componentTypes = new List<string>();

            foreach (XmlElement testXe in tests)
            {
                // A Test sits under EnabledTests, which sits under Component, so two ParentNode
                // steps reach the component element that holds the Type attribute.
                XmlElement component = (XmlElement)testXe.ParentNode.ParentNode;
                string componentType = component.GetAttribute("Type").Trim();

                componentTypes.Add(componentType);
            }

            return componentTypes;
        }

        /// <summary>
        /// Copies the component's full subtree from the previous snapshot into the copy document's
        /// first Components element. Nothing changes when the component is not in the previous
        /// snapshot or the copy has no Components element.
        /// </summary>
        public void AddComponentIntoNextDiscovery(string componentName, string componentType)
        {
            try
            {
                XmlNode component = previousXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + componentName + "' and @Type='" + componentType + "']");
                if (component != null)
                {
                    // A node owned by one XmlDocument cannot be appended into another, so
                    // ImportNode with deep=true creates an equivalent subtree owned by the copy
                    // document first.
                    component = currentXmlDocCopy.ImportNode(component, true);
                    XmlNode components = currentXmlDocCopy.SelectSingleNode(@"//Components");

                    if (components != null)
                    {
                        // Appending does not look for an existing Name/Type match, so the new
                        // element is added after any existing children.
                        components.AppendChild(component);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("addComponentIntoNextDiscovery Failed for " + componentName + " " + componentType + ". " + e.Message);
            }
        }

        /// <summary>
        /// Deletes the first component matching Name and Type from the copy document; an unmatched
        /// pair leaves the copy unchanged.
        /// </summary>
        public void RemoveComponentFromNextDiscovery(string componentName, string componentType)
        {
            try
            {
                XmlNode component = currentXmlDocCopy.SelectSingleNode(@"//Components/Component[@Name='" + componentName + @"' and @Type='" + componentType + @"']");
                if (component != null)
                {
                    component.ParentNode.RemoveChild(component);
                }
            }
            catch (Exception e)
            {
                Logger.Error("RemoveComponentFromNextDiscovery Failed for " + componentName + @"\" + componentType + ". " + e.Message);
            }
        }

        /// <summary>
        /// For each listed test name, imports that test's subtree from the previous snapshot into
        /// the matching component's EnabledTests in the copy. Names missing from the previous
        /// snapshot are skipped, and so are components without EnabledTests in the copy.
        /// </summary>
        public void AddTestIntoNextDiscovery(string componentName, string componentType, List<string> failedTests)
        {
            // Declared outside the try block so the catch can log the test being processed when a
            // failure happened; any exception stops the loop, and later tests are not added.
            string testName = string.Empty;
            try
            {
                foreach (string test in failedTests)
                {
                    testName = test;
                    XmlNode xnTest = previousXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + componentName + @"' and @Type='" + componentType + @"']/EnabledTests/Test[@Name='" + testName + @"']");
                    if (xnTest != null)
                    {
                        xnTest = currentXmlDocCopy.ImportNode(xnTest, true);
                        XmlNode xnEnabledTests = currentXmlDocCopy.SelectSingleNode(@"//Components/Component[@Name='" + componentName + @"' and @Type='" + componentType + @"']/EnabledTests");

                        if (xnEnabledTests != null)
                        {
                            xnEnabledTests.AppendChild(xnTest);
                        }
                    }

                }
                
            }
            catch (Exception e)
            {
                Logger.Error("AddTestIntoNextDiscovery Failed for " + componentName + @"\" + componentType + @"\" + testName + ". " + e.Message);
            }
        }

        /// <summary>
        /// Removes each listed test from the matching component in the copy; names not found are
        /// skipped.
        /// </summary>
        public void RemoveTestFromNextDiscovery(string componentName, string componentType, List<string> failedTests)
        {
            // Holds the current loop item for the error message; an exception ends the loop at
            // that test.
            string testName = string.Empty;
            try
            {

                foreach (string test in failedTests)
                {
                    testName = test;
                    XmlNode xnTest = currentXmlDocCopy.SelectSingleNode(@"//Components/Component[@Name='" + componentName + @"' and @Type='" + componentType + @"']/EnabledTests/Test[@Name='" + testName + @"']");

                    if (xnTest != null)
                    {
                        xnTest.ParentNode.RemoveChild(xnTest);
                    }
                }

                
            }
            catch (Exception e)
            {
                Logger.Error("RemoveTestFromNextDiscovery Failed for " + componentName + @"\" + componentType + @"\" + testName + ". " + e.Message);
            }
        }

        /// <summary>
        /// Imports each listed descriptor of one test from the previous snapshot into the copy. It
        /// appends to the test's existing Descriptors element, or creates that element when the
        /// test exists in the copy without one.
        /// </summary>
        public void AddDescriptorIntoNextDiscovery(string componentName, string componentType, string testName, List<string> failedDescriptors)
        {
            // Kept outside the try so the log names the descriptor being processed when a failure
            // stopped the loop.
            string descriptor = string.Empty;
            try
            {

                foreach (string failedDescriptor in failedDescriptors)
                {
                    descriptor = failedDescriptor;

                    XmlNode xnDescriptor = previousXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + componentName + @"' and @Type='" + componentType + @"']/EnabledTests/Test[@Name='" + testName + @"']/Descriptors/Descriptor[@Name='" + descriptor + @"']");

                    if (xnDescriptor != null)
                    {
                        xnDescriptor = currentXmlDocCopy.ImportNode(xnDescriptor, true);
                        XmlNode xnEnabledDescriptors = currentXmlDocCopy.SelectSingleNode(@"//Components/Component[@Name='" + componentName + @"' and @Type='" + componentType + @"']/EnabledTests/Test[@Name='" + testName + @"']/Descriptors");

                        if (xnEnabledDescriptors != null)
                        {
                            xnEnabledDescriptors.AppendChild(xnDescriptor);
                        }
                        else
                        {
                            XmlNode xnEnabledTest = currentXmlDocCopy.SelectSingleNode(@"//Components/Component[@Name='" + componentName + @"' and @Type='" + componentType + @"']/EnabledTests/Test[@Name='" + testName + @"']");

                            if (xnEnabledTest != null)
                            {
                                // CreateNode with an empty namespace URI creates a plain element
                                // named Descriptors in no namespace, owned by the copy document.
                                XmlNode xnNewDescriptor = currentXmlDocCopy.CreateNode("element", "Descriptors", "");
                                
                                // Later descriptors in the same call find this new Descriptors
                                // element through the earlier query, because it was attached to
                                // the test in the step below.
                                xnNewDescriptor.AppendChild(xnDescriptor);
                                xnEnabledTest.AppendChild(xnNewDescriptor);
                            }
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                Logger.Error("AddDescriptorsIntoNextDiscovery Failed for " + componentName + @"\" + componentType + @"\" + testName + @"\" + descriptor + ". " + e.Message);
            }
        }

        /// <summary>
        /// Removes each listed descriptor from one test of the matching component in the copy;
        /// descriptors not found are skipped, and an exception stops the loop and is logged with
        /// that descriptor's name.
        /// </summary>
        public void RemoveDescriptorFromNextDiscovery(string componentName, string componentType, string testName, List<string> failedDescriptors)
        {
            string descriptor = string.Empty;
            try
            {

                foreach (string failedDescriptor in failedDescriptors)
                {
                    descriptor = failedDescriptor;

                    XmlNode xnDescriptor = currentXmlDocCopy.SelectSingleNode(@"//Components/Component[@Name='" + componentName + @"' and @Type='" + componentType + @"']/EnabledTests/Test[@Name='" + testName + @"']/Descriptors/Descriptor[@Name='" + descriptor + @"']");

                    if (xnDescriptor != null)
                    {
                        xnDescriptor.ParentNode.RemoveChild(xnDescriptor);
                    }
                }
                
            }
            catch (Exception e)
            {
                Logger.Error("RemoveDescriptorsFromNextDiscovery Failed for " + componentName + @"\" + componentType + @"\" + testName + @"\" + descriptor + ". " + e.Message);
            }
        }
    }
}
