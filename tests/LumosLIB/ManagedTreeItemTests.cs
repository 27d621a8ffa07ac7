/*
 * Round-trips a ManagedTreeItem through its own SaveXml/ReadXml and through XmlSerializer, and
 * checks typed value access. Sample builds one tree covering XML-special text, numbers, an enum, a
 * Color, a byte[], a null value, repeated child names and nesting. AssertSample checks that each
 * of these comes back with its type.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using org.symefen.lumos.Kernel.Resource;
using Xunit;

namespace Lumos.Tests.SharedLibrary
{
    public class ManagedTreeItemTests
    {
        private static ManagedTreeItem Sample()
        {
            var root = new ManagedTreeItem("Settings");
            // Angle brackets, an ampersand and quotes must survive XML escaping.
            root.setValue("Name", "Stage <1> & \"Main\"");
            root.setValue("Count", 42);
            root.setValue("Enabled", true);
            root.setValue("Level", 0.25);
            root.setValue("Type", EErrorType.FILE_CORRUPT);
            root.setValue("Color", Color.FromArgb(10, 20, 30));
            root.setValue("Raw", new byte[] { 1, 2, 255 });
            // A null value is still stored under its key, as hasValue confirms later.
            root.setValue("Missing", null);
            // AddChild returns the child, so it can be filled right away.
            var dev = root.AddChild(new ManagedTreeItem("Device"));
            dev.setValue("ID", "d1");
            // A second child with the same name, whose order after d1 must be kept.
            root.AddChild(new ManagedTreeItem("Device")).setValue("ID", "d2");
            root.AddChild(new ManagedTreeItem("Layout")).AddChild(new ManagedTreeItem("Window")).setValue("Size", new Size(3, 4));
            return root;
        }

        private static void AssertSample(ManagedTreeItem read)
        {
            Assert.Equal("Settings", read.Name);
            Assert.Equal("Stage <1> & \"Main\"", read.getValue<string>("Name"));
            Assert.Equal(42, read.getValue<int>("Count"));
            Assert.True(read.getValue<bool>("Enabled"));
            Assert.Equal(0.25, read.getValue<double>("Level"));
            Assert.Equal(EErrorType.FILE_CORRUPT, read.getValue<EErrorType>("Type"));
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), read.getValue<Color>("Color").ToArgb());
            Assert.Equal(new byte[] { 1, 2, 255 }, read.getValue<byte[]>("Raw"));
            Assert.True(read.hasValue("Missing"));
            Assert.Null(read.getValue<string>("Missing"));
            // GetChildren returns same-named children in insertion order.
            Assert.Equal(new[] { "d1", "d2" }, read.GetChildren("Device").Select(c => c.getValue<string>("ID")));
            Assert.Equal(new Size(3, 4), read.GetChild("Layout").GetChild("Window").getValue<Size>("Size"));
        }

        [Fact]
        public void SavedXmlReadsBackToTheSameTree()
        {
            var ms = new MemoryStream();
            Sample().SaveXml(ms);
            // Rewinds the stream; otherwise ReadXml would start at the end of the written data.
            ms.Position = 0;
            AssertSample(ManagedTreeItem.ReadXml(ms));
        }

        [Fact]
        public void XmlSerializerReadsAndWritesTheSameTree()
        {
            var serializer = new XmlSerializer(typeof(ManagedTreeItem));
            var writer = new StringWriter();
            serializer.Serialize(writer, Sample());
            AssertSample((ManagedTreeItem)serializer.Deserialize(new StringReader(writer.ToString())));
        }

        [Fact]
        public void ValueAccessChecksTypeAndPresence()
        {
            var item = Sample();
            Assert.True(item.hasValue<int>("Count"));
            // hasValue<T> also checks the stored type, and Name holds a string, not an int.
            Assert.False(item.hasValue<int>("Name"));
            Assert.False(item.hasValue<bool>("Nope"));
            // A missing key gives the supplied default instead of throwing.
            Assert.Equal(7, item.getValueOrDefault("Nope", 7));
            Assert.Equal("x", item.getValueOrDefault<string>("Count2", "x"));
            // A missing key throws KeyNotFoundException, while a wrong type throws
            // InvalidCastException.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => item.getValue<string>("Nope"));
            Assert.Throws<InvalidCastException>(() => item.getValue<int>("Name"));
        }
    }
}
