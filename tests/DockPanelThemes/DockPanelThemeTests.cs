using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace Lumos.Tests.DockPanelThemes
{
    public class DockPanelThemeTests
    {
        private class Content : DockContent
        {
            public Content(string name)
            {
                Text = name;
                Controls.Add(new TextBox { Multiline = true, Dock = DockStyle.Fill });
            }

            protected override string GetPersistString()
            {
                return Text;
            }
        }

        // The GUI's default theme lets a DockPanel dock, float and auto-hide windows, and the layout
        // saved as XML comes back the same.
        [Fact]
        public void VS2005ThemeDocksFloatsAutoHidesAndRestoresLayout()
        {
            using (var form = new Form { Size = new Size(800, 600) })
            {
                var panel = new DockPanel { Dock = DockStyle.Fill, Theme = new VS2005Theme(), DocumentStyle = DocumentStyle.DockingWindow };
                form.Controls.Add(panel);
                form.Show();
                var tool = new Content("tool");
                var doc = new Content("doc");
                tool.Show(panel, DockState.DockLeft);
                doc.Show(panel, DockState.Document);
                Application.DoEvents();
                Assert.True(tool.Visible && doc.Visible);
                Assert.Equal(DockState.DockLeft, tool.DockState);
                Assert.Equal(DockState.Document, doc.DockState);

                doc.DockState = DockState.Float;
                Application.DoEvents();
                Assert.Single(panel.FloatWindows);
                Assert.True(panel.FloatWindows[0].Visible);

                tool.DockState = DockState.DockLeftAutoHide;
                panel.ActiveAutoHideContent = tool;
                Application.DoEvents();
                Assert.True(tool.Visible);
                Assert.True(tool.Width > 50 && tool.Height > 50, "the auto-hide window slides out at full size: " + tool.Bounds);

                byte[] xml;
                using (var ms = new MemoryStream())
                {
                    panel.SaveAsXml(ms, Encoding.Unicode, true);
                    xml = ms.ToArray();
                }
                tool.DockPanel = null;
                doc.DockPanel = null;
                var loaded = new Dictionary<string, Content>();
                using (var ms = new MemoryStream(xml))
                    panel.LoadFromXml(ms, s => loaded[s] = new Content(s));
                Application.DoEvents();
                Assert.Equal(DockState.DockLeftAutoHide, loaded["tool"].DockState);
                Assert.Equal(DockState.Float, loaded["doc"].DockState);
                tool.Dispose();
                doc.Dispose();
            }
        }
    }
}
