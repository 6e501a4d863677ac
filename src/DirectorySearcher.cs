/*
 * Collects, at construction, every *.xml file under a directory tree whose first two lines look
 * like a .NET XML documentation file, and then enumerates that fixed list. Files added later are
 * not seen unless a new instance is created.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Welririx.Core.CXD
{
    public class DirectorySearcher :IEnumerable<string>
    {
        string m_path = string.Empty;
        List<string> m_files = new List<string>();
        
        public DirectorySearcher(string path)
        {
            this.m_path = path;
            
            String[] files;
            files = Directory.GetFiles(path, "*.xml", SearchOption.AllDirectories);
            filterOnlyDocs(files);

        }

        private void filterOnlyDocs(string[] files)
        {
            
            foreach (string item in files)	    
            {
                /*Row fetching is slow - so read file and check - hacky but effective*/
                StreamReader reader = new StreamReader(item);
                
                string line1 = reader.ReadLine();
                string line2 = reader.ReadLine();
                reader.Close();
                // Files with fewer than two lines are skipped; the test expects the XML
                // declaration on the first line and the doc root on the second, so other layouts
                // are not picked up.
                if (line1 != null && line2 != null)
                {
                    if (line1.StartsWith("<?xml version") && line2.StartsWith("<doc>"))
                    {
                        m_files.Add(item);
                    }
                }
            }
        }

        #region IEnumerable Members

        public IEnumerator<string> GetEnumerator()
        {
            return m_files.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return m_files.GetEnumerator();
        }

        #endregion
    }
}
