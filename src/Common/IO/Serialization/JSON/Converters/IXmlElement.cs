/*
 * Extends the IXmlNode abstraction with element-only operations: adding an attribute node, looking
 * up the prefix bound to a namespace URI, and reporting whether the element is empty.
 */
using PellaLor.Common.IO.Serialization.JSON.Utilities;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON.Converters
{
    /*
     * Functions required for JsonXmlConverter from LINQ to XML
     */
    [ComVisible(false)]
    internal interface IXmlElement : IXmlNode
    {
        void SetAttributeNode(IXmlNode attribute);
        string GetPrefixOfNamespace(string namespaceUri);
        bool IsEmpty { get; }
    }
}
