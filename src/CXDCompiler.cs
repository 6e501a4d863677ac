/*
 * Merges every documentation XML file found under a directory into one CXDPart and saves the
 * result under the given name in that directory.
 */
using System.IO;

namespace Welririx.Core.CXD
{
    public class CXDCompiler
    {
        private string m_directory=string.Empty;
        private string m_file = string.Empty;
        private CXDPart part = new CXDPart();

        public CXDCompiler(string dir)
        {
            this.m_directory = dir;            
        }

        public void CompileAndSave(string filename)
        {
            DirectorySearcher searcher = new DirectorySearcher(m_directory);

            foreach (string doc in searcher)
            {
                part.Compile(doc);
            }

            // Each Compile call moves Directory to that file's own folder, so it is set back to
            // the root before saving.
            this.part.Directory = this.m_directory;
            part.Save(filename);
        }
    }
}
