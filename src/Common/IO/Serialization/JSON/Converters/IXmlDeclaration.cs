/*
 * Exposes the version, encoding and standalone values of an XML declaration node through the
 * shared IXmlNode abstraction.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON.Utilities;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization.JSON.Converters
{
    [ComVisible(false)]
    internal interface IXmlDeclaration : IXmlNode
    {
        string Version { get; }
        string Encoding { get; }
        string Standalone { get; }
    }
}
