/*
 * Builds a binary lookup file of member descriptions from .NET XML documentation files. Compile
 * reads each member's summary or remarks into a nested table of namespace, then class, then member
 * key to description, and it can be called for several files to merge them. Save then writes a
 * header, a namespace table, a class table and one data node per class, using fixed 40-character
 * names and 4-byte offsets that CXDReader follows by seeking forward from just after each offset.
 * The four write steps must run in that order because each fills state the next one reads, and
 * Save empties the tables when it is done.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;

namespace Welririx.Core.CXD
{
    public class CXDPart
    {
        /// <summary>
        /// Folder that Save writes into; each Compile call overwrites it with the folder of the
        /// compiled file.
        /// </summary>
        public string Directory
        {
            get { return m_directory;}
            set { this.m_directory = value; }
        }

        /// <summary>
        /// Output name; Compile derives it from the input name, and Save(string) replaces it.
        /// </summary>
        public string Filename
        {
            get { return m_filename; }
        }

        /// <summary>
        /// Holds a file path that the parameterless Compile reads.
        /// </summary>
        public string XmlDocument
        {
            get { return this.m_xmlFile; }
            set { this.m_xmlFile = value; }
        }

        /// <summary>
        /// Namespace to (class name to (member key to description)); each class table also carries
        /// "__TYPEDESC__", and the class-table step of Save adds an "__ORDER__" list to each
        /// namespace table.
        /// </summary>
        Hashtable m_family = new Hashtable();
        string m_filename = string.Empty;
        string m_directory = string.Empty;
        /// <summary>
        /// Namespaces in the order their entries were written to the namespace table; filled during
        /// Save so that the later sections follow the same order.
        /// </summary>
        List<string> m_prodOrder = new List<string>();
        string m_xmlFile = string.Empty;

        /// <summary>
        /// Adds the members of one documentation file to m_family; entries already present from
        /// earlier calls are kept, not replaced. Throws FileNotFoundException when the path does
        /// not exist.
        /// </summary>
        public void Compile(string file)
        {            
            if (File.Exists(file))
            {
                FileInfo info = new FileInfo(file);
                this.m_directory = info.DirectoryName;
                // Example: Api.XML becomes Api.cxd, because the match ignores case.
                this.m_filename = info.Name.Replace(".xml", ".cxd", StringComparison.OrdinalIgnoreCase);
                LoadXmlDoc(file);                
            }
            else
            {
                throw new FileNotFoundException(string.Format("Could not compile the xml document {0} because the file does not exist", file));
            }
        }

        /// <summary>
        /// Throws ArgumentException when XmlDocument is empty.
        /// </summary>
        public void Compile()
        {
            if (m_xmlFile.Length > 0)
                Compile(this.m_xmlFile);
            else
                throw new ArgumentException("XmlDocument needs to be set before trying to compile the document.");
        }

        /// <summary>
        /// Writes all collected data to Directory plus Filename, overwriting any existing file,
        /// then empties and drops m_family, so the collected data is gone after one Save.
        /// </summary>
        public void Save()
        {
            FileStream output = File.Create(Path.Combine(this.m_directory, this.m_filename));
            BinaryWriter writer;
            if (output != null)
            {
                // ASCII makes each char one byte, which every size and offset calculation in this
                // class assumes.
                writer = new BinaryWriter(output, Encoding.ASCII);                
                if (writer != null)
                {
                    // Order matters: the namespace table fills m_prodOrder, the class table reads
                    // it and adds "__ORDER__" to each namespace, and the data nodes rely on both
                    // so that they sit exactly where the stored offsets point.
                    WriteHeaderInfo(writer);
                    WriteProductFamilyLookup(writer);
                    WriteBusinessOjbectLookup(writer);                                                           
                    WriteMethodsAndProperties(writer);
                }
                writer.Close();
            }
            output.Close();

            // The cleanup walks the "__ORDER__" lists, so it depends on the class-table step
            // having run.
            foreach (string fam in m_prodOrder)
            {
                Hashtable prod = m_family[fam] as Hashtable;
                List<string> bos = prod["__ORDER__"] as List<string>;
                foreach (string bo in bos)
                {
                    Hashtable boTable = prod[bo] as Hashtable;                    
                    boTable.Clear();
                }
                prod.Clear();
            }
            m_family.Clear();
            m_family = null;
        }

        /// <summary>
        /// If file is an absolute path, Path.Combine in Save ignores Directory and writes to that
        /// path.
        /// </summary>
        public void Save(string file)
        {
            this.m_filename = file;
            Save();
        }

        /// <summary>
        /// Writes one data node per class, in namespace order and then in the class order stored in
        /// "__ORDER__", which matches the offsets stored in the class table. A node is a 4-byte
        /// entry count followed, for each entry, by a 40-character key, a 4-byte length and the
        /// description characters.
        /// </summary>
        private void WriteMethodsAndProperties(BinaryWriter bw)
        {
            /*Debugging*/
            Console.WriteLine("!!!!** Creating The Methods and Properties Data Nodes **!!!!");
            foreach (string fam in m_prodOrder)
            {
                /*Debugging*/
                Console.WriteLine("## Current Family is: '" + fam + " '##");
                /* Dictionary of business objects with in a family */
                Hashtable prod = m_family[fam] as Hashtable;
                /* List of business objects in order */
                List<string> bos = prod["__ORDER__"] as List<string>;              
                /* For every business object in the list */
                foreach (string bo in bos)
                {
                    /* Lookup the dictionary containing methods and properties for a business object */
                    Hashtable boTable = prod[bo] as Hashtable;
                    /*Record start position in binary stream*/
                    long dataNodeStartOffset = bw.BaseStream.Position;
                    /*Write the number of methods, properties, etc in dictionary*/
                    bw.Write(boTable.Count);
                    // Key order within a node does not matter, because the reader scans every
                    // entry of the node in turn.
                    foreach (string item in boTable.Keys)
                    {
                        string desc = (string)boTable[item];
                        // Empty descriptions become "Not Available"; GetLengthOfMethodProperties
                        // does the same, and the two must agree or every later offset shifts.
                        if (desc.Length == 0)
                        {
                            desc = "Not Available";
                        }
                        char[] descChar = desc.ToCharArray();
                        /*Write the Method or Property name - 40 byte fixed length string*/
                        bw.Write(MakeCorrectLength(item, 40));
                        /*Write the length of the description string*/
                        int descLength = GetLength(descChar);
                        // The char count stands for the byte count because of the ASCII writer;
                        // the check below logs any entry whose written size differs.
                        bw.Write(descLength);
                        /*Record start position in binary stream*/
                        long StartOfDesc = bw.BaseStream.Position;
                        bw.Write(descChar);
                        long EndOfDesc = bw.BaseStream.Position;
                        if(EndOfDesc - StartOfDesc != descLength)
                        {
                            Console.WriteLine("Description Length is not the same as the actual length written. " +
                            "descLength: '" + descLength + "' Description length written: '" + (EndOfDesc - StartOfDesc).ToString() + 
                            "' For desc: '" + new string(descChar) + "' For BO: '" + bo + "' For Method or Property: '" + item + "' In family: '" +
                            fam + "'");
                        }
                    }
                    long end = bw.BaseStream.Position;
                    /*Debugging*/
                    Console.WriteLine("** Current Business Object is: '" + bo + "' Length Of Data Node is: '" + (end - dataNodeStartOffset).ToString() + 
                    "' Offset (start) Position: '|" + dataNodeStartOffset + "|' Current Position: '" + end + "' **");
                }

            }
        }        

        /// <summary>
        /// Counts characters; callers treat the result as bytes because of the ASCII writer.
        /// </summary>
        private int GetLength(char[] chars)
        {
            return chars.Length;
        }

        /// <summary>
        /// Predicts the size of a class's data node before it is written: 4 bytes for the count
        /// plus, for each entry, 40 for the key, 4 for the length and one per description char.
        /// Example: two entries with descriptions of 10 and 13 chars give 4 + 54 + 57 = 115.
        /// </summary>
        private int GetLengthOfMethodProperties(string businessObject, string family)
        {
            int length = 0;

            Hashtable prod = m_family[family] as Hashtable;
            Hashtable boTable = prod[businessObject] as Hashtable;
            foreach (string item in boTable.Keys)
            {
                string desc = (string)boTable[item];
                if (desc.Length == 0)
                {
                    desc = "Not Available";
                }
                length += GetLength(desc.ToCharArray()) + 44;
            }

            return 4 + length; //there are 44 extra bytes needed to store '40 chars' plus a '4-byte length'
        }

        /// <summary>
        /// Writes, for each namespace in m_prodOrder, a 4-byte class count and then a 44-byte entry
        /// per class (a 40-character name plus an offset). Each offset counts forward from just
        /// after that offset field to the class's data node: the bytes left in this whole section
        /// plus the sizes of all data nodes written before it.
        /// </summary>
        private void WriteBusinessOjbectLookup(BinaryWriter bw)
        {
            /*Debugging*/
            Console.WriteLine("!!!! Creating The Business Object Lookup Table !!!!");
            int totalBO = NumberOfBusinessObjects();
            /*Total length needed to store the product family and business object lookup tables */
            int TopBODataLength = 4 * NumberOfProductFamilies() + 44 * totalBO;
            /*Length written of all the product-family business objects data nodes */
            int lengthWritten = 0;
            int familyCounter = 0;
            int businessObjectCounter = 0;
            foreach (string fam in m_prodOrder)
            {
                Hashtable prod = m_family[fam] as Hashtable;
                bw.Write(prod.Count); //Write the number of business object in this product family!  
                familyCounter++;
                List<string> boOrder = new List<string>(); 
                /*Debugging*/
                Console.WriteLine("## Current Family is: '" + fam + " '##");
                // Class order here is whatever the Hashtable yields; boOrder records it so that
                // the data nodes are written in the same order.
                foreach (string bo in prod.Keys)
                {
                    businessObjectCounter++;
                    /*The offset used to write to the product family structure also*/
                    int offSetFromStart = familyCounter * 4 + 44 * businessObjectCounter;
                    /* The offset from the end of all the product family business object data nodes*/
                    int offSetFromEnd = TopBODataLength - offSetFromStart;
                    /* The actual real offset taking into account the business object data nodes have been written to*/
                    int actualOffset = offSetFromEnd + lengthWritten;
                    bw.Write(MakeCorrectLength(bo, 40)); //Write the Business Object String - 40 bytes long
                    bw.Write(actualOffset); //Write the offset to the methods and properties data node
                    boOrder.Add(bo);
                    /*Just Get the length instead for now of written node. We will write node after we have finished writing 
                     * all the business object lookups*/
                    int length = GetLengthOfMethodProperties(bo, fam);
                    
                    /*Debugging*/
                    Console.WriteLine("** Current Business Object is: '" + bo + "' Length Of Data Node is: '" + length.ToString() +
                    "' Last OffsetFrom End: '" + lengthWritten + "' Next OffsetFrom End: '" + (lengthWritten + length) + " ' Offset: '" + actualOffset + "' Current Position: '" + bw.BaseStream.Position + 
                    "' Calculated Position: '|" + (actualOffset + bw.BaseStream.Position).ToString() + "|' **");
                    lengthWritten += length;
                }
                // Added after the count was written and after totalBO was computed, so this key is
                // never counted as a class.
                prod.Add("__ORDER__", boOrder); //Remember order of buseiness objects - used to write business data node.
            }
        }

        /// <summary>
        /// Sums class counts over the namespaces currently in m_prodOrder, not m_family; while the
        /// namespace table is being written, that covers only the namespaces already written.
        /// </summary>
        private int NumberOfBusinessObjects()
        {
            int boCount = 0;
            foreach (string fam in m_prodOrder)
            {
                Hashtable prod = m_family[fam] as Hashtable;
                boCount += prod.Count;
            }
            return boCount; 
        }

        private int NumberOfProductFamilies()
        {
            /*Warning: Not sure exactly how a family with no Business Objects would present - assume it would not be added to model */
            return m_family.Count;
        }

        private int NumberOfBusinessObjects(string family)
        {
            Hashtable prod = m_family[family] as Hashtable;
            return prod.Count;
        }

        /// <summary>
        /// Writes a 15-byte header: 7 ASCII chars, the namespace count, then a version field of
        /// zero.
        /// </summary>
        private void WriteHeaderInfo(BinaryWriter bw)
        {
            /* Warning: CXD1000 is 7 chars i.e. 7 bytes storage*/
            string header = "CXD1000";
            bw.Write(header.ToCharArray()); //7 bytes
            bw.Write(m_family.Count); //4 bytes - # of Product Families
            bw.Write(0); //4 bytes - version
        }

        /// <summary>
        /// Writes a 44-byte entry per namespace (a 40-character name plus an offset) and records
        /// the order in m_prodOrder. The offset counts forward from just after that field to the
        /// namespace's block in the class table: the namespace entries still to come, plus 4 bytes
        /// and 44 bytes per class for every earlier namespace.
        /// </summary>
        private void WriteProductFamilyLookup(BinaryWriter bw)
        {
            int offsetCounter = 0;
            int total = 44 * m_family.Count;
            foreach (string fam in m_family.Keys)
            {
                bw.Write(MakeCorrectLength(fam, 40)); //40 bytes string
                offsetCounter++;
                int offsetFromEnd = total - 44 * offsetCounter;
                // NumberOfBusinessObjects reads m_prodOrder, which does not yet hold fam because
                // fam is added below, so this counts only the classes of earlier namespaces.
                // Example: with namespace A of 2 classes and B of 1, A gets 44 + 0 = 44, which
                // reaches the start of the class table, and B gets 0 + 4 + 88 = 92, which skips
                // A's block.
                int familiesAlreadyCalc = 4 * (offsetCounter - 1) + 44 * this.NumberOfBusinessObjects();
                int actualOffset = offsetFromEnd + familiesAlreadyCalc;
                bw.Write(actualOffset); //4 byte int               
                m_prodOrder.Add(fam);
            }
        }

        /// <summary>
        /// Truncates or right-pads with spaces to exactly length chars, so each name takes a fixed
        /// 40 bytes with ASCII; names that share their first 40 characters become identical.
        /// </summary>
        private char[] MakeCorrectLength(string str, int length)
        {
            if (str.Length > length)
            {
                return str.Substring(0, length).ToCharArray();
            }
            StringBuilder sb = new StringBuilder(str, length);

            for (int offset = str.Length; offset < length; offset++)
            {
                sb.Append(" ");
            }            
            return sb.ToString().ToCharArray();
        }

        /// <summary>
        /// Splits a documentation ID into namespace, class and member key. Example:
        /// "M:A.B.C.Do(System.Int32)" gives "A.B", "C" and "Do (System.Int32)"; a parameterless
        /// method gives "Do ()", a property gives "Prop " with a trailing space, and a type ID such
        /// as "T:A.B.C" gives an empty member key. The space before the parameter list matches the
        /// key the reader builds from parameter types.
        /// </summary>
        private string[] SplitIntoParts(string nameWithParam)
        {
        
            string name = nameWithParam;
            string rest = string.Empty;
            // Method IDs without parameters have no parentheses, so "()" is supplied here; IDs
            // with parentheses replace it just below.
            if (nameWithParam.StartsWith("M:"))
            {
                rest = "()";
            }

            if (nameWithParam.Contains("("))
            {
                name = nameWithParam.Substring(0, nameWithParam.IndexOf("("));
                rest = nameWithParam.Substring(nameWithParam.IndexOf("("));
            }

            string[] parts = new string[3];
            parts[2] = string.Empty; //If not set, will crash!!!
            string loc = name;
            if (!name.StartsWith("T:"))
            {
                int indexOfMember = name.LastIndexOf(".");
                loc = name.Substring(0, indexOfMember);
                parts[2] = name.Substring(indexOfMember + 1) + " " + rest;
            }

            // Skips the two-character prefix; if loc has no dot, indexOfClass is 0 and both
            // namespace and class come back empty, which AddToDataStructure treats as nothing to
            // add.
            int indexOfClass = loc.LastIndexOf(".") + 1;
            if (indexOfClass >= 3 )
            {
                parts[0] = loc.Substring(2, indexOfClass - 3);
                parts[1] = loc.Substring(indexOfClass);
            }
            else
            {
                parts[0] = string.Empty;
                parts[1] = string.Empty;
            }
            // Constructor IDs use "#ctor", which becomes the class name, so "M:A.B.C.#ctor" yields
            // "C ()".
            if (parts[2].Contains("#ctor"))
            {
                parts[2] = parts[2].Replace("#ctor", parts[1]);
            }

            return parts;
        }

        /// <summary>
        /// Files the description under namespace, class and member key, creating tables as needed.
        /// A new class table takes the description of whichever ID created it as "__TYPEDESC__",
        /// whether that ID is a type or a member. Member keys that already exist keep their first
        /// description.
        /// </summary>
        private void AddToDataStructure(string name, string desc)
        {
            string[] parts = SplitIntoParts(name);
            if (parts[0].Length == 0 && parts[1].Length ==0)
            {
                return;
            }
            if (m_family.ContainsKey(parts[0]))
            {
                //***Add Business Object to Family
                Hashtable bo = m_family[parts[0]] as Hashtable;
                if (bo.Contains(parts[1]))
                {
                    //***Add Method or Property
                    Hashtable desco = bo[parts[1]] as Hashtable;
                    // Type IDs have an empty member key and add nothing beyond the class table.
                    if (!(parts[2].Length == 0))
                    {
                        if (!desco.Contains(parts[2]))
                        {
                            desco.Add(parts[2], desc);
                        }
                    }
                }
                else
                {
                    Hashtable mp = new Hashtable();
                    mp.Add("__TYPEDESC__", desc);
                    bo.Add(parts[1], mp);
                    if (!(parts[2].Length == 0))
                    {
                        if (!mp.Contains(parts[2]))
                        {
                            mp.Add(parts[2], desc);
                        }
                    }
                }

            }
            else
            {
                Hashtable bo = new Hashtable();
                Hashtable desco = new Hashtable();
                desco.Add("__TYPEDESC__", desc);
                bo.Add(parts[1], desco);
                m_family.Add(parts[0], bo);

                if (parts[2].Length > 0)
                    desco.Add(parts[2], desc);
            }
        }

        /// <summary>
        /// Streams the file and, for each member element whose ID is not a field (F:) and does not
        /// contain "BaseData", gathers a description and passes it on. Members without a summary or
        /// remarks get "Description not available".
        /// </summary>
        private void LoadXmlDoc(string file)
        {
            using XmlReader reader = XmlReader.Create(file);
            if (reader != null)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("member"))
                    {
                        string name = reader.GetAttribute("name");
                        if (!name.StartsWith("F:") && !name.Contains("BaseData"))
                        {
                            string desc = "Description not available";
                            int currDepth = reader.Depth;
                            bool cont = true;
                            // Reads the member's descendants until the reader leaves its depth or
                            // a summary has been taken; the summary wins when present, and remarks
                            // are used only when no summary follows them, because currDes starts
                            // empty on each pass.
                            while (cont && reader.Read() && reader.Depth > currDepth)
                            {
                                string currDes = string.Empty;
                                if (reader.Name.Equals("summary"))
                                {
                                    // Moves onto the text inside the element, whose Value is the
                                    // description.
                                    reader.Read();
                                    currDes = reader.Value;
                                    cont = false;
                                }
                                if (reader.Name.Equals("remarks"))
                                {
                                    reader.Read();
                                    currDes = currDes + " " + reader.Value;
                                }
                                if (currDes.Length > 0)
                                    desc = Regex.Replace(currDes, @"[\r\n\t\s]+", " ", RegexOptions.Multiline ).Replace("  "," ").Trim();
                            }
                            AddToDataStructure(name, desc);
                        }
                    }
                }
            }
            else
            {
                throw new IOException("Could not create an xml reader for the file: " + file);
            }
        }

    }
}
