using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using zenroTia.Common.Utilities;

namespace zenroTia.Manager.Data
{
    public class XmlDiscoveryDataAccess : IDiscoveryDataAccess
    {
        private XmlDocument previousXmlDoc = new XmlDocument();
        private XmlDocument currentXmlDoc = new XmlDocument();
        private XmlDocument currentXmlDocCopy = new XmlDocument();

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

        public List<Component> GetAllComponents()
        {
            List<Component> list = new List<Component>();

            XmlNodeList components = currentXmlDoc.SelectNodes(@"//Components/Component");

            foreach (XmlElement component in components)
            {
                XmlElement xe = (XmlElement)component.SelectSingleNode("Settings/SystemName");
                XmlElement xe1 = (XmlElement)component.SelectSingleNode("Settings/IP");
                XmlElement xe2 = (XmlElement)component.SelectSingleNode("Settings/Port");

                Component componentObject = new Component();

                componentObject.Name = component.GetAttribute("Name");
                componentObject.Type = component.GetAttribute("Type");
                componentObject.SystemName = xe.InnerText;
                componentObject.IP = xe1.InnerText;
                componentObject.Port = xe2.InnerText;

                list.Add(componentObject);
            }

            return list;
        }

        public List<Component> GetAllComponents(string componentType)
        {
            List<Component> list = new List<Component>();

            XmlNodeList components = currentXmlDoc.SelectNodes(@"//Components/Component");

            foreach (XmlElement component in components)
            {
                if (!string.IsNullOrEmpty(componentType) && componentType.Equals(component.GetAttribute("Type")))
                {
                    XmlElement xe = (XmlElement)component.SelectSingleNode("Settings/SystemName");
                    XmlElement xe1 = (XmlElement)component.SelectSingleNode("Settings/IP");
                    XmlElement xe2 = (XmlElement)component.SelectSingleNode("Settings/Port");

                    Component componentObject = new Component();

                    componentObject.Name = component.GetAttribute("Name");
                    componentObject.Type = component.GetAttribute("Type");
                    componentObject.SystemName = xe.InnerText;
                    componentObject.IP = xe1.InnerText;
                    componentObject.Port = xe2.InnerText;

                    list.Add(componentObject);
                }

            }

            return list;
        }


        public List<string> GetAllComponentTypes()
        {
            List<string> componentUnits = new List<string>();
            foreach (XmlElement xe in currentXmlDoc.SelectNodes(@"//Components/Component"))
            {
                string testType = xe.GetAttribute("Type");

                if (!(componentUnits.Contains(testType)))
                {
                    componentUnits.Add(testType);
                }
            }
            return componentUnits;
        }

        public List<Component> GetAddedComponents()
        {
            string previousList = string.Empty;
            string currentComponent = string.Empty;

            List<Component> added = new List<Component>();

            XmlNodeList previousComponents = previousXmlDoc.SelectNodes(@"//Components/Component");
            XmlNodeList currentComponents = currentXmlDoc.SelectNodes(@"//Components/Component");

            foreach (XmlElement xe in previousComponents)
            {
                previousList += ("::" + xe.GetAttribute("Name") + "/" + xe.GetAttribute("Type"));
            }
            previousList += "::";

            foreach (XmlElement xe in currentComponents)
            {
                string name = xe.GetAttribute("Name");
                string type = xe.GetAttribute("Type");

                currentComponent = name + "/" + type;

                if (!previousList.Contains("::" + currentComponent + "::"))
                {
                    XmlElement xe1 = (XmlElement)xe.SelectSingleNode("Settings/SystemName");
                    XmlElement xe2 = (XmlElement)xe.SelectSingleNode("Settings/IP");
                    XmlElement xe3 = (XmlElement)xe.SelectSingleNode("Settings/Port");

                    Component component = new Component();

                    component.Name = name;
                    component.Type = type;
                    component.SystemName = xe1.InnerText;
                    component.IP = xe2.InnerText;
                    component.Port = xe3.InnerText;

                    added.Add(component);
                }
            }

            return added;
        }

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

                if (!currentList.Contains("::" + previousComponent + "::"))
                {
                    XmlElement xe1 = (XmlElement)xe.SelectSingleNode("Settings/SystemName");
                    XmlElement xe2 = (XmlElement)xe.SelectSingleNode("Settings/IP");
                    XmlElement xe3 = (XmlElement)xe.SelectSingleNode("Settings/Port");

                    Component component = new Component();

                    component.Name = name;
                    component.Type = type;
                    component.SystemName = xe1.InnerText;
                    component.IP = xe2.InnerText;
                    component.Port = xe3.InnerText;

                    removed.Add(component);
                }
            }

