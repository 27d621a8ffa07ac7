using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RenviTix;
using Skybound.VisualTips;
using Xunit;

namespace Lumos.Tests.ThirdParty
{
    public class TipAndTreeTests
    {
        // The GUI's VisualToolTipManager sets a tip on a control and shows it beside a rectangle
        // (ShowToolTip), then hides it (HideToolTip).
        [Fact]
        public void ATipSetOnAControlShowsBesideTheRectangleAndHides()
        {
            using (var form = new Form())
            using (var provider = new VisualTipProvider())
            {
                var button = new Button();
                form.Controls.Add(button);
                var tip = new VisualTip { Title = "Title", Text = "Some text" };
                provider.FooterText = "Press F1 to get more help.";
                provider.SetVisualTip(button, tip);

                provider.ShowTip(tip, new Rectangle(100, 100, 10, 10));
                Assert.True(provider.IsTipDisplayed);
                Assert.Equal("Press F1 to get more help.", tip.FooterText);

                provider.HideTip();
                Assert.False(provider.IsTipDisplayed);
            }
        }

        // The project explorer reads SelNodes/SelNode and cancels adding while its context menu shows.
        [Fact]
        public void TheTreeKeepsSeveralSelectedNodesAndHonoursACancel()
        {
            using (var tree = new MWTreeView())
            {
                var a = tree.Nodes.Add("a");
                var b = tree.Nodes.Add("b");
                var c = tree.Nodes.Add("c");
                bool block = false;
                tree.BeforeSelNodesAdd += (s, e) => e.Cancel = block;

                tree.SelectNode(a, true);
                tree.SelectNode(b, true);
                Assert.Equal(new[] { a, b }, tree.SelNodes.Values.Cast<MWTreeNodeWrapper>().Select(w => w.Node).OrderBy(n => n.Index));
                Assert.Same(b, tree.SelNode);

                block = true;
                Assert.False(tree.SelectNode(c, true));
                Assert.Equal(2, tree.SelNodes.Count);

                tree.DeselectNode(b, true);
                Assert.Same(a, tree.SelNode);
                tree.ClearSelNodes();
                Assert.Equal(0, tree.SelNodes.Count);
                Assert.Null(tree.SelNode);
            }
        }
    }
}
