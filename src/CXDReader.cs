using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.IO;
using System.Reflection;

namespace Welririx.Core.CXD
{
    /// <summary>
    /// Base class for CXDReader. This class contains the logic to read and extract the data
    /// contained in the cxd file. The namespace and class name of a type are resolved through
    /// the ITypeResolver passed to the constructor.
    /// </summary>
    public class CXDReader : IDisposable
    {
        public string Filename
        {
            get { return m_file; }
            protected set { m_file = value;}
        }

        const string NOT_AVAILABLE = "Not Available";
        private string m_file = string.Empty;
        private FileStream m_fs;
        private BinaryReader m_reader;
        /// <summary>
        /// Static, so type offsets are shared by all readers in the process; it only stays valid if
        /// every reader opens the same file.
        /// </summary>
        private static IDictionary<string, long> _tableLookup = new ConcurrentDictionary<string, long>();
        ITypeResolver _typeResolver;

        public CXDReader(string filename, ITypeResolver resolver)
        {
            this.m_file = filename;
            _typeResolver = resolver;
        }

        public CXDReader(ITypeResolver resolver)
        {
            _typeResolver = resolver;
        }

        /// <summary>
        /// Opens lazily on first lookup and checks the 7-char signature, then rewinds so lookups
        /// start at byte 0.
        /// </summary>
        private void OpenReader()
        {     
            if (this.m_fs == null)
            {
                if (File.Exists(m_file))
                {
                    this.m_fs = File.Open(m_file, FileMode.Open, FileAccess.Read, FileShare.Read);
                    this.m_reader = new BinaryReader(m_fs);
                    if (!IsCorrectFormat())
                    {
                        throw new Exception("File is not a CXD V1.00 File!");
                    }
                    m_reader.BaseStream.Seek(0, SeekOrigin.Begin); /*HACK a quick way to ensure stream is at beginning*/
                }
                else
                {
                    throw new FileNotFoundException("Could not find the cxd file.");
                }
           }        
        }

        /// <summary>
        /// Lookup the description of a member from the cxd file. This function lookups up the description
        /// based on the namespace, class and member name which are like the fully qualified names of classes,
        /// methods and properties in .NET.
        /// </summary>
        /// <param name="namespace">The namespace.</param>
        /// <param name="type">The class name.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <returns></returns>
        public string GetDescForMember(string @namespace, string type, string memberName)
        {
             OpenReader();
            string desc = string.Empty;
            // An empty member name asks for the type's own description.
            if (string.IsNullOrEmpty(memberName))
                memberName = "__TYPEDESC__";
            bool success = true;
            string fullTypeName = string.Format("{0}.{1}", @namespace, type);

            try
            {
                if (_tableLookup.ContainsKey(fullTypeName))
                {
                    // A cached position points straight at the type's member node, skipping the
                    // table walk.
                    m_reader.BaseStream.Seek(_tableLookup[fullTypeName], SeekOrigin.Begin);
                }
                else
                {
                    success = JumpToMethod(@namespace, type, memberName);
                    if (success)
                    {
                        // Only the cache is locked; the shared stream itself is not, so one reader
                        // instance is not meant for parallel lookups.
                        lock( _tableLookup )
                        {
                            if (!_tableLookup.ContainsKey(fullTypeName))
                            _tableLookup.Add(fullTypeName, m_reader.BaseStream.Position);
                        }
                    }
                }
                if (success)
                {
                    desc = ReadData(memberName);
                }
                else
                {
                    desc = NOT_AVAILABLE;
                }
            }
            finally
            {
                // Always rewinds, because JumpToMethod reads the header from the current position.
                Reset();
            }

            return desc;
        }

        /// <summary>
        /// Gets the desc for member.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="member">The member.</param>
        /// <returns></returns>
        public string GetDescForMember(Type type, MemberInfo member)
        {
            string name = string.Empty;

            if (member != null)
            {
                if (member.MemberType == MemberTypes.Method) 
                {
                    // a lot of xml descriptions contain the param list of the method to be able to identify overloaded methods...
                    // The cxdfile uses this to find overloaded methods..for now assume we need to do this!
                    MethodInfo method = member as MethodInfo;
                    ParameterInfo[] inputParams = method.GetParameters();
                    List<Type> types = new List<Type>();
                    foreach (ParameterInfo inputParam in inputParams)
                    {
                        types.Add(inputParam.ParameterType);
                    }
                    return GetDescForMember(type, member.Name, types);
                }
                else
                {
                    name = member.Name;
                }
            }

            return GetDescForMember(type, name);
        }

        /// <summary>
        /// Builds "Name (T1,T2)" from Type.ToString names to match the compiled key for overloads.
        /// </summary>
        public string GetDescForMember(Type type, string name, IList<System.Type> paramTypes)
        {
            string extname = name;
            if (paramTypes != null)
            {
                extname = name + " (";
                for (int i = 0; i < paramTypes.Count; i++)
                {
                    Type item = paramTypes[i];
                    extname = extname + item.ToString();
                    if (i != (paramTypes.Count - 1))
                    {
                        extname = extname + ",";
                    }
                }
                extname = extname + ")";
            }

            return GetDescForMember(type, extname);
        }

