using System;
using System.IO;
using System.Xml;
using Welririx.Core.ConfigurationNew.Derived.Welririx8;

namespace Welririx.Core
{
    /// <summary>
    /// The part of Welririx.Core's server application that this library uses: the configuration
    /// context, which reads each configuration from the settings file of its name.
    /// </summary>
    public static class ServerApplication
    {
        public static class ConfigContext
        {
            /// <summary>
            /// Reads the configuration from "name.config" in the application's folder; null where
            /// there is no such file or no configuration of that name.
            /// </summary>
            public static object GetConfig(string name)
            {
                string folder = AppContext.BaseDirectory;
                string file = Path.Combine(folder, name + ".config");
                if (!File.Exists(file) || name != "Welririx8")
                {
                    return null;
                }
                XmlDocument xml = new XmlDocument();
                xml.Load(file);
                return new Welririx8Config(folder, xml.DocumentElement);
            }
        }
    }
}
