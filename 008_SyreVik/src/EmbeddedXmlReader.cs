/*
 * Wraps another XmlReader so that callers see only the element at depth zero, with the end of that
 * element treated as end of file. Every node property, attribute and namespace call passes
 * straight to the inner reader. Only Read, EOF and ReadState add logic, and all three rest on
 * IsPastRootElement. Once that is true, Read returns false without advancing, so the inner reader
 * is left on the closing node.
 */
using System.Xml;

namespace SyreVik
{
    public class EmbeddedXmlReader : XmlReader
    {
        public XmlReader Inner { get; }

        public EmbeddedXmlReader(XmlReader inner)
        {
            Inner = inner;
        }

        /// <summary>
        /// True on the end tag of the depth-zero element, or on that element itself when it is
        /// empty. An empty element has no separate end tag, so it must be caught at its start node.
        /// </summary>
        public bool IsPastRootElement
        {
            get
            {
                return Depth == 0 && (NodeType == XmlNodeType.EndElement ||
                                      NodeType == XmlNodeType.Element && IsEmptyElement);
            }
        }

        public override bool EOF
        {
            get
            {
                // Reports end of file as soon as the root element is finished, even though the
                // inner reader may still have trailing nodes.
                return IsPastRootElement || Inner.EOF;
            }
        }

        public override ReadState ReadState
        {
            get
            {
                // Reports EndOfFile once past the root element, unless the inner reader has been
                // closed, in which case Closed is passed on.
                return IsPastRootElement && Inner.ReadState != ReadState.Closed ? ReadState.EndOfFile : Inner.ReadState;
            }
        }

        public override bool Read()
        {
            // Short-circuits, so once past the root the inner reader is not moved at all and
            // repeated calls keep returning false.
            return !IsPastRootElement && Inner.Read();
        }

        public override XmlNodeType NodeType
        {
            get { return Inner.NodeType; }
        }

        public override string LocalName
        {
            get { return Inner.LocalName; }
        }

        public override string NamespaceURI
        {
            get { return Inner.NamespaceURI; }
        }

        public override string Prefix
        {
            get { return Inner.Prefix; }
        }

        public override string Value
        {
            get { return Inner.Value; }
        }

        /// <summary>
        /// Depth comes from the inner reader, so depth zero in IsPastRootElement is depth zero of
        /// the inner document.
        /// </summary>
        public override int Depth
        {
            get {return Inner.Depth; }
        }

        public override string BaseURI
        {
            get { return Inner.BaseURI; }
        }

        public override bool IsEmptyElement
        {
            get { return Inner.IsEmptyElement; }
        }

        public override int AttributeCount
        {
            get { return Inner.AttributeCount; }
        }

        public override XmlNameTable NameTable
        {
            get { return Inner.NameTable; }
        }

        public override string GetAttribute(string name)
        {
            return Inner.GetAttribute(name);
        }

        public override string GetAttribute(string name, string namespaceURI)
        {
            return Inner.GetAttribute(name, namespaceURI);
        }

        public override string GetAttribute(int i)
        {
            return Inner.GetAttribute(i);
        }

        public override string LookupNamespace(string prefix)
        {
            return Inner.LookupNamespace(prefix);
        }

        public override bool MoveToAttribute(string name)
        {
            return Inner.MoveToAttribute(name);
        }

        public override bool MoveToAttribute(string name, string ns)
        {
            return Inner.MoveToAttribute(name, ns);
        }

        public override bool MoveToElement()
        {
            return Inner.MoveToElement();
        }

        public override bool MoveToFirstAttribute()
        {
            return Inner.MoveToFirstAttribute();
        }

        public override bool MoveToNextAttribute()
        {
            return Inner.MoveToNextAttribute();
        }

        public override bool ReadAttributeValue()
        {
            return Inner.ReadAttributeValue();
        }

        public override void ResolveEntity()
        {
            Inner.ResolveEntity();
        }
    }
}