        /// <summary>
        /// Gets the description for member: This function lookup up the description
        /// </summary>
        /// <param name="type">The namespace.</param>
        /// <param name="memberName">Name of the member.</param>
        public string GetDescForMember(Type type, string memberName)
        {
            string desc = NOT_AVAILABLE;
            try 
            {
                string ns = _typeResolver.Namespace(type);
                string cn = _typeResolver.ClassName(type);
                desc = GetDescForMember(ns, cn, memberName);
                // Not found on this type: walk base types until one has it or BaseType is null.
                if (desc.Equals(NOT_AVAILABLE))
                {
                    // Recurse up to the Base Type of this late bound Interface to try and find it's description.
                    if(type.BaseType != null)
                        return GetDescForMember(type.BaseType, memberName);
                    else
                        return NOT_AVAILABLE;
                }
            }
            catch(NotFoundException)
            {
                desc = NOT_AVAILABLE;
            }
            return desc;
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        private void Reset()
        {
            m_reader.BaseStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// As the name suggests this function jumps to the position in the file
        /// where the Method is. 
        /// </summary>
        /// <param name="method">The Method.</param>
        private bool JumpToMethod(string fam, string type, string method)
        {
            //One theory here is that Method is very much similar to a
            //file system, you have directroy entries for each family
            //which points to a businessobject folder - and then methods,
            //properties are the files. This is simply a seek into the 
            //file offset by (type (Method)family(product)
            bool success = true;
            // Consumes the 7-byte header, leaving the stream at the family count.
            if (IsCorrectFormat())
            {
                int offset = this.GetPosOfBOLookup(fam);
                if (offset != -1)
                {
                    // Offsets are relative to the end of the matched 44-byte entry, so the seek is
                    // from Current.
                    m_reader.BaseStream.Seek(offset, SeekOrigin.Current);
                    int pos = this.GetPosMethod(type);
                    if (pos != -1)
                    {
                        m_reader.BaseStream.Seek(pos, SeekOrigin.Current);
                    }
                    else
                    {
                        success = false;
                    }
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                throw new Exception("File is not a CXD V.100 format");
            }
            return success;
        }

        /// <summary>
        /// Determines whether the file has the correct format.
        /// </summary>
        private bool IsCorrectFormat()
        {
            //7 bytes
            char[] chars = m_reader.ReadChars(7);
            string format = new string(chars);
            if (format.Equals("CXD1000"))
                return true;
            else return false;
        }

        /// <summary>
        /// Walks a member node in order until the name matches; reaching the end returns "Not
        /// Available".
        /// </summary>
        private string ReadData(string item)
        {
            //read #of entries 4 bytes

            int num = m_reader.ReadInt32();            
            item = MakeCorrectLength(item);
            string itemName = string.Empty;            
            string desc = NOT_AVAILABLE;
            int internalPos = 0;
            for (; internalPos < num; internalPos++)
            {
                char[] word = m_reader.ReadChars(40);
                itemName = new string(word).Trim();
                int numChars = m_reader.ReadInt32();
                // Lengths of 2000 or more are taken as a corrupt read and stop the scan.
                if (numChars < 2000)
                {
                    char[] descChars = m_reader.ReadChars(numChars);
                    string itemDesc = new string(descChars).Trim();
                    if (itemName.Equals(item))
                    {
                        desc = itemDesc;
                        break;
                    }
                }
                else
                {
                    desc = "There was an error reading the CXD file format.";
                    break;
                }
            }
            return desc;
        }

        private int GetPosMethod(string type)
        {
            //Read # of types in the family 4 bytes
            int types = m_reader.ReadInt32();
            type = MakeCorrectLength(type);
            for (int i = 0; i < types; i++)
            {
                //Read type 40 bytes
                char[] typeChars = m_reader.ReadChars(40);
                string typeName = new string(typeChars).Trim();
                //Read offset to data - 4 bytes
                int offset = m_reader.ReadInt32();
                //Compare typeName to be found
                if (typeName.Equals(type))
                {
                    return offset;
                }
            }
            return -1; //not found
        }

        /// <summary>
        /// Reads family count and the unused version, then scans 44-byte family entries.
        /// </summary>
        private int GetPosOfBOLookup(string fam)
        {
            /*Read # of Product Family entries*/
            int entries = m_reader.ReadInt32();
            /*Read the version - not used*/
            int junk = m_reader.ReadInt32(); //junk int
            fam = MakeCorrectLength(fam);
            for (int i = 0; i < entries; i++)
            {
                //Read family 40 bytes
                char[] famChars = m_reader.ReadChars(40);
                string family = new string(famChars).Trim();
                //Read offset to data - 4 bytes
                int offset = m_reader.ReadInt32();
                //Compare family
                if (family.Equals(fam))
                {
                    return offset; //offset to the type lookup of this family
                }
            }
            return -1;
        }

        /// <summary>
        /// Truncating to 40 matches the compiler's cut, so long names still compare against the
        /// stored field.
        /// </summary>
        private string MakeCorrectLength(string str)
        {
            if (str.Length > 40)
            {
                return str.Substring(0, 40).Trim();
            }

            StringBuilder sb = new StringBuilder(str, 40);
            for (int offset = str.Length; offset < 40; offset++)
            {
                sb.Append(" ");
            }

            return sb.ToString().Trim();
        }

        #region IDisposable Members

        /// <summary>
        /// Closes the stream; a later lookup reopens it.
        /// </summary>
        public void Dispose()
        {
            if (this.m_fs != null)
            {
                this.m_reader.Close();
                this.m_fs.Close();
                this.m_reader.Dispose();
                this.m_fs.Dispose();
                this.m_fs = null;
                this.m_reader = null;
            }
        }

        #endregion
    }
}
