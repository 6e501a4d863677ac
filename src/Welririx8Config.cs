using System.IO;
using System.Xml;

namespace Welririx.Core.ConfigurationNew.Derived.Welririx8
{
    /// <summary>
    /// The Welririx8 configuration, read from Welririx8.config in the application's folder.
    /// </summary>
    public class Welririx8Config
    {
        private string m_applicationPath;
        private Welririx8ConfigElement m_config;

        public Welririx8Config(string applicationPath, XmlElement root)
        {
            this.m_applicationPath = applicationPath;
            this.m_config = new Welririx8ConfigElement(root);
        }

        /// <summary>
        /// The folder that the configuration was read from.
        /// </summary>
        public string ApplicationPath
        {
            get { return m_applicationPath; }
        }

        public Welririx8ConfigElement Config
        {
            get { return m_config; }
        }
    }

    /// <summary>
    /// The settings under the Welririx8 root element.
    /// </summary>
    public class Welririx8ConfigElement
    {
        private CXDDocumentConfigElement m_cxdDocument;

        public Welririx8ConfigElement(XmlElement element)
        {
            XmlElement doc = element["CXDDocument"];
            if (doc != null)
            {
                this.m_cxdDocument = new CXDDocumentConfigElement(doc);
            }
        }

        /// <summary>
        /// Null where the configuration names no CXD document.
        /// </summary>
        public CXDDocumentConfigElement CXDDocument
        {
            get { return m_cxdDocument; }
        }
    }

    /// <summary>
    /// The CXD document element: its Name attribute is the document's file name.
    /// </summary>
    public class CXDDocumentConfigElement
    {
        private FileInfo m_name;

        public CXDDocumentConfigElement(XmlElement element)
        {
            this.m_name = new FileInfo(element.GetAttribute("Name"));
        }

        public FileInfo Name
        {
            get { return m_name; }
        }
    }
}