            return removed;
        }

        public List<string> GetTests(Component component)
        {
            string temp = string.Empty;
            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            XmlNodeList tests = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");

            foreach (XmlElement test in tests)
            {
                temp = test.GetAttribute("Name").Trim();
                list.Add(temp);
            }
            return list;
        }    
        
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

        public int CheckAvailableDescriptors(string testName, Component component)
        {
            string name = component.Name;
            string type = component.Type;
            XmlNodeList descriptors = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + testName + "']/Descriptors/Descriptor");
            return descriptors.Count;
        }

        public List<string> GetAddedTests(Component component)
        {
            string temp1 = string.Empty;
            string temp2 = string.Empty;

            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            XmlNodeList previousTests = previousXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");
            XmlNodeList currentTests = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");

            foreach (XmlElement test in previousTests)
            {
                temp1 = temp1 + "::" + test.GetAttribute("Name");
            }
            temp1 += "::";

            foreach (XmlElement test in currentTests)
            {
                temp2 = test.GetAttribute("Name");
                if (!temp1.Contains("::" + temp2 + "::"))
                {
                    list.Add(temp2);
                }
            }

            return list;
        }

        public List<string> GetRemovedTests(Component component)
        {
            string temp1 = string.Empty;
            string temp2 = string.Empty;

            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            XmlNodeList previousTests = previousXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");
            XmlNodeList currentTests = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test");

            foreach (XmlElement test in currentTests)
            {
                temp2 = temp2 + "::" + test.GetAttribute("Name");
            }
            temp2 += "::";

            foreach (XmlElement test in previousTests)
            {
                temp1 = test.GetAttribute("Name");
                if (!temp2.Contains("::" + temp1 + "::"))
                {
                    list.Add(temp1);
                }
            }

            return list;
        }

        public List<string> GetAddedDescriptors(string testName, Component component)
        {
            string temp1 = string.Empty;
            string temp2 = string.Empty;

            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            XmlNodeList previousDescriptors = previousXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + testName + "']/Descriptors/Descriptor");
            XmlNodeList currentDescriptors = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + testName + "']/Descriptors/Descriptor");
            foreach (XmlElement descriptor in previousDescriptors)
            {
                temp1 = temp1 + "::" + (descriptor.GetAttribute("Name")).Trim();
            }
            temp1 += "::";

            foreach (XmlElement descriptor in currentDescriptors)
            {
                temp2 = (descriptor.GetAttribute("Name")).Trim();
                if (!temp1.Contains("::" + temp2 + "::"))
                {
                    list.Add(temp2);
                }
            }

            return list;
        }

        public List<string> GetRemovedDescriptors(string TestName, Component component)
        {
            string temp1 = string.Empty;
            string temp2 = string.Empty;

            string name = component.Name;
            string type = component.Type;

            List<string> list = new List<string>();

            XmlNodeList previousDescriptors = previousXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + TestName + "']/Descriptors/Descriptor");

            XmlNodeList currentDescriptors = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/EnabledTests/Test[@Name='" + TestName + "']/Descriptors/Descriptor");
            foreach (XmlElement descriptor in currentDescriptors)
            {
                temp2 = temp2 + "::" + (descriptor.GetAttribute("Name")).Trim();
            }
            temp2 += "::";

            foreach (XmlElement descriptor in previousDescriptors)
            {
                temp1 = (descriptor.GetAttribute("Name")).Trim();
                if (!temp2.Contains("::" + temp1 + "::"))
                {
                    list.Add(temp1);
                }
            }

            return list;
        }

        public bool IsComponentPropertyChanged(Component component)
        {
            string currentValue = string.Empty;
            string previousValue = string.Empty;

            string name = component.Name;
            string type = component.Type;

            XmlElement xe1 = (XmlElement)previousXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/Settings");
            XmlElement xe2 = (XmlElement)currentXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']/Settings");
            currentValue = xe2.InnerText;
            previousValue = xe1.InnerText;
            if ((previousValue != null) && (currentValue != null))
            {
                if (!(currentValue.Equals(previousValue)))
                {
                    return true;

                }
            }
            return false;
        }

        public bool isComponentIpPropertyChanged(Component component)
        {
            string name = component.Name;
            string type = component.Type;
            string currentIp = component.IP;
            string previousIp = string.Empty;

            XmlElement xe1 = (XmlElement)previousXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + name + "' and @Type='" + type + "']" + "/Settings/IP");

            if (xe1 != null)
            {
                previousIp = xe1.InnerText;
                if (!string.IsNullOrEmpty(previousIp) && !previousIp.Trim().Equals(currentIp))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        
        public List<string> GetComponentType(string componentName, string testName)
        {
            XmlNodeList tests = currentXmlDoc.SelectNodes(@"//Components/Component[@Name='" + componentName + "']/EnabledTests/Test[@Name='" + testName + "']");
            List<string> returnArray = new List<string>();

            foreach (XmlElement testXe in tests)
            {
                XmlElement xe = (XmlElement)testXe.ParentNode.ParentNode;
                string testType = xe.GetAttribute("Type").Trim();

                returnArray.Add(testType);
            }

            return returnArray;
        }

        public void AddComponentIntoNextDiscovery(string componentName, string componentType)
        {
            try
            {
                XmlNode component = previousXmlDoc.SelectSingleNode(@"//Components/Component[@Name='" + componentName + "' and @Type='" + componentType + "']");
                if (component != null)
                {
                    component = currentXmlDocCopy.ImportNode(component, true);
                    XmlNode components = currentXmlDocCopy.SelectSingleNode(@"//Components");

                    if (components != null)
                    {
                        components.AppendChild(component);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("addComponentIntoNextDiscovery Failed for " + componentName + " " + componentType + ". " + e.Message);
            }
        }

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

        public void AddTestIntoNextDiscovery(string componentName, string componentType, List<string> failedTests)
        {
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

        public void RemoveTestFromNextDiscovery(string componentName, string componentType, List<string> failedTests)
        {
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

        public void AddDescriptorIntoNextDiscovery(string componentName, string componentType, string testName, List<string> failedDescriptors)
        {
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
                                XmlNode xnNewDescriptor = currentXmlDocCopy.CreateNode("element", "Descriptors", "");
                                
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
