/*
 * Lets signed-XML reference lookup also find an element by its Id attribute in the WS-Security
 * utility namespace. The base lookup runs first, and the namespace search runs only when that
 * returns null.
 */
using System.Security.Cryptography.Xml;
using System.Xml;

namespace IxveDex
{
    public class SignedXmlWithId : SignedXml
    {
        public SignedXmlWithId(XmlDocument xml)
            : base(xml)
        {
        }

        public SignedXmlWithId(XmlElement xmlElement)
            : base(xmlElement)
        {
        }

        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            var idElem = base.GetIdElement(doc, id);
            if (idElem == null)
            {
                const string wsuNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
                var nl = new XmlNamespaceManager(doc.NameTable);
                nl.AddNamespace("wsu", wsuNamespace);
                // Visits every element that has a wsu:Id, in document order, and stops at the
                // first whose value equals id; if none matches, null is returned.
                foreach (XmlNode node in doc.SelectNodes("//*[@wsu:Id]", nl))
                {
                    var element = node as XmlElement;
                    if (element != null && element.GetAttribute("Id", wsuNamespace) == id)
                    {
                        idElem = element;
                        break;
                    }
                }
            }

            return idElem;
        }
    }
}
