using System;
using System.IO;
using System.Linq;
using System.Threading;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUIInput
{
    /// <summary>The Input Assignment jobs through the window's own handlers against the kernel stand-in's banks and connection sets.</summary>
    [Collection("KernelStandIn")]
    public class InputJobTests : IClassFixture<InputJobTests.Host>
    {
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public readonly InputDriver Driver;
            public Host()
            {
                Driver = Run.Driver<InputDriver>();
                Driver.Open();
            }
            public void Dispose() { Run.Dispose(); }
        }

        private readonly GuiWithKernel run;
        private readonly InputDriver d;

        public InputJobTests(Host host)
        {
            run = host.Run;
            d = host.Driver;
            Assert.True(d.NewProject());
        }

        [Fact]
        public void J4_BanksAreAddedAsTabsAndDeletedAfterTheQuestion()
        {
            d.Do("tsmiAddBank_Click");
            d.Do("tsmiAddBank_Click");
            Assert.Equal(new[] { "Bank 1", "Bank 2" }, d.WaitTabs(2));
            d.SelectTab(1);
            d.Do("tsmiDeleteBank_Click", true);
            Assert.Equal(new[] { "Bank 1" }, d.WaitTabs(1));
            // The last bank is never deleted.
            d.Do("tsmiDeleteBank_Click", true);
            Assert.Equal(new[] { "Bank 1" }, d.Tabs());
        }

        [Fact]
        public void J3_ConnectionSetsAreAddedClonedAndDeletedAndSurviveSaveAndLoad()
        {
            d.Do("tsmiAddBank_Click");
            d.WaitTabs(1);
            d.SelectTab(0);
            d.Do("tsmiAddEmptyConnectionset_Click");
            Assert.Equal(1, d.WaitRows(1));
            d.SelectAllRows();
            d.Do("cloneToolStripMenuItem_Click");
            Assert.Equal(2, d.WaitRows(2));

            string zip = Path.Combine(run.Profile, Guid.NewGuid().ToString("N") + ".zip");
            Assert.True(run.Gui.SaveProjectAs(zip), d.Forms());
            Assert.True(d.NewProject());
            Assert.Empty(d.WaitTabs(0));
            Assert.True(run.Gui.LoadProject(zip));
            run.Gui.Idle();
            Assert.Equal(new[] { "Bank 1" }, d.WaitTabs(1));
            d.SelectTab(0);
            Assert.Equal(2, d.WaitRows(2));

            d.SelectAllRows();
            d.Do("tsmiDeleteConnectionset_Click");
            Assert.Equal(0, d.WaitRows(0));
        }
    }
}
