/*
 * Checks three things: a rename through the explorer interface reaches a node's own DisplayName, a
 * fanned value parses its text while keeping the original strings, and the HSV converter gets hue,
 * saturation and value of pure colours right and back again.
 */
using System.Drawing;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using Xunit;

namespace Lumos.Tests.SharedLibrary
{
    public class ExplorerAndValueTests
    {
        /// <summary>
        /// A node whose DisplayName is backed by the public Name field, so the test can see where a
        /// rename lands.
        /// </summary>
        private sealed class NamedNode : AbstractExplorerNode
        {
            public string Name = "first";

            public NamedNode() : base("key") { }

            public override string DisplayName
            {
                get { return Name; }
                set { Name = value; }
            }
        }

        [Fact]
        public void RenamingThroughTheExplorerReachesTheNodesOwnName()
        {
            // Setting the name through IProjectExplorerNode rather than the class shows that the
            // interface reaches the override.
            var node = new NamedNode();
            ((IProjectExplorerNode)node).DisplayName = "renamed";
            Assert.Equal("renamed", node.Name);

            var dir = new DirectoryNode("d1", "Folder");
            ((IProjectExplorerNode)dir).DisplayName = "Other";
            Assert.Equal("Other", dir.DisplayName);
        }

        [Fact]
        public void FannedValueGivesTypedValuesAndKeepsItsText()
        {
            // Text values joined by operator "->" are parsed into doubles.
            var v = new NumericFannedValue("->", new object[] { "10", "20.5" });
            Assert.True(v.isValid);
            Assert.Equal(new[] { 10d, 20.5d }, v.Values);
            // The container interface still yields the original strings, and ToString joins them
            // with the operator.
            Assert.Equal(new object[] { "10", "20.5" }, ((IFannedValueContainer)v).Values);
            Assert.Equal("10->20.5", v.ToString());
        }

        [Fact]
        public void ColourToHsvAndBack()
        {
            HSV red = HSVConverter.ColortoHSV(Color.FromArgb(255, 0, 0));
            HSV blue = HSVConverter.ColortoHSV(Color.FromArgb(0, 0, 255));
            HSV grey = HSVConverter.ColortoHSV(Color.FromArgb(128, 128, 128));
            Assert.Equal(0d, red.H);
            Assert.Equal(240d, blue.H, 6);
            Assert.Equal(1d, blue.S);
            Assert.Equal(0d, grey.S);
            // Grey's V is 128/255, about 0.502. HSVtoRGB returns channels in the 0..1 range.
            Assert.Equal(128 / 255d, grey.V, 6);
            RGB back = HSVConverter.HSVtoRGB(blue.H, blue.S, blue.V);
            Assert.Equal(1d, back.B, 6);
            Assert.Equal(0d, back.R, 6);
        }
    }
}
