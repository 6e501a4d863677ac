using System;
using System.IO;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;

namespace Welririx.Core.CXD
{
    /// <summary>
    /// The WelririxCXDReader class is specific for Welririx8 the way it is organised and how Moniker
    /// works. When another implementation is necessary - this code could be copied into a class
    /// which extends CXDReader
    /// </summary>
    public class WelririxCXDReader: CXDReader
    {
        /// <summary>
        /// File name comes from the Welririx8 config; if no CXD document is configured it stays
        /// empty and the first lookup throws FileNotFoundException.
        /// </summary>
        public WelririxCXDReader() : base(new WelririxTypeResolver())
        {
            Welririx8Config cfg
                   = ServerApplication.ConfigContext.GetConfig("Welririx8") as Welririx8Config;
            CXDDocumentConfigElement doc = cfg.Config.CXDDocument;
            string path = cfg.ApplicationPath;
            // The config path may lack a trailing directory separator.
            if (!path.EndsWith(Path.DirectorySeparatorChar))
            {
                path += Path.DirectorySeparatorChar;
            }
            if (doc != null)
            {
                base.Filename = path + doc.Name.Name;
            }
        }
    }
}
