/*
 * Looks members up in one CXD file by namespace and names, by Type and member name, and by
 * reflection members. The file is compiled once, when the class is first used. xUnit builds a new
 * instance for each test, so each test gets its own reader on that shared file.
 */
using System;
using System.IO;
using Shop.Sales;
using Xunit;

namespace Welririx.Core.CXD.Tests
{
    public class ReaderTests
    {
        private static readonly string s_file = CompileTests.CompileToNewFolder();
        private readonly CXDReader m_reader = new CXDReader(s_file, new WelririxTypeResolver());

        [Fact]
        public void LooksUpByNamesWithFoldedWhiteSpace()
        {
            // Parameter types appear by their full names, such as System.String.
            Assert.Equal("Ships the order to an address.", m_reader.GetDescForMember("Shop.Sales", "Order", "Ship (System.String)"));
            // The summary spans two lines with indentation in Documented.cs. It comes back with
            // its white space folded into single spaces.
            Assert.Equal("A document of the shop.", m_reader.GetDescForMember("Shop.Sales", "Document", ""));
        }

        [Fact]
        public void UnknownNamesAreNotAvailable()
        {
            // A wrong namespace, type or member each give "Not Available" instead of throwing.
            Assert.Equal("Not Available", m_reader.GetDescForMember("Shop.Stock", "Order", "Ship ()"));
            Assert.Equal("Not Available", m_reader.GetDescForMember("Shop.Sales", "Invoice", "Ship ()"));
            Assert.Equal("Not Available", m_reader.GetDescForMember("Shop.Sales", "Order", "Cancel ()"));
        }

        [Fact]
        public void MissingOrForeignFileFails()
        {
            string folder = CompileTests.NewFolder();
            string foreign = Path.Combine(folder, "foreign.cxd");
            File.WriteAllText(foreign, "not a CXD file");
            Assert.Throws<FileNotFoundException>(() => new CXDReader(Path.Combine(folder, "missing.cxd"), new WelririxTypeResolver()).GetDescForMember("Shop.Sales", "Order", ""));
            // Only the missing file pins an exception type; a file with other content may fail
            // with any exception.
            Assert.ThrowsAny<Exception>(() => new CXDReader(foreign, new WelririxTypeResolver()).GetDescForMember("Shop.Sales", "Order", ""));
        }

        [Fact]
        public void LookupAfterDisposeOpensTheFileAgain()
        {
            // This first lookup opens the file before it is disposed. The assert after Dispose
            // shows a later lookup still works.
            m_reader.GetDescForMember("Shop.Sales", "Order", "");
            m_reader.Dispose();
            Assert.Equal("An order placed in the shop.", m_reader.GetDescForMember("Shop.Sales", "Order", ""));
        }

        [Fact]
        public void LooksUpOverloadsAndPropertiesByReflection()
        {
            Assert.Equal("Ships the order.", m_reader.GetDescForMember(typeof(Order), typeof(Order).GetMethod("Ship", Type.EmptyTypes)));
            Assert.Equal("Ships the order to an address.", m_reader.GetDescForMember(typeof(Order), typeof(Order).GetMethod("Ship", new Type[] { typeof(string) })));
            Assert.Equal("The customer of the order.", m_reader.GetDescForMember(typeof(Order), typeof(Order).GetProperty("Customer")));
        }

        [Fact]
        public void ConstructorIsStoredUnderTheTypeName()
        {
            // The constructor is found under the type's own name and its parameter types.
            Assert.Equal("Opens an order for a customer.", m_reader.GetDescForMember(typeof(Order), "Order", new Type[] { typeof(string) }));
        }

        [Fact]
        public void MemberOfBaseTypeIsFoundThroughTheDerivedType()
        {
            // Print is declared on Document but is asked for through Order.
            Assert.Equal("Prints the document.", m_reader.GetDescForMember(typeof(Order), typeof(Order).GetMethod("Print")));
        }

        [Fact]
        public void InterfaceMemberIsLookedUpUnderItsComponent()
        {
            // IOrder.Ship has no summary of its own, so the expected text is the one documented on
            // Order.Ship.
            Assert.Equal("Ships the order.", m_reader.GetDescForMember(typeof(IOrder), typeof(IOrder).GetMethod("Ship")));
        }
    }
}
