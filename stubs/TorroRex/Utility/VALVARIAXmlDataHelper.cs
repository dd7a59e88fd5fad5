// Stand-in for the host's utility helpers: VALVARIAXmlDataHelper.
using System.Xml;

namespace BelneLia.TorroRex.Utility
{
    public class VALVARIAXmlDataHelper
    {
        private readonly XmlDocument document = new XmlDocument();

        public XmlElement CreateElement(string name)
        {
            return document.CreateElement(name);
        }

        public XmlElement ParseElement(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }
            XmlDocument parsed = new XmlDocument();
            try
            {
                parsed.LoadXml(xml);
            }
            catch (XmlException)
            {
                return null;
            }
            return parsed.DocumentElement;
        }

        public string GetAttributesValue(XmlNode node, string attributeName)
        {
            if (node == null || node.Attributes == null)
            {
                return null;
            }
            XmlAttribute attribute = node.Attributes[attributeName];
            return attribute == null ? null : attribute.Value;
        }

        public XmlNode GetSubNodeByName(XmlNode parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.Name == name)
                {
                    return child;
                }
            }
            return null;
        }
    }
}
