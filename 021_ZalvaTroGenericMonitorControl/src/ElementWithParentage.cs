/*
 * Pairs an XML element with a parentage string kept alongside it, both fixed at construction.
 */
using System.Xml.Linq;

namespace ZalvaTro.GenericMonitorControl
{
    public struct ElementWithParentage
    {
        public XElement Element { get; }
        public string Parentage { get; }

        public ElementWithParentage(XElement element, string parentage)
        {
            Element = element;
            Parentage = parentage;
        }
    }
}
