/*
 * Checks how doc files become CXD files: compiling with CXDPart or CXDCompiler, where the result
 * is saved, and which members are stored. NewFolder gives each test its own random temp folder so
 * saved files never collide. CompileToNewFolder copies DocFile there, compiles and saves it, and
 * hands back the CXD path. ReaderTests opens that same path.
 */
using System;
using System.IO;
using Shop.Sales;
using Xunit;

// CXDReader's offset cache and the Welririx8.config in the output folder are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Core.CXD.Tests
{
    public class CompileTests
    {
        /// <summary>
        /// Every CXD file of the tests is compiled from this one doc file, so that the reader's
        /// static offset cache stays valid.
        /// </summary>
        internal static readonly string DocFile = Path.Combine(AppContext.BaseDirectory, "Welririx.Core.CXD.Tests.xml");

        /// <summary>
        /// Returns the full path of the new folder, named by Path.GetRandomFileName under the temp
        /// path.
        /// </summary>
        internal static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        /// <summary>
        /// A parameterless Save is expected to write beside the copied document with only the
        /// extension changed. For example, the default docs.xml gives docs.cxd in the same folder.
        /// </summary>
        internal static string CompileToNewFolder(string name = "docs.xml")
        {
            string file = Path.Combine(NewFolder(), name);
            File.Copy(DocFile, file);
            CXDPart part = new CXDPart();
            part.Compile(file);
            part.Save();
            return Path.ChangeExtension(file, ".cxd");
        }

        [Fact]
        public void CompilerWritesDocsOfSubfoldersIntoTheFolderAndSkipsOtherXml()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.Copy(DocFile, Path.Combine(folder, "sub", "docs.xml"));
            // These three files are not doc files the compiler takes: one written on a single
            // line, one without an XML declaration, and one whose root is not doc. The asserts
            // below expect none of their members to be stored.
            File.WriteAllText(Path.Combine(folder, "one-line.xml"), "<?xml version=\"1.0\"?><doc><member name=\"T:Junk.OneLine\"/></doc>");
            File.WriteAllText(Path.Combine(folder, "no-declaration.xml"), "<doc>\n<member name=\"T:Junk.NoDeclaration\"/>\n</doc>");
            File.WriteAllText(Path.Combine(folder, "no-doc.xml"), "<?xml version=\"1.0\"?>\n<root><member name=\"T:Junk.NoDoc\"/></root>");

            // Compiles the whole folder, sub included, into all.cxd at the folder's top level.
            new CXDCompiler(folder).CompileAndSave("all.cxd");

            using (CXDReader reader = new CXDReader(Path.Combine(folder, "all.cxd"), new WelririxTypeResolver()))
            {
                // A member key is its name, a space and its parameter list in parentheses.
                Assert.Equal("Ships the order.", reader.GetDescForMember("Shop.Sales", "Order", "Ship ()"));
                // An empty key asks for the type's own description. "Not Available" is what a
                // lookup gives when nothing is stored.
                Assert.Equal("Not Available", reader.GetDescForMember("Junk", "OneLine", ""));
                Assert.Equal("Not Available", reader.GetDescForMember("Junk", "NoDeclaration", ""));
                Assert.Equal("Not Available", reader.GetDescForMember("Junk", "NoDoc", ""));
            }
        }

        [Fact]
        public void PartSavesBesideItsXmlDocument()
        {
            string cxd = CompileToNewFolder();
            using (CXDReader reader = new CXDReader(cxd, new WelririxTypeResolver()))
            {
                Assert.Equal("Ships the order.", reader.GetDescForMember("Shop.Sales", "Order", "Ship ()"));
            }

            CXDPart part = new CXDPart();
            // With XmlDocument set, Compile() takes no path. Save with a name then puts that file
            // in the document's folder.
            part.XmlDocument = Path.ChangeExtension(cxd, ".xml");
            part.Compile();
            part.Save("named.cxd");
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(cxd), "named.cxd")));

            // An upper case extension is replaced too, so Save() does not write over the document.
            Assert.True(File.Exists(CompileToNewFolder("Docs.XML")));
        }

        [Fact]
        public void FieldsAndBaseDataAreNotStored()
        {
            using (CXDReader reader = new CXDReader(CompileToNewFolder(), new WelririxTypeResolver()))
            {
                // The property Customer is stored. The field Lines and the property BaseDataSource
                // are not, although both carry summaries.
                Assert.Equal("The customer of the order.", reader.GetDescForMember(typeof(Order), "Customer"));
                Assert.Equal("Not Available", reader.GetDescForMember(typeof(Order), "Lines"));
                Assert.Equal("Not Available", reader.GetDescForMember(typeof(Order), "BaseDataSource"));
            }
        }

        [Fact]
        public void CompileWithoutDocumentFails()
        {
            // A path that does not exist throws FileNotFoundException. Compiling with no document
            // set throws ArgumentException.
            Assert.Throws<FileNotFoundException>(() => new CXDPart().Compile(Path.Combine(NewFolder(), "missing.xml")));
            Assert.Throws<ArgumentException>(() => new CXDPart().Compile());
        }
    }
}
