/*
 * WelririxCXDReader is built without a path. It finds its document through Welririx8.config in the
 * application folder.
 */
using System;
using System.IO;
using Shop.Sales;
using Xunit;

namespace Welririx.Core.CXD.Tests
{
    public class WelririxCXDReaderTests
    {
        [Fact]
        public void OpensTheConfiguredDocumentInTheApplicationFolder()
        {
            CXDPart part = new CXDPart();
            part.Compile(CompileTests.DocFile);
            // Saves under the name that the test's Welririx8.config is expected to give.
            part.Save("Welririx.cxd");

            using (WelririxCXDReader reader = new WelririxCXDReader())
            {
                Assert.Equal("Ships the order.", reader.GetDescForMember(typeof(IOrder), typeof(IOrder).GetMethod("Ship")));
            }
        }

        [Fact]
        public void WithoutConfiguredDocumentTheFirstLookupFails()
        {
            string config = Path.Combine(AppContext.BaseDirectory, "Welririx8.config");
            string shipped = File.ReadAllText(config);
            try
            {
                // This root has no CXDDocument element. The finally block restores the shipped
                // text because other tests read the same file.
                File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Welririx8 />");
                WelririxCXDReader reader = new WelririxCXDReader();
                Assert.Throws<FileNotFoundException>(() => reader.GetDescForMember("Shop.Sales", "Order", ""));
            }
            finally
            {
                File.WriteAllText(config, shipped);
            }
        }
    }
}
