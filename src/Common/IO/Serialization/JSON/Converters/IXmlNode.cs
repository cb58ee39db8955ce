using System.Collections.Generic;
using System.Xml;
using PellaLor.Common.IO.Serialization.JSON.Utilities;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON.Converters
{
    /*
     * This file creates an interface for API compatibility between LINQ, XmlNode, and XNode so that
     * any of the approaches to XmlConverter can be called in the same manner
     */
    [ComVisible(false)]
    internal interface IXmlNode
    {
        XmlNodeType NodeType { get; }
        string LocalName { get; }
        IList<IXmlNode> ChildNodes { get; }
        /// <summary>
        /// Attributes are IXmlNode as well, so the same members read elements and attributes.
        /// </summary>
        IList<IXmlNode> Attributes { get; }
        IXmlNode ParentNode { get; }
        string Value { get; }
        IXmlNode AppendChild(IXmlNode newChild);
        string NamespaceUri { get; }
        /// <summary>
        /// The node from whichever XML API is wrapped, for callers that need API-specific access.
        /// </summary>
        object WrappedNode { get; }
    }
}
