using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace RpcDND_Console.Tests
{
    public class PathsStoreTests
    {
        // XMLWriter is internal to the exe: reached by name.
        static readonly Type Writer = Assembly.Load("RpcDND_Console").GetType("RpcDND_Console.XMLWriter");

        [Fact]
        public void AddsThenUpdatesKeysAndKeepsTheStoreOnReopen()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                object store = Activator.CreateInstance(Writer, file);
                MethodInfo write = Writer.GetMethod("writeIntoXml");
                write.Invoke(store, new object[] { "CopiedPath", @"C:\a.txt" });
                write.Invoke(store, new object[] { "DropPath", @"C:\Drop" });
                write.Invoke(store, new object[] { "CopiedPath", @"C:\b.txt|C:\c.txt" });

                Activator.CreateInstance(Writer, file); // a new writer on an existing store keeps it
                XElement paths = XDocument.Load(file).Element("Paths");
                Assert.Equal(2, paths.Elements().Count());
                Assert.Equal(@"C:\b.txt|C:\c.txt", paths.Element("CopiedPath").Value);
                Assert.Equal(@"C:\Drop", paths.Element("DropPath").Value);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
