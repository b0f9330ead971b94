/*
 * Compares two XML state documents and reports "unknown" measures from them as Measure objects.
 * Both documents are read from the path //StateData/UnknownMeasures/Measure. GetUnknownMeasures
 * lists every measure in the current document, mapping child elements by name.
 * GetOldUnknownMeasures and GetNewUnknownMeasures instead flatten each measure's child texts into
 * a slash-joined key. They then compare keys between the two documents to find measures that left
 * or entered the unknown set. Both documents are fixed at construction and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace zenroTia.Manager.Data
{
    public class XmlUnknownStateData : IUnknownStateDataAccess
    {
        private XmlDocument stateXMLDoc;
        private XmlDocument previousstateXMLDoc = new XmlDocument();
        
        /// <summary>
        /// The current document is read by every method; the previous one is read only by the two
        /// comparison methods.
        /// </summary>
        public XmlUnknownStateData(XmlDocument stateXMLDoc, XmlDocument previousstateXMLDoc)
        {
            this.stateXMLDoc = stateXMLDoc;
            this.previousstateXMLDoc = previousstateXMLDoc;
        }

        /// <summary>
        /// Parses the unknown measures out of the current state XML document
        /// and returns the measures as a list.
        /// </summary>
        public List<Measure> GetUnknownMeasures()
        {
            List<Measure> unknownMeasures = new List<Measure>();
            if (stateXMLDoc != null)
            {
                // The leading // matches StateData at any depth, so measures under any StateData
                // element in the document are collected.
                XmlNodeList measureNodes = stateXMLDoc.SelectNodes("//StateData/UnknownMeasures/Measure");
                if (measureNodes != null)
                {
                    foreach (XmlElement node in measureNodes)
                    {
                        XmlNodeList measureDetails = node.ChildNodes;
                        Measure measure = new Measure();
                        // Children are matched by exact, case-sensitive element name, and
                        // unrecognised elements are ignored. Child order does not matter here,
                        // unlike in the comparison methods below.
                        foreach (XmlElement element in measureDetails)
                        {
                            if (element.Name.Equals("Name"))
                            {
                                measure.Name = element.InnerText;
                            }
                            else if (element.Name.Equals("Test"))
                            {
                                measure.TestName = element.InnerText;
                            }
                            else if (element.Name.Equals("Descriptor"))
                            {
                                measure.DescriptorName = element.InnerText;
                            }
                            else if (element.Name.Equals("Component"))
                            {
                                measure.ComponentName = element.InnerText;
                            }
                            else if (element.Name.Equals("ComponentType"))
                            {
                                measure.ComponentType = element.InnerText;
                            }
                            else if (element.Name.Equals("State"))
                            {
                                measure.State = element.InnerText;
                            }
                            else if (element.Name.Equals("ServiceName"))
                            {
                                measure.ServiceName = element.InnerText;
                            }
                        }
                        // A trailing ":NULL" suffix is removed by keeping the text before the
                        // first colon. For example, "Disk:NULL" becomes "Disk", and "a:b:NULL"
                        // becomes "a".
                        if (measure.ComponentName.EndsWith(":NULL"))
                        {
                            measure.ComponentName = measure.ComponentName.Split(new char[] { ':' })[0];
                        }

                        unknownMeasures.Add(measure);
                    }
                }
            }
            return unknownMeasures;
        }

        /// <summary>
        /// Returns the measures in the previous document whose flattened key does not appear in the
        /// current document.
        /// </summary>
        public List<Measure> GetOldUnknownMeasures()
        {
            List<Measure> unknownMeasures = new List<Measure>();

            XmlNodeList measureNodes = stateXMLDoc.SelectNodes("//StateData/UnknownMeasures/Measure");
            XmlNodeList prevmeasureNodes = previousstateXMLDoc.SelectNodes("//StateData/UnknownMeasures/Measure");
            string oldmeasures = string.Empty;
            // Builds one string in which each current measure's key is bracketed by '#'. For
            // example, a measure whose children hold n, t and c gives "#n/t/c/#". Each key then
            // ends with "/#", and the next key starts right after that '#'.
            string currentmeasures = "#";
            foreach (XmlElement node in measureNodes)
            {
                foreach (XmlElement element in node.ChildNodes)
                {
                    currentmeasures = currentmeasures + element.InnerText + "/";
                }
                currentmeasures += "#";
                
            }

            foreach (XmlElement node2 in prevmeasureNodes)
            {
                XmlNodeList measureDetails = node2.ChildNodes;
                Measure measure = new Measure();
                foreach (XmlElement element in measureDetails)
                {
                    // The key is the InnerText of every child joined with a trailing '/'. Two
                    // measures therefore match only if they have the same texts in the same order.
                    oldmeasures = oldmeasures + element.InnerText + "/";
                }
                // For example, an old key "n/t/c/" is searched for as "#n/t/c/#". This bracketing
                // stops a key from matching part of a longer key such as "n/t/c/x/".
                if (!currentmeasures.Contains("#" + oldmeasures + "#"))
                {
                    // Here fields are read by child position, not by name: index 2 becomes the
                    // component and index 3 the descriptor. Measures need at least seven children
                    // for this mapping.
                    measure.Name = measureDetails[0].InnerText;
                    measure.TestName = measureDetails[1].InnerText;
                    measure.ComponentName = measureDetails[2].InnerText;
                    measure.DescriptorName = measureDetails[3].InnerText;
                    measure.State = measureDetails[4].InnerText;
                    measure.ServiceName = measureDetails[5].InnerText;
                    measure.ComponentType = measureDetails[6].InnerText;

                    if (measure.ComponentName.EndsWith(":NULL"))
                    {
                        measure.ComponentName = measure.ComponentName.Split(new char[] { ':' })[0];
                    }
                    
                    unknownMeasures.Add(measure);
                }
                // Cleared after each measure so that the next key starts empty.
                oldmeasures = string.Empty;
            }

            
            return unknownMeasures;
        }

        /// <summary>
        /// Mirror of GetOldUnknownMeasures with the documents swapped. It returns the current
        /// measures whose key is absent from the previous document.
        /// </summary>
        public List<Measure> GetNewUnknownMeasures()
        {
            List<Measure> unknownMeasures = new List<Measure>();

            XmlNodeList measureNodes = stateXMLDoc.SelectNodes("//StateData/UnknownMeasures/Measure");
            XmlNodeList prevmeasureNodes = previousstateXMLDoc.SelectNodes("//StateData/UnknownMeasures/Measure");
            // Previous measures are concatenated into the '#'-bracketed lookup string here, the
            // same way current measures are in GetOldUnknownMeasures.
            string oldmeasures = "#";
            string currentmeasures = string.Empty;
            
            foreach (XmlElement node in prevmeasureNodes)
            {
                foreach (XmlElement element in node.ChildNodes)
                {
                    oldmeasures = oldmeasures + element.InnerText + "/";
                }
                oldmeasures += "#";
            }

            foreach (XmlElement node2 in measureNodes)
            {
                XmlNodeList measureDetails = node2.ChildNodes;
                Measure measure = new Measure();
                foreach (XmlElement element in measureDetails)
                {
                    currentmeasures = currentmeasures + element.InnerText + "/";
                }
                // Uses the same bracketed substring test as the old-measure search. For example,
                // if the previous string is "#n/t/c/#", a current key "n/t/c/" is found and the
                // measure is skipped as not new.
                if (!oldmeasures.Contains("#" + currentmeasures + "#"))
                {
                    measure.Name = measureDetails[0].InnerText;
                    measure.TestName = measureDetails[1].InnerText;
                    measure.ComponentName = measureDetails[2].InnerText;
                    measure.DescriptorName = measureDetails[3].InnerText;
                    measure.State = measureDetails[4].InnerText;
                    measure.ServiceName = measureDetails[5].InnerText;
                    measure.ComponentType = measureDetails[6].InnerText;

                    if (measure.ComponentName.EndsWith(":NULL"))
                    {
                        measure.ComponentName = measure.ComponentName.Split(new char[] { ':' })[0];
                    }

                    unknownMeasures.Add(measure);
                }
                // Reset so that each current measure's key is built from its own children only.
                currentmeasures = string.Empty;
            }

            
            return unknownMeasures;
        }
    }
}
