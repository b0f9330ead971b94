/*
 * Turns XML alert snapshots, each listing Measure elements under StateData/BadMeasures, into
 * backslash-separated paths paired with a state and a notification message. A path is built from
 * the component (cut at its first colon when it ends in ":NULL"), the component type, a layer name
 * from the IConfigAccess, the test, an optional descriptor and the measure name. Some methods
 * report every measure of the current snapshot. Others compare it with the previous snapshot to
 * find measures that appeared or disappeared. Overloads taking a list of test names fold the
 * descriptors of those tests into one entry per path, and two lookups search the current snapshot
 * for a single measure.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using zenroTia.Common.Utilities;
using System.Linq;

namespace zenroTia.Manager.Data
{
    /// <summary>
    /// Holds one or two snapshots for the life of the object and reads them on every call, with
    /// nothing cached. Each method selects the Measure nodes again, and the path-building methods
    /// call IConfigAccess.GetLayerName for every measure they process.
    /// </summary>
    public class XmlStateData : IStateDataAccess, IDataAccess
    {
        /// <summary>
        /// Current snapshot, read by every method. When it is null, each method returns an empty
        /// list, an empty string or null.
        /// </summary>
        private XmlDocument stateXMLDoc;
        /// <summary>
        /// Previous snapshot, set only by the two-argument constructor. The comparison methods
        /// (GetNewUnhealthyMeasures, GetMeasuresBecameHealthy) return empty lists while it is null.
        /// </summary>
        private XmlDocument previousXmlDoc;

        /// <summary>
        /// Use for plain reads of one snapshot. previousXmlDoc stays null, so the comparison
        /// methods yield nothing through an instance made here.
        /// </summary>
        public XmlStateData(XmlDocument stateXMLDoc)
        {
            this.stateXMLDoc = stateXMLDoc;
        }

        /// <summary>
        /// Argument order is previous first, then current. Swapping them makes the "new" methods
        /// report measures that went away and the "healthy" methods report measures that appeared,
        /// each under its own matching rule.
        /// </summary>
        public XmlStateData(XmlDocument previousXmlDoc, XmlDocument currentStateXmlDoc)
        {
            this.previousXmlDoc = previousXmlDoc;
            this.stateXMLDoc = currentStateXmlDoc;
        }

        #region IStateDataAccess Members

        /// <summary>
        /// Returns one three-item list per current measure: [path, state, message]. Output follows
        /// the document order of the Measure nodes, and nothing is deduplicated, so two nodes with
        /// equal fields give two equal entries.
        /// </summary>
        public List<List<string>> GetUnhealthyMeasures(IConfigAccess configData)
        {
            List<List<string>> unhealthyMeasures = new List<List<string>>();
            // The config is checked before the snapshot because every path needs GetLayerName. The
            // caller then gets an empty list and only a debug log line.
            if (configData == null)
            {
                Logger.Debug("Inside StateDataProvider - Config data null");
                return unhealthyMeasures;
            }
            // With no current snapshot the still-empty list is returned instead of failing.
            if (this.stateXMLDoc != null)
            {
                // The leading // matches a StateData element at any depth, so other elements may
                // wrap it. An empty BadMeasures gives an empty result.
                XmlNodeList badMeasures = this.stateXMLDoc.SelectNodes("//StateData/BadMeasures/Measure");
                foreach (XmlNode tempNode in badMeasures)
                {
                    Measure measure = new Measure();
                    // Children are matched by element name, not position, so their order does not
                    // matter here. Unknown names are skipped, a repeated name keeps its last
                    // value, and a missing child leaves that property as a new Measure has it.
                    foreach (XmlNode childNode in tempNode.ChildNodes)
                    {
                        if (childNode.Name.Equals("Name"))
                            measure.Name = childNode.InnerText;
                        else if (childNode.Name.Equals("Test"))
                            measure.TestName = childNode.InnerText;
                        else if (childNode.Name.Equals("Descriptor"))
                            measure.DescriptorName = childNode.InnerText;
                        else if (childNode.Name.Equals("Component"))
                            measure.ComponentName = childNode.InnerText;
                        else if (childNode.Name.Equals("State"))
                            measure.State = childNode.InnerText;
                        else if (childNode.Name.Equals("ComponentType"))
                            measure.ComponentType = childNode.InnerText;
                        else if (childNode.Name.Equals("ServiceNames"))
                            measure.ServiceName = childNode.InnerText;
                        else if (childNode.Name.Equals("StartTime"))
                            measure.StartTime = childNode.InnerText;
                        else if (childNode.Name.Equals("AlertDescription"))
                            measure.AlertDescription = childNode.InnerText;
                    }

                    string componentname = string.Empty;
                    // Only a trailing ":NULL" triggers the cut, and Split keeps what comes before
                    // the first colon. So "web01:NULL" gives "web01" and "web01:8080:NULL" also
                    // gives "web01", while "web01:8080" is kept whole.
                    if (measure.ComponentName.EndsWith(":NULL"))
                    {
                        componentname = measure.ComponentName.Split(':')[0];
                    }
                    else
                    {
                        componentname = measure.ComponentName;
                    }

                    // The layer sits in the middle of the path, so the same test on the same
                    // component gets a different path if the configuration maps it to another
                    // layer.
                    string layer = configData.GetLayerName(measure.TestName, measure.ComponentType, true);
                    string delim = @"\";
                    // For component "web01", type "Server", layer "OS", test "Disk", descriptor
                    // "C" and name "Free", the finished path is web01\Server\OS\Disk\C\Free. delim
                    // is a single backslash because the string is verbatim.
                    string node = componentname + delim + measure.ComponentType + delim + layer + delim + measure.TestName;
                    // Trim makes a whitespace-only descriptor count as absent, so "  " adds no
                    // segment.
                    if (measure.DescriptorName != null && measure.DescriptorName.Trim() != string.Empty)
                    {
                        node += delim + measure.DescriptorName;
                    }

                    string refMessage = measure.AlertDescription; // this message will be used for all notification mechanism.
                    if (!string.IsNullOrEmpty(measure.ServiceName))
                    {
                        // A single service, with no comma, gets the singular wording, and the name
                        // is inserted unchanged.
                        if (!measure.ServiceName.Contains(','))
                        {
                            refMessage += " The problem is impacting the following service: " + measure.ServiceName + ".";
                        }
                        else
                        {
                            // Only the last comma becomes " and ", and earlier commas stay as they
                            // are. For "A,B,C" the last comma is at index 3, Remove gives "A,BC"
                            // and Insert gives "A,B and C".
                            int temp = measure.ServiceName.LastIndexOf(',');
                            string replacedString = measure.ServiceName.Remove(temp, 1).Insert(temp, " and ");
                            refMessage += " The problem is impacting the following services: " + replacedString + ".";
                        }
                    }
                    

                    // The measure name is always the last segment, after the optional descriptor.
                    node += delim + measure.Name;
                    // Item order is what callers index by: 0 is the path, 1 the state, 2 the
                    // message.
                    List<string> innerList = new List<string>();
                    innerList.Add(node);
                    innerList.Add(measure.State); 
                    innerList.Add(refMessage);

                    unhealthyMeasures.Add(innerList);

                }
            }
            return unhealthyMeasures;
        }

        /// <summary>
        /// Works like the one-argument overload except for tests named in
        /// testsWithDescriptorsExcluded. Their measures with a non-blank descriptor are grouped by
        /// component\type\layer\test\name, ignoring the descriptor, and each group becomes one
        /// entry. Every entry has six items: path, state, message, start time, path without the
        /// measure name, and measure name. Ordinary entries come first in document order, grouped
        /// ones after them.
        /// </summary>
        public List<List<string>> GetUnhealthyMeasures(IConfigAccess configData, List<string> testsWithDescriptorsExcluded)
        {
            List<List<string>> unhealthyMeasures = new List<List<string>>();
            // Maps a group key to a six-item list: descriptor names joined by "~$$~", state,
            // message, start time, base path and measure name. Index 0 differs from the output
            // list, where the key takes its place.
            Hashtable htUnhealthyMeasuresDescriptorExcluded = new Hashtable();
            // Declared outside the loop but reset from the alert description at the top of each
            // iteration, so no text carries over from one measure to the next.
            string refMessageDescriptorExcluded = string.Empty;
            if (configData == null)
            {
                Logger.Debug("Inside StateDataProvider - Config data null");
                return unhealthyMeasures;
            }
            if (this.stateXMLDoc != null)
            {
                XmlNodeList badMeasures = this.stateXMLDoc.SelectNodes("//StateData/BadMeasures/Measure");
                foreach (XmlNode tempNode in badMeasures)
                {
                    Measure measure = new Measure();
                    foreach (XmlNode childNode in tempNode.ChildNodes)
                    {
                        if (childNode.Name.Equals("Name"))
                            measure.Name = childNode.InnerText;
                        else if (childNode.Name.Equals("Test"))
                            measure.TestName = childNode.InnerText;
                        else if (childNode.Name.Equals("Descriptor"))
                            measure.DescriptorName = childNode.InnerText;
                        else if (childNode.Name.Equals("Component"))
                            measure.ComponentName = childNode.InnerText;
                        else if (childNode.Name.Equals("State"))
                            measure.State = childNode.InnerText;
                        else if (childNode.Name.Equals("ComponentType"))
                            measure.ComponentType = childNode.InnerText;
                        else if (childNode.Name.Equals("ServiceNames"))
                            measure.ServiceName = childNode.InnerText;
                        else if (childNode.Name.Equals("StartTime"))
                            measure.StartTime = childNode.InnerText;
                        else if (childNode.Name.Equals("AlertDescription"))
                            measure.AlertDescription = childNode.InnerText;
                    }

                    string componentname = string.Empty;
                    if (measure.ComponentName.EndsWith(":NULL"))
                    {
                        componentname = measure.ComponentName.Split(':')[0];
                    }
                    else
                    {
                        componentname = measure.ComponentName;
                    }

                    string layer = configData.GetLayerName(measure.TestName, measure.ComponentType, true);
                    string delim = @"\";
                    string node = componentname + delim + measure.ComponentType + delim + layer + delim + measure.TestName;
                    // Captured before any descriptor or name is added. For grouped measures it
                    // stays component\type\layer\test; the ordinary branch overwrites it.
                    string nodeWithoutDescriptor = node;

                    refMessageDescriptorExcluded = measure.AlertDescription; // this message will be used for all notification mechanism.
                    // All three conditions must hold. A listed test whose measure has no
                    // descriptor falls to the ordinary branch and gets its own entry.
                    if (testsWithDescriptorsExcluded.Contains(measure.TestName) && measure.DescriptorName != null && measure.DescriptorName.Trim() != string.Empty )
                    {
                        // The key leaves out the descriptor, so web01\Server\OS\Disk\Free collects
                        // descriptors "C", "D" and so on of that measure.
                        node += delim + measure.Name;
                        // Later members of a group update the first member's list in place. Start
                        // time, base path and name at indexes 3 to 5 stay those of the first
                        // member met.
                        if (htUnhealthyMeasuresDescriptorExcluded.Contains(node))
                        {
                            List<string> descriptorList = (List<string>)htUnhealthyMeasuresDescriptorExcluded[node];
                            String descriptorNames = descriptorList[0];
                            String state = descriptorList[1];
                            // Critical descriptors go to the front and all others to the back, so
                            // the first names shown are critical ones. Adding "D" (Major) to "C"
                            // gives "C~$$~D", then adding "E" (Critical) gives "E~$$~C~$$~D".
                            if (measure.State.Equals("Critical"))
                            {
                                descriptorNames = measure.DescriptorName + "~$$~" + descriptorNames;
                            }
                            else
                            {
                                descriptorNames = descriptorNames + "~$$~" + measure.DescriptorName;
                            }
                            // The group state only rises: Minor to Major, and Minor or Major to
                            // Critical. Any other pair keeps the stored value, for example a
                            // stored Critical with a new Major, or a state outside these three
                            // names.
                            if (!descriptorList[1].Equals(measure.State))
                            {
                                if (descriptorList[1].Equals("Major") && measure.State.Equals("Critical"))
                                {
                                    state = "Critical";
                                }
                                else if (descriptorList[1].Equals("Minor") && measure.State.Equals("Critical"))
                                {
                                    state = "Critical";
                                }
                                else if (descriptorList[1].Equals("Minor") && measure.State.Equals("Major"))
                                {
                                    state = "Major";
                                }
                            }
                            string displayDescriptorImpacting = String.Empty;
                            // RemoveEmptyEntries drops empty pieces. Up to ten names are joined
                            // with ", "; with twelve names, the first ten are shown followed by "
                            // and more...".
                            string[] descriptorImpactings = descriptorNames.Split(new string[] { "~$$~" }, StringSplitOptions.RemoveEmptyEntries);
                            if (descriptorImpactings != null && descriptorImpactings.Length <= 10)
                                displayDescriptorImpacting = String.Join(", ", descriptorImpactings);
                            else
                                displayDescriptorImpacting = String.Join(", ", descriptorImpactings, 0, 10) + " and more...";
                            // The message is rebuilt from the current member's alert description
                            // each time. The finished entry therefore carries the last member's
                            // description and services, plus the descriptor list: "Disk low"
                            // becomes "Disk low. The problem impacting descriptors are E, C, D."
                            refMessageDescriptorExcluded = refMessageDescriptorExcluded + ". The problem impacting descriptors are " + displayDescriptorImpacting + ".";
                            if (!String.IsNullOrEmpty(measure.ServiceName))
                            {
                                if (!measure.ServiceName.Contains(','))
                                {
                                    refMessageDescriptorExcluded += " The problem is impacting the following service: " + measure.ServiceName + ".";
                                }
                                else
                                {
                                    int temp = measure.ServiceName.LastIndexOf(',');
                                    string replacedString = measure.ServiceName.Remove(temp, 1).Insert(temp, " and ");
                                    refMessageDescriptorExcluded += " The problem is impacting the following services: " + replacedString + ".";
                                }
                            }
                            

                            // From the second member on, index 0 holds the joined names rather
                            // than a single descriptor.
                            descriptorList[0] = descriptorNames;
                            descriptorList[1] = state;
                            descriptorList[2] = refMessageDescriptorExcluded;

                            htUnhealthyMeasuresDescriptorExcluded[node] = descriptorList;
                        }
                        else
                        {
                            // A group's first member stores a message with the service sentence
                            // but no descriptor sentence. The descriptor list appears only once a
                            // second member is merged, so a one-member group never names its
                            // descriptor.
                            if (!String.IsNullOrEmpty(measure.ServiceName))
                            {
                                if (!measure.ServiceName.Contains(','))
                                {
                                    refMessageDescriptorExcluded += " The problem is impacting the following service: " + measure.ServiceName + ".";
                                }
                                else
                                {
                                    int temp = measure.ServiceName.LastIndexOf(',');
                                    string replacedString = measure.ServiceName.Remove(temp, 1).Insert(temp, " and ");
                                    refMessageDescriptorExcluded += " The problem is impacting the following services: " + replacedString + ".";
                                }
                            }

                            // Index 0 starts as the single descriptor name and grows into the
                            // joined list as more members arrive.
                            List<String> descriptorList = new List<string>();
                            descriptorList.Add(measure.DescriptorName);
                            descriptorList.Add(measure.State);
                            descriptorList.Add(refMessageDescriptorExcluded);
                            descriptorList.Add(measure.StartTime);
                            descriptorList.Add(nodeWithoutDescriptor);
                            descriptorList.Add(measure.Name);
                            htUnhealthyMeasuresDescriptorExcluded.Add(node, descriptorList);
                        }
                    }
                    else
                    {
                        // Add descriptor name only if it is not null and exists
                        if (measure.DescriptorName != null && measure.DescriptorName.Trim() != string.Empty)
                        {
                            node += delim + measure.DescriptorName;
                        }
                        // Here the saved base path includes the descriptor, unlike in the grouped
                        // branch. Index 4 of an ordinary entry is therefore the full path minus
                        // the measure name.
                        nodeWithoutDescriptor = node;

                        if (!String.IsNullOrEmpty(measure.ServiceName))
                        {
                            if (!measure.ServiceName.Contains(','))
                            {
                                refMessageDescriptorExcluded += " The problem is impacting the following service: " + measure.ServiceName + ".";
                            }
                            else
                            {
                                int temp = measure.ServiceName.LastIndexOf(',');
                                string replacedString = measure.ServiceName.Remove(temp, 1).Insert(temp, " and ");
                                refMessageDescriptorExcluded += " The problem is impacting the following services: " + replacedString + ".";
                            }
                        }

                        node += delim + measure.Name;
                        // Same six-item shape as the grouped entries, so callers read both alike.
                        List<string> innerList = new List<string>();
                        innerList.Add(node);
                        innerList.Add(measure.State);
                        innerList.Add(refMessageDescriptorExcluded);
                        innerList.Add(measure.StartTime);
                        innerList.Add(nodeWithoutDescriptor);
                        innerList.Add(measure.Name);
                        unhealthyMeasures.Add(innerList);
                    }
                }

                // Grouped entries are appended after all ordinary ones. Hashtable enumeration
                // order is not insertion order, so the groups can come out in any order.
                if (htUnhealthyMeasuresDescriptorExcluded.Count > 0)
                {
                    foreach (string key in htUnhealthyMeasuresDescriptorExcluded.Keys)
                    {
                        List<string> innerList = new List<string>();
                        List<string> descriptorList = (List<string>)htUnhealthyMeasuresDescriptorExcluded[key];
                        innerList.Add(key);
                        innerList.Add(descriptorList[1]);
                        innerList.Add(descriptorList[2]);
                        innerList.Add(descriptorList[3]);
                        innerList.Add(descriptorList[4]);
                        innerList.Add(descriptorList[5]);

                        unhealthyMeasures.Add(innerList);
                    }
                }
            }

            return unhealthyMeasures;

        }

        /// <summary>
        /// Needs both snapshots. Returns [path, state, message] lists, built as in
        /// GetUnhealthyMeasures, only for current measures that have no equal counterpart in the
        /// previous snapshot.
        /// </summary>
        public List<List<string>> GetNewUnhealthyMeasures(IConfigAccess configData)
        {
            List<List<string>> unhealthyMeasures = new List<List<string>>();
            // If either snapshot is missing, no comparison is made and the list stays empty.
            if (this.stateXMLDoc != null && this.previousXmlDoc != null)
            {
                XmlNodeList badMeasures_pre = this.previousXmlDoc.SelectNodes("//StateData/BadMeasures/Measure");
                XmlNodeList badMeasures = this.stateXMLDoc.SelectNodes("//StateData/BadMeasures/Measure");

                foreach (XmlNode tempNode in badMeasures)
                {
                    bool alert_exists = false;
                    foreach (XmlNode node_pre in badMeasures_pre)
                    {
                        // Matching is by position, not by element name: the first seven children
                        // must have equal text in the same order. A change in any of them, or a
                        // reordering of children, makes the measure count as new, and children
                        // after the seventh are not compared. Each current measure scans every
                        // previous one, so the cost grows with the product of the two counts.
                        if (tempNode.ChildNodes[0].InnerText.Equals(node_pre.ChildNodes[0].InnerText) &&
                            tempNode.ChildNodes[1].InnerText.Equals(node_pre.ChildNodes[1].InnerText) &&
                            tempNode.ChildNodes[2].InnerText.Equals(node_pre.ChildNodes[2].InnerText) &&
                            tempNode.ChildNodes[3].InnerText.Equals(node_pre.ChildNodes[3].InnerText) &&
                            tempNode.ChildNodes[4].InnerText.Equals(node_pre.ChildNodes[4].InnerText) &&
                            tempNode.ChildNodes[5].InnerText.Equals(node_pre.ChildNodes[5].InnerText) &&
                            tempNode.ChildNodes[6].InnerText.Equals(node_pre.ChildNodes[6].InnerText))
                        {
                            alert_exists = true;
                            break;
                        }
                    }

                    // Only unmatched measures are parsed and turned into entries; matched ones are
                    // skipped entirely.
                    if (!alert_exists)
                    {
                        Measure measure = new Measure();
                        foreach (XmlNode childNode in tempNode.ChildNodes)
                        {
                            if (childNode.Name.Equals("Name"))
                                measure.Name = childNode.InnerText;
                            else if (childNode.Name.Equals("Test"))
                                measure.TestName = childNode.InnerText;
                            else if (childNode.Name.Equals("Descriptor"))
                                measure.DescriptorName = childNode.InnerText;
                            else if (childNode.Name.Equals("Component"))
                                measure.ComponentName = childNode.InnerText;
                            else if (childNode.Name.Equals("State"))
                                measure.State = childNode.InnerText;
                            else if (childNode.Name.Equals("ComponentType"))
                                measure.ComponentType = childNode.InnerText;
                            else if (childNode.Name.Equals("ServiceNames"))
                                measure.ServiceName = childNode.InnerText;
                            else if (childNode.Name.Equals("StartTime"))
                                measure.StartTime = childNode.InnerText;
                            else if (childNode.Name.Equals("AlertDescription"))
                                measure.AlertDescription = childNode.InnerText;
                        }

                        string componentname = string.Empty;
                        if (measure.ComponentName.EndsWith(":NULL"))
                        {
                            componentname = measure.ComponentName.Split(':')[0];
                        }
                        else
                        {
                            componentname = measure.ComponentName;
                        }

                        string layer = configData.GetLayerName(measure.TestName, measure.ComponentType, true);
                        string delim = @"\";
                        string node = componentname + delim + measure.ComponentType + delim + layer + delim + measure.TestName;
                        if (measure.DescriptorName != null && measure.DescriptorName.Trim() != string.Empty)
                        {
                            node += delim + measure.DescriptorName;
                        }

                        string refMessage = measure.AlertDescription; // this message will be used for all notification mechanism.
                        if (!string.IsNullOrEmpty(measure.ServiceName))
                        {
                            if (!measure.ServiceName.Contains(','))
                            {
                                refMessage += " The problem is impacting the following service: " + measure.ServiceName + ".";
                            }
                            else
                            {
                                int temp = measure.ServiceName.LastIndexOf(',');
                                string replacedString = measure.ServiceName.Remove(temp, 1).Insert(temp, " and ");
                                refMessage += " The problem is impacting the following services: " + replacedString + ".";
                            }
                        }
                        
                        // Built as in GetUnhealthyMeasures: descriptor only when non-blank, name
                        // last.
                        node += delim + measure.Name;
                        List<string> innerList = new List<string>();
                        innerList.Add(node);
                        innerList.Add(measure.State);
                        innerList.Add(refMessage);

                        unhealthyMeasures.Add(innerList);
                    }

                }
            }
            return unhealthyMeasures;
        }

        /// <summary>
        /// Combines the comparison of GetNewUnhealthyMeasures with the grouping of the
        /// GetUnhealthyMeasures overload that takes the same list. Ordinary new measures give
        /// six-item entries in document order. For a grouped test, one new member is enough to
        /// report its whole group, merged from every current member, including members already
        /// present in the previous snapshot.
        /// </summary>
        public List<List<string>> GetNewUnhealthyMeasures(IConfigAccess configData, List<string> testsWithDescriptorsExcluded)
        {
            List<List<string>> unhealthyMeasures = new List<List<string>>();
            // Keys (component\type\layer\test\name) of groups that have at least one new member.
            // The HashSet keeps each key once, however many members are new.
            HashSet<string> upAlertsWithDescriptorExcluded = new HashSet<string>();
            // Same layout as the merge table of the grouped GetUnhealthyMeasures overload: key to
            // joined descriptors, state, message, start time, base path and name.
            Hashtable htUpAlertsWithDescriptorExcluded = new Hashtable();
            string refMessageDescriptorExcluded = string.Empty;
            if (stateXMLDoc != null && previousXmlDoc != null)
            {
                XmlNodeList preAlertNodes = this.previousXmlDoc.SelectNodes("//StateData/BadMeasures/Measure");
                XmlNodeList badMeasures = this.stateXMLDoc.SelectNodes("//StateData/BadMeasures/Measure");

                foreach (XmlNode tempNode in badMeasures)
                {
                    bool alert_exists = false;
                    foreach (XmlNode node_pre in preAlertNodes)
                    {
                        if (tempNode.ChildNodes[0].InnerText.Equals(node_pre.ChildNodes[0].InnerText) &&
                            tempNode.ChildNodes[1].InnerText.Equals(node_pre.ChildNodes[1].InnerText) &&
                            tempNode.ChildNodes[2].InnerText.Equals(node_pre.ChildNodes[2].InnerText) &&
                            tempNode.ChildNodes[3].InnerText.Equals(node_pre.ChildNodes[3].InnerText) &&
                            tempNode.ChildNodes[4].InnerText.Equals(node_pre.ChildNodes[4].InnerText) &&
                            tempNode.ChildNodes[5].InnerText.Equals(node_pre.ChildNodes[5].InnerText) &&
                            tempNode.ChildNodes[6].InnerText.Equals(node_pre.ChildNodes[6].InnerText))
                        {
                            alert_exists = true;
                            break;
                        }
                    }

                    if (!alert_exists)
                    {
                        Measure measure = new Measure();
                        foreach (XmlNode childNode in tempNode.ChildNodes)
                        {
                            if (childNode.Name.Equals("Name"))
                                measure.Name = childNode.InnerText;
                            else if (childNode.Name.Equals("Test"))
                                measure.TestName = childNode.InnerText;
                            else if (childNode.Name.Equals("Descriptor"))
                                measure.DescriptorName = childNode.InnerText;
                            else if (childNode.Name.Equals("Component"))
                                measure.ComponentName = childNode.InnerText;
                            else if (childNode.Name.Equals("State"))
                                measure.State = childNode.InnerText;
                            else if (childNode.Name.Equals("ComponentType"))
                                measure.ComponentType = childNode.InnerText;
                            else if (childNode.Name.Equals("ServiceNames"))
                                measure.ServiceName = childNode.InnerText;
                            else if (childNode.Name.Equals("StartTime"))
                                measure.StartTime = childNode.InnerText;
                            else if (childNode.Name.Equals("AlertDescription"))
                                measure.AlertDescription = childNode.InnerText;
                        }

                        string componentname = string.Empty;
                        if (measure.ComponentName.EndsWith(":NULL"))
                        {
                            componentname = measure.ComponentName.Split(':')[0];
                        }
                        else
                        {
                            componentname = measure.ComponentName;
                        }

                        string layer = configData.GetLayerName(measure.TestName, measure.ComponentType, true);
                        string delim = @"\";
                        string node = componentname + delim + measure.ComponentType + delim + layer + delim + measure.TestName;
                        string nodeWithoutDescriptor = node;

                        refMessageDescriptorExcluded = measure.AlertDescription;
                        // New measures of grouped tests are only marked here. Their entries are
                        // built in the second pass so that unchanged members of the same group are
                        // merged in too.
                        if (testsWithDescriptorsExcluded.Contains(measure.TestName) && measure.DescriptorName != null && measure.DescriptorName.Trim() != string.Empty)
                        {
                            node += delim + measure.Name;
                            upAlertsWithDescriptorExcluded.Add(node);
                        }
                        else
                        {
                            if (measure.DescriptorName != null && measure.DescriptorName.Trim() != string.Empty)
                            {
                                node += delim + measure.DescriptorName;
                            }
                            nodeWithoutDescriptor = node;

                            if (!String.IsNullOrEmpty(measure.ServiceName))
                            {
                                if (!measure.ServiceName.Contains(','))
                                {
                                    refMessageDescriptorExcluded += " The problem is impacting the following service: " + measure.ServiceName + ".";
                                }
                                else
                                {
                                    int temp = measure.ServiceName.LastIndexOf(',');
                                    string replacedString = measure.ServiceName.Remove(temp, 1).Insert(temp, " and ");
                                    refMessageDescriptorExcluded += " The problem is impacting the following services: " + replacedString + ".";
                                }
                            }

                            node += delim + measure.Name;
                            List<string> innerList = new List<string>();
                            innerList.Add(node);
                            innerList.Add(measure.State);
                            innerList.Add(refMessageDescriptorExcluded);
                            innerList.Add(measure.StartTime);
                            innerList.Add(nodeWithoutDescriptor);
                            innerList.Add(measure.Name);
                            unhealthyMeasures.Add(innerList);
                        }

                    }

                }
                // Second pass over all current measures, new or not. Every measure whose
                // descriptor-free key was marked is merged, so the reported state and descriptor
                // list describe the whole group as it now stands.
                if (upAlertsWithDescriptorExcluded.Count > 0)
                {
                    foreach (XmlNode tempNode in badMeasures)
                    {
                        Measure measure = new Measure();
                        foreach (XmlNode childNode in tempNode.ChildNodes)
                        {
                            if (childNode.Name.Equals("Name"))
                                measure.Name = childNode.InnerText;
                            else if (childNode.Name.Equals("Test"))
                                measure.TestName = childNode.InnerText;
                            else if (childNode.Name.Equals("Descriptor"))
                                measure.DescriptorName = childNode.InnerText;
                            else if (childNode.Name.Equals("Component"))
                                measure.ComponentName = childNode.InnerText;
                            else if (childNode.Name.Equals("State"))
                                measure.State = childNode.InnerText;
                            else if (childNode.Name.Equals("ComponentType"))
                                measure.ComponentType = childNode.InnerText;
                            else if (childNode.Name.Equals("ServiceNames"))
                                measure.ServiceName = childNode.InnerText;
                            else if (childNode.Name.Equals("StartTime"))
                                measure.StartTime = childNode.InnerText;
                            else if (childNode.Name.Equals("AlertDescription"))
                                measure.AlertDescription = childNode.InnerText;
                        }

                        string componentname = string.Empty;
                        if (measure.ComponentName.EndsWith(":NULL"))
                        {
                            componentname = measure.ComponentName.Split(':')[0];
                        }
                        else
                        {
                            componentname = measure.ComponentName;
                        }

                        string layer = configData.GetLayerName(measure.TestName, measure.ComponentType, true);
                        string delim = @"\";
                        string node = componentname + delim + measure.ComponentType + delim + layer + delim + measure.TestName;
                        string nodeWithoutDescriptor = node;
                        refMessageDescriptorExcluded = measure.AlertDescription;
                        // The key is built without the descriptor, the same way it was marked in
                        // the first pass.
                        node += delim + measure.Name;
                        // Measures of groups with no new member are passed over, so an unchanged
                        // group is not reported again.
                        if (upAlertsWithDescriptorExcluded.Contains(node))
                        {
                            if (htUpAlertsWithDescriptorExcluded.Contains(node))
                            {
                                List<String> descriptorList = (List<string>)htUpAlertsWithDescriptorExcluded[node];
                                String descriptorNames = descriptorList[0];
                                String state = descriptorList[1];
                                // Same ordering and escalation rules as the grouped
                                // GetUnhealthyMeasures overload: critical descriptors first, and
                                // state rising only from Minor to Major or Critical and from Major
                                // to Critical.
                                if (measure.State.Equals("Critical"))
                                {
                                    descriptorNames = measure.DescriptorName + "~$$~" + descriptorNames;
                                }
                                else
                                {
                                    descriptorNames = descriptorNames + "~$$~" + measure.DescriptorName;
                                }
                                if (!descriptorList[1].Equals(measure.State))
                                {
                                    if (descriptorList[1].Equals("Major") && measure.State.Equals("Critical"))
                                    {
                                        state = "Critical";
                                    }
                                    else if (descriptorList[1].Equals("Minor") && measure.State.Equals("Critical"))
                                    {
                                        state = "Critical";
                                    }
                                    else if (descriptorList[1].Equals("Minor") && measure.State.Equals("Major"))
                                    {
                                        state = "Major";
                                    }
                                }
                                string displayDescriptorImpacting = String.Empty;
                                string[] descriptorImpactings = descriptorNames.Split(new string[] { "~$$~" }, StringSplitOptions.RemoveEmptyEntries);
                                if (descriptorImpactings != null && descriptorImpactings.Length <= 10)
                                    displayDescriptorImpacting = String.Join(", ", descriptorImpactings);
                                else
                                    displayDescriptorImpacting = String.Join(", ", descriptorImpactings, 0, 10) + " and more...";
                                // As there, the message is rebuilt from this member's alert
                                // description plus up to ten descriptor names.
                                refMessageDescriptorExcluded = refMessageDescriptorExcluded + ". The problem impacting descriptors are " + displayDescriptorImpacting + ".";
                                if (!String.IsNullOrEmpty(measure.ServiceName))
                                {
                                    if (!measure.ServiceName.Contains(','))
                                    {
                                        refMessageDescriptorExcluded += " The problem is impacting the following service: " + measure.ServiceName + ".";
                                    }
                                    else
                                    {
                                        int temp = measure.ServiceName.LastIndexOf(',');
                                        string replacedString = measure.ServiceName.Remove(temp, 1).Insert(temp, " and ");
                                        refMessageDescriptorExcluded += " The problem is impacting the following services: " + replacedString + ".";
                                    }
                                }

                                descriptorList[0] = descriptorNames;
                                descriptorList[1] = state;
                                descriptorList[2] = refMessageDescriptorExcluded;

                                htUpAlertsWithDescriptorExcluded[node] = descriptorList;
                            }
                            else
                            {
                                // First member of a group in the second pass. Its list seeds the
                                // merge, and its message holds the description and service
                                // sentence only.
                                if (!String.IsNullOrEmpty(measure.ServiceName))
                                {
                                    if (!measure.ServiceName.Contains(','))
                                    {
                                        refMessageDescriptorExcluded += " The problem is impacting the following service: " + measure.ServiceName + ".";
                                    }
                                    else
                                    {
                                        int temp = measure.ServiceName.LastIndexOf(',');
                                        string replacedString = measure.ServiceName.Remove(temp, 1).Insert(temp, " and ");
                                        refMessageDescriptorExcluded += " The problem is impacting the following services: " + replacedString + ".";
                                    }
                                }

                                List<String> descriptorList = new List<string>();
                                descriptorList.Add(measure.DescriptorName);
                                descriptorList.Add(measure.State);
                                descriptorList.Add(refMessageDescriptorExcluded);
                                descriptorList.Add(measure.StartTime);
                                descriptorList.Add(nodeWithoutDescriptor);
                                descriptorList.Add(measure.Name);
                                htUpAlertsWithDescriptorExcluded.Add(node, descriptorList);
                            }
                        }
                    }
                }

                // Merged groups are appended after the ordinary new entries, in Hashtable
                // enumeration order.
                if (htUpAlertsWithDescriptorExcluded.Count > 0)
                {
                    foreach (string key in htUpAlertsWithDescriptorExcluded.Keys)
                    {
                        List<string> innerList = new List<string>();
                        List<string> descriptorList = (List<string>)htUpAlertsWithDescriptorExcluded[key];
                        innerList.Add(key);
                        innerList.Add(descriptorList[1]);
                        innerList.Add(descriptorList[2]);
                        innerList.Add(descriptorList[3]);
                        innerList.Add(descriptorList[4]);
                        innerList.Add(descriptorList[5]);

                        unhealthyMeasures.Add(innerList);
                    }
                }
            }
            return unhealthyMeasures;
        }

        /// <summary>
        /// Returns the paths (component\type\layer\test, optional descriptor, name) of
        /// previous-snapshot measures that have no match in the current snapshot, in the previous
        /// document's order. Only paths are returned, with no state or message.
        /// </summary>
        public List<string> GetMeasuresBecameHealthy(IConfigAccess configData)
        {
            List<string> healthyMeasures = new List<string>();
            if (stateXMLDoc != null && this.previousXmlDoc != null)
            {
                XmlNodeList badMeasures_Latest = this.stateXMLDoc.SelectNodes("//StateData/BadMeasures/Measure");
                XmlNodeList badMeasures_pre = this.previousXmlDoc.SelectNodes("//StateData/BadMeasures/Measure");
                foreach (XmlNode tempNode in badMeasures_pre)
                {
                    bool alert_exists = false;

                    foreach (XmlNode node_latest in badMeasures_Latest)
                    {
                        // Matching here uses positions 0 to 3 and 6 only, so a measure whose only
                        // changes are at positions 4 or 5 still counts as present. GetServiceNames
                        // reads position 5 as the service names, so a change in impacted services
                        // alone does not mark a measure healthy. GetNewUnhealthyMeasures does
                        // compare those positions, so such a change reports the measure as new
                        // without reporting its old form as healthy.
                        if (tempNode.ChildNodes[0].InnerText.Equals(node_latest.ChildNodes[0].InnerText) &&
                            tempNode.ChildNodes[1].InnerText.Equals(node_latest.ChildNodes[1].InnerText) &&
                            tempNode.ChildNodes[2].InnerText.Equals(node_latest.ChildNodes[2].InnerText) &&
                            tempNode.ChildNodes[3].InnerText.Equals(node_latest.ChildNodes[3].InnerText) &&
                            tempNode.ChildNodes[6].InnerText.Equals(node_latest.ChildNodes[6].InnerText))
                        {
                            alert_exists = true;
                            break;
                        }
                    }

                    if (!alert_exists)
                    {
                        Measure measure = new Measure();
                        foreach (XmlNode childNode in tempNode.ChildNodes)
                        {
                            if (childNode.Name.Equals("Name"))
                                measure.Name = childNode.InnerText;
                            else if (childNode.Name.Equals("Test"))
                                measure.TestName = childNode.InnerText;
                            else if (childNode.Name.Equals("Descriptor"))
                                measure.DescriptorName = childNode.InnerText;
                            else if (childNode.Name.Equals("Component"))
                                measure.ComponentName = childNode.InnerText;
                            else if (childNode.Name.Equals("State"))
                                measure.State = childNode.InnerText;
                            else if (childNode.Name.Equals("ComponentType"))
                                measure.ComponentType = childNode.InnerText;
                            else if (childNode.Name.Equals("ServiceNames"))
                                measure.ServiceName = childNode.InnerText;
                            else if (childNode.Name.Equals("StartTime"))
                                measure.StartTime = childNode.InnerText;
                            else if (childNode.Name.Equals("AlertDescription"))
                                measure.AlertDescription = childNode.InnerText;
                        }

                        string componentname = string.Empty;
                        if (measure.ComponentName.EndsWith(":NULL"))
                        {
                            componentname = measure.ComponentName.Split(':')[0];
                        }
                        else
                        {
                            componentname = measure.ComponentName;
                        }

                        // The layer comes from the current configuration, not from the snapshot.
                        // The path equals the one built for the same measure earlier only while
                        // the layer mapping is unchanged.
                        string layer = configData.GetLayerName(measure.TestName, measure.ComponentType, true);
                        string delim = @"\";
                        string node = componentname + delim + measure.ComponentType + delim + layer + delim + measure.TestName;
                        if (measure.DescriptorName != null && measure.DescriptorName.Trim() != string.Empty)
                        {
                            node += delim + measure.DescriptorName;
                        }
                        node += delim + measure.Name;
                        // Each vanished measure yields its own path, so two previous measures with
                        // the same fields give two equal paths.
                        healthyMeasures.Add(node);
                    }

                }
            }
            return healthyMeasures;
        }

        /// <summary>
        /// Like the one-argument overload, but a grouped test's measures are reported as one
        /// descriptor-free path, and only once no member of that group remains in the current
        /// snapshot. Ordinary paths come first, in previous-document order, followed by group keys.
        /// </summary>
        public List<string> GetMeasuresBecameHealthy(IConfigAccess configData, List<string> testsWithDescriptorsExcluded)
        {
            List<string> healthyMeasures = new List<string>();
            // Candidate group keys. A key is added when any member has disappeared and removed
            // again when any member is still current; what is left is returned.
            HashSet<string> upAlertsWithDescriptorExcluded = new HashSet<string>();
            if (stateXMLDoc != null && this.previousXmlDoc != null)
            {
                XmlNodeList badMeasures_Latest = this.stateXMLDoc.SelectNodes("//StateData/BadMeasures/Measure");
                XmlNodeList badMeasures_pre = this.previousXmlDoc.SelectNodes("//StateData/BadMeasures/Measure");
                foreach (XmlNode tempNode in badMeasures_pre)
                {
                    bool alert_exists = false;

                    foreach (XmlNode node_latest in badMeasures_Latest)
                    {
                        if (tempNode.ChildNodes[0].InnerText.Equals(node_latest.ChildNodes[0].InnerText) &&
                            tempNode.ChildNodes[1].InnerText.Equals(node_latest.ChildNodes[1].InnerText) &&
                            tempNode.ChildNodes[2].InnerText.Equals(node_latest.ChildNodes[2].InnerText) &&
                            tempNode.ChildNodes[3].InnerText.Equals(node_latest.ChildNodes[3].InnerText) &&
                            tempNode.ChildNodes[6].InnerText.Equals(node_latest.ChildNodes[6].InnerText))
                        {
                            alert_exists = true;
                            break;
                        }
                    }

                    if (!alert_exists)
                    {
                        Measure measure = new Measure();
                        foreach (XmlNode childNode in tempNode.ChildNodes)
                        {
                            if (childNode.Name.Equals("Name"))
                                measure.Name = childNode.InnerText;
                            else if (childNode.Name.Equals("Test"))
                                measure.TestName = childNode.InnerText;
                            else if (childNode.Name.Equals("Descriptor"))
                                measure.DescriptorName = childNode.InnerText;
                            else if (childNode.Name.Equals("Component"))
                                measure.ComponentName = childNode.InnerText;
                            else if (childNode.Name.Equals("State"))
                                measure.State = childNode.InnerText;
                            else if (childNode.Name.Equals("ComponentType"))
                                measure.ComponentType = childNode.InnerText;
                            else if (childNode.Name.Equals("ServiceNames"))
                                measure.ServiceName = childNode.InnerText;
                            else if (childNode.Name.Equals("StartTime"))
                                measure.StartTime = childNode.InnerText;
                            else if (childNode.Name.Equals("AlertDescription"))
                                measure.AlertDescription = childNode.InnerText;
                        }

                        string componentname = string.Empty;
                        if (measure.ComponentName.EndsWith(":NULL"))
                        {
                            componentname = measure.ComponentName.Split(':')[0];
                        }
                        else
                        {
                            componentname = measure.ComponentName;
                        }

                        string layer = configData.GetLayerName(measure.TestName, measure.ComponentType, true);
                        string delim = @"\";
                        string node = componentname + delim + measure.ComponentType + delim + layer + delim + measure.TestName;
                        // Grouped only when the test is listed and the descriptor is non-blank.
                        // Other measures are reported directly, with the descriptor in the path.
                        if (testsWithDescriptorsExcluded.Contains(measure.TestName) && measure.DescriptorName != null && measure.DescriptorName.Trim() != string.Empty)
                        {
                            node += delim + measure.Name;
                            // Several vanished descriptors of one group collapse into one key. If
                            // C and D under web01\Server\OS\Disk\Free are both gone, the key is
                            // added twice but kept once.
                            upAlertsWithDescriptorExcluded.Add(node);
                        }
                        else
                        {
                            if (measure.DescriptorName != null && measure.DescriptorName.Trim() != string.Empty)
                            {
                                node += delim + measure.DescriptorName;
                            }
                            node += delim + measure.Name;
                            // Ordinary measures are added at once, in previous-document order,
                            // ahead of any group key.
                            healthyMeasures.Add(node);
                        }
                    }

                }

                if (upAlertsWithDescriptorExcluded.Count > 0)
                {
                    // Every current measure is checked, whatever its test or descriptor, with its
                    // key built without the descriptor. If C vanished but D is still current, D's
                    // key removes web01\Server\OS\Disk\Free and nothing is reported for that
                    // group.
                    foreach (XmlNode tempNode in badMeasures_Latest)
                    {
                        Measure measure = new Measure();
                        foreach (XmlNode childNode in tempNode.ChildNodes)
                        {
                            if (childNode.Name.Equals("Name"))
                                measure.Name = childNode.InnerText;
                            else if (childNode.Name.Equals("Test"))
                                measure.TestName = childNode.InnerText;
                            else if (childNode.Name.Equals("Descriptor"))
                                measure.DescriptorName = childNode.InnerText;
                            else if (childNode.Name.Equals("Component"))
                                measure.ComponentName = childNode.InnerText;
                            else if (childNode.Name.Equals("State"))
                                measure.State = childNode.InnerText;
                            else if (childNode.Name.Equals("ComponentType"))
                                measure.ComponentType = childNode.InnerText;
                            else if (childNode.Name.Equals("ServiceNames"))
                                measure.ServiceName = childNode.InnerText;
                            else if (childNode.Name.Equals("StartTime"))
                                measure.StartTime = childNode.InnerText;
                            else if (childNode.Name.Equals("AlertDescription"))
                                measure.AlertDescription = childNode.InnerText;
                        }

                        string componentname = string.Empty;
                        if (measure.ComponentName.EndsWith(":NULL"))
                        {
                            componentname = measure.ComponentName.Split(':')[0];
                        }
                        else
                        {
                            componentname = measure.ComponentName;
                        }

                        string layer = configData.GetLayerName(measure.TestName, measure.ComponentType, true);
                        string delim = @"\";
                        string node = componentname + delim + measure.ComponentType + delim + layer + delim + measure.TestName;
                        node += delim + measure.Name;
                        if (upAlertsWithDescriptorExcluded.Contains(node))
                        {
                            upAlertsWithDescriptorExcluded.Remove(node);
                        }
                    }
                }

            }
            // Sits outside the snapshot check, but the set is empty when a snapshot is missing, so
            // nothing is added then. HashSet enumeration order is unspecified, so group keys
            // follow the ordinary paths in no fixed order.
            if (upAlertsWithDescriptorExcluded.Count > 0)
            {
                foreach (string key in upAlertsWithDescriptorExcluded)
                {
                    healthyMeasures.Add(key);
                }
            }
            return healthyMeasures;
        }

        /// <summary>
        /// Returns the first current measure whose name, component, test and descriptor, joined
        /// with no separator, equal the four arguments joined the same way. Returns null when
        /// nothing matches or there is no snapshot. hostSystemTest makes the stored component
        /// compare only up to its first colon.
        /// </summary>
        public Measure FindMeasure(string measureName, string testName, string descriptorName, string componentName, bool hostSystemTest)
        {
            Measure measure = null;
            if (this.stateXMLDoc != null)
            {
                // A null descriptorName joins as an empty string: "Free", "web01", "Disk" and null
                // give "Freeweb01Disk". With no separator, only the combined text is compared, not
                // where one part ends and the next begins.
                string concatedName = measureName + componentName + testName + descriptorName;
                XmlNodeList badMeasures = this.stateXMLDoc.SelectNodes("//StateData/BadMeasures/Measure");
                if (badMeasures == null)
                {
                    return null;
                }
                // Children are iterated as XmlElement, so every child of a Measure is expected to
                // be an element.
                foreach (XmlElement tempNode in badMeasures)
                {
                    XmlNodeList rows = tempNode.ChildNodes;

                    // A fresh Measure is built for each node. It is either returned on a match or
                    // set back to null before the next node.
                    measure = new Measure();
                    foreach (XmlElement childNode in rows)
                    {
                        if (childNode.Name.Equals("Name"))
                            measure.Name = childNode.InnerText;
                        else if (childNode.Name.Equals("Test"))
                            measure.TestName = childNode.InnerText;
                        else if (childNode.Name.Equals("Descriptor"))
                            measure.DescriptorName = childNode.InnerText;
                        else if (childNode.Name.Equals("Component"))
                            measure.ComponentName = childNode.InnerText;
                        else if (childNode.Name.Equals("State"))
                            measure.State = childNode.InnerText;
                        else if (childNode.Name.Equals("ComponentType"))
                            measure.ComponentType = childNode.InnerText;
                        else if (childNode.Name.Equals("ServiceNames"))
                            measure.ServiceName = childNode.InnerText;
                        else if (childNode.Name.Equals("StartTime"))
                            measure.StartTime = childNode.InnerText;
                        else if (childNode.Name.Equals("AlertDescription"))
                            measure.AlertDescription = childNode.InnerText;
                    }

                    string tempName = string.Empty;
                    // With hostSystemTest the cut at the first colon applies even without a
                    // ":NULL" suffix, so a stored "web01:8080" compares as "web01". The
                    // componentName argument is used as given, so it must already be the short
                    // form to match.
                    if (hostSystemTest || measure.ComponentName.EndsWith(":NULL"))
                    {
                        string[] componentNameParts = measure.ComponentName.Split(':');
                        tempName = measure.Name + componentNameParts[0] + measure.TestName + measure.DescriptorName;
                    }
                    else
                    {
                        tempName = measure.Name + measure.ComponentName + measure.TestName + measure.DescriptorName;
                    }

                    // The first match wins, and later duplicates are never examined.
                    if (tempName.Equals(concatedName))
                    {
                        break;
                    }
                    else
                    {
                        // Reset so that leaving the loop without a match returns null rather than
                        // the last measure examined.
                        measure = null;
                    }
                }
            }
            return measure;
        }

        /// <summary>
        /// Returns the text at child position 5 of the first current measure whose positions 1, 2
        /// and 6 equal testName, componentName and componentType. Returns an empty string when
        /// nothing matches or there is no snapshot.
        /// </summary>
        public string GetServiceNames(string componentType, string componentName, string testName)
        {
            string serviceName = string.Empty;

            if (this.stateXMLDoc != null)
            {
                XmlNodeList badMeasures = this.stateXMLDoc.SelectNodes("//StateData/BadMeasures/Measure");
                foreach (XmlElement tempNode in badMeasures)
                {
                    // Positional, like the snapshot comparisons, and exact. The component is not
                    // cut at a colon here, so "web01:NULL" in the snapshot matches only
                    // componentName "web01:NULL".
                    if (tempNode.ChildNodes[1].InnerText.Equals(testName) && tempNode.ChildNodes[2].InnerText.Equals(componentName)
                        && tempNode.ChildNodes[6].InnerText.Equals(componentType))
                    {
                        // Only the first match is used; other measures with the same test and
                        // component are not consulted.
                        serviceName = tempNode.ChildNodes[5].InnerText;
                        break;
                    }
                }
            }
            return serviceName;
        }

        #endregion
    }
}
