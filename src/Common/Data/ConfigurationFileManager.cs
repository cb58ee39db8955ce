/*
 * Gives access to XML configuration text whose sections sit under a /Root element. A named mutex
 * derived from the file name is held for the manager's lifetime. The constructor acquires the
 * mutex and parses the XML; GetSection and SectionExist then query the parsed document, and
 * ConfigurationFileSection reads typed values from a section node with caller-supplied defaults.
 * Dispose writes the document back to the file only when a section was added and the manager is
 * not read-only, then releases the mutex.
 */
using PellaLor.Common.IO;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Data
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class ConfigurationFileManager : System.IDisposable
    {
        private readonly string _filename;
        private Mutex _mutex = null;
        private bool _hasBeenChanged = false;
        private System.Xml.XmlDocument _document;
        private readonly bool _readonly;

        /// <summary>
        /// open a read-only XML document
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="xmlData"></param>
        public ConfigurationFileManager(string filename, string xmlData)
        {
            _readonly = true;
            _filename = filename;
            // The mutex name is the file name with spaces, backslashes, dots and colons turned
            // into underscores. So C:\cfg\a b.xml maps to C__cfg_a_b_xml, and any two paths that
            // differ only in those characters share one mutex.
            _mutex = new Mutex(_filename.Replace(" ", "_").Replace("\\", "_").Replace(".", "_").Replace(":", "_"));
            // Released only in Dispose or the finalizer, so a manager that is never disposed keeps
            // the mutex until it is finalized.
            _mutex.AcquireMutex();
            LoadXMLDocument(xmlData);
        }

        ~ConfigurationFileManager()
        {
            Dispose(false);
        }

        private void LoadXMLDocument(string xmlData) 
        { 
            _document = new System.Xml.XmlDocument();
            // A null XmlResolver stops the parser from resolving external resources referenced by
            // the XML.
            _document.XmlResolver = null;
            // Parse errors are swallowed and leave an empty document. SectionExist then returns
            // false, and GetSection throws its wrapped exception because /Root is missing.
            try
            {
                _document.LoadXml(xmlData);
            }
            catch (System.Exception)
            {
            }
        }

        private bool HasBeenChanged
        {
            set
            {
                _hasBeenChanged = value;
            }
        }

        public bool SectionExist(string sectionName)
        {
            System.Xml.XmlNode root = _document.SelectSingleNode(@"/Root");
            if (root != null)
            {
                System.Xml.XmlNodeList nodes;
                // sectionName is evaluated as an XPath expression relative to /Root.
                nodes = root.SelectNodes(sectionName);
                return !(nodes.Count == 0);
            }
            return false;
        }

        public System.Collections.Generic.List<ConfigurationFileSection> GetSection(string sectionName)
        {
            try
            {
                System.Xml.XmlNode root = _document.SelectSingleNode(@"/Root");
                System.Xml.XmlNodeList nodes;
                nodes = root.SelectNodes(sectionName);
                // A missing section is added as an empty element and the call recurses once. The
                // caller therefore always gets at least one section, and the manager is marked
                // changed.
                if (nodes.Count == 0)
                {
                    HasBeenChanged = true;
                    root.AppendChild(_document.CreateNode(System.Xml.XmlNodeType.Element, sectionName, _document.NamespaceURI));
                    return GetSection(sectionName);
                }
                System.Collections.Generic.List<ConfigurationFileSection> sections = new System.Collections.Generic.List<ConfigurationFileSection>();
                foreach (System.Xml.XmlNode node in nodes)
                {
                    sections.Add(new ConfigurationFileSection(node, this));
                }
                return sections;
            }
            catch (System.Exception exception)
            {
                // Any failure, including a missing /Root, is rethrown with the original kept as
                // the inner exception.
                throw new System.Exception("ConfigurationFileManager :: GetSection :: Failed", exception);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Guarded by _mutex, so repeated calls or a later finalizer do nothing. The file is
        /// deleted before Save writes the whole document.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_mutex != null)
            {
                if (_hasBeenChanged && !_readonly)
                {
                    FileHelper.FileDelete(_filename);
                    _document.Save(_filename);
                }

                _mutex.Dispose();
                _mutex = null;
                System.GC.SuppressFinalize(this);
            }
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public sealed class ConfigurationFileSection
        {
            private readonly ConfigurationFileManager _manager;
            private readonly System.Xml.XmlNode _sectionNode;

            internal ConfigurationFileSection(System.Xml.XmlNode sectionNode, ConfigurationFileManager manager)
            {
                _sectionNode = sectionNode;
                _manager = manager;
            }

            /// <summary>
            /// name is an XPath relative to the section node. A present but empty element yields an
            /// empty string, not the default.
            /// </summary>
            private string GetValue(string name, string defaultValue)
            {
                System.Xml.XmlNode node = _sectionNode.SelectSingleNode(name);
                if (node == null)
                {
                    return defaultValue;
                }
                return node.InnerText.Trim();
            }

            public string GetString(string name, string defaultValue)
            {
                return GetValue(name, defaultValue);
            }

            public bool GetBoolean(string name, bool defaultValue)
            {
                string value = GetValue(name, null);
                if (value == null)
                {
                    return defaultValue;
                }
                // Convert.ToBoolean accepts True or False in any case and throws FormatException
                // for other text, including an empty element.
                return System.Convert.ToBoolean(value);
            }

            public int GetInt32(string name, int defaultValue)
            {
                string value = GetValue(name, null);
                if (value == null)
                {
                    return defaultValue;
                }
                // Convert.ToInt32 throws FormatException for non-numeric or empty text and
                // OverflowException outside the Int32 range.
                return System.Convert.ToInt32(value);
            }
        }
    }   // class
}
