using System.Xml;

namespace zenroTia.Manager.Data
{
    /// <summary>Holds the UI-publish (custom dashboard) data: the current, the saved and the copy kept for saving.</summary>
    public class xmlUIPublishData : IUIPublishDataAccess
    {
        private XmlDocument currentXmlDoc;
        private XmlDocument previousXmlDoc;
        private XmlDocument currentXmlDocCopy;

        public xmlUIPublishData(XmlDocument currentXmlDoc, XmlDocument previousXmlDoc, XmlDocument currentXmlDocCopy)
        {
            this.currentXmlDoc = currentXmlDoc;
            this.previousXmlDoc = previousXmlDoc;
            this.currentXmlDocCopy = currentXmlDocCopy;
        }
    }
}
