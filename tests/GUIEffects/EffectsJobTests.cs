/*
 * xUnit tests that do effect jobs through EffectsDriver against a GUI running with a kernel, then
 * check the result in the kernel (EffectVectors, ProgrammerCurve) or in the GUI's lists, grids and
 * visualizer curve. One Host per class holds the running GUI and its driver, so every test shares
 * that state and begins by creating a new project. Expected values are compared with a tolerance
 * of 1e-3.
 */
using System;
using System.IO;
using System.Threading;
using Lumos.Tests.GUIProject;
using Xunit;

namespace Lumos.Tests.GUIEffects
{
    /// <summary>
    /// xUnit runs the test classes of one named collection one after another, never in parallel.
    /// </summary>
    [Collection("KernelStandIn")]
    public class EffectsJobTests : IClassFixture<EffectsJobTests.Host>
    {
        /// <summary>
        /// Built once by xUnit for the whole class through IClassFixture and disposed after its
        /// last test, which disposes the GUI-with-kernel run.
        /// </summary>
        public sealed class Host : IDisposable
        {
            public readonly GuiWithKernel Run = new GuiWithKernel();
            public readonly EffectsDriver Effects;
            public Host() { Effects = Run.Driver<EffectsDriver>(); }
            public void Dispose() { Run.Dispose(); }
        }

        private readonly GuiWithKernel run;
        private readonly EffectsDriver fx;
        private GuiDriver Gui => run.Gui;

        public EffectsJobTests(Host host)
        {
            run = host.Run;
            fx = host.Effects;
        }

        /// <summary>
        /// Because the fixture is shared, this gives each test an empty project and fails the test
        /// at once if that does not succeed.
        /// </summary>
        private void NewProject()
        {
            Assert.True(Gui.NewProject());
        }

        [Fact]
        public void EffectIsAppliedToThePropertyOfTheSelectedGroup()
        {
            NewProject();
            string dimmer = fx.SelectDimmer();
            Assert.Equal(new[] { "Effect: Rectangle, Sine", "Saved: " }, fx.ShowAttachables());
            fx.ApplyToProperty("Effect", "Sine", "Dimmer");
            Assert.Equal(new[] { dimmer }, fx.EffectVectors("Dimmer"));
        }

        [Fact]
        public void EffectDroppedOnAPropertyInDeviceControlIsAttachedToIt()
        {
            NewProject();
            string dimmer = fx.SelectDimmer();
            fx.ShowAttachables();
            // Opens Device control's Properties tab and waits for the dimmer's row, so that the
            // row exists as a drop target before the drag.
            Assert.True(fx.ShowEffectsTab("Dimmer=0", "tpProperties", "detailPropertyGrid"));
            fx.DropOnDeviceControl("Sine", "Dimmer");
            Assert.Equal(new[] { dimmer }, fx.EffectVectors("Dimmer"));
        }

        [Fact]
        public void EffectOfAProgrammerValueIsListedInDeviceControlsEffectsTabAndItsParameterEdited()
        {
            NewProject();
            fx.SelectDimmer();
            // Device control shows the dimmer before the effect comes
            Assert.True(fx.ShowEffectsTab("Dimmer=0", "tpProperties", "detailPropertyGrid"));
            fx.ShowAttachables();
            fx.ApplyToProperty("Effect", "Sine", "Dimmer");
            Assert.True(fx.ShowEffectsTab("Amplitude=1"), string.Join("|", fx.EffectTabRows()));
            Assert.Contains("Sine=", fx.EffectTabRows());
            Assert.Contains("Speed=1", fx.EffectTabRows());
            Assert.True(fx.SetInEffectsTab("Amplitude", 0.5));
            // Sine at the default amplitude spans 0 to 1 in the visualizer; at amplitude 0.5 the
            // programmer's curve is expected to span 0.25 to 0.75.
            Assert.Equal(new[] { 0.25, 0.75 }, fx.ProgrammerCurve("Dimmer"), new Rounded());
            // Delete on the effect's row takes it out of the programmer
            Assert.DoesNotContain("Sine=", fx.DeleteInEffectsTab("Sine"));
            // Once the effect is deleted, the kernel returns null here, not an empty array.
            Assert.Null(fx.EffectVectors("Dimmer"));
        }

        [Fact]
        public void PresetsAreSavedRenamedEditedAndDeletedAndKeptInTheProject()
        {
            NewProject();
            fx.ShowAttachables();
            fx.DropOnSaved("Sine", 2, 0.5);
            Assert.True(fx.WaitForTabs("Effect: Rectangle, Sine", "Saved: Sine"), string.Join("|", fx.Tabs()));
            fx.RenameSaved("Sine", "Soft sine");
            Assert.True(fx.WaitForTabs("Effect: Rectangle, Sine", "Saved: Soft sine"), string.Join("|", fx.Tabs()));
            Assert.True(fx.EditSaved("Soft sine", "Amplitude", 0.25));
            // the edit reaches the kernel after the dialog has closed
            double[] curve = fx.Visualize("SavedAttachable", "Soft sine");
            // Polls up to 50 times, sleeping 200 ms after each retry (about 10 s), until the
            // minimum reaches 0.375, i.e. amplitude 0.25 around 0.5.
            for (int i = 0; i < 50 && Math.Abs(curve[0] - 0.375) > 1e-3; i++, Thread.Sleep(200))
                curve = fx.Visualize("SavedAttachable", "Soft sine");
            Assert.Equal(new[] { 0.375, 0.625, 1000 }, new[] { curve[0], curve[1], curve[2] }, new Rounded());

            // Saving, clearing to a new project (Saved tab empty) and loading again shows that the
            // renamed preset is stored in the project file.
            string zip = Path.Combine(run.Profile, "effects.zip");
            Assert.True(Gui.SaveProjectAs(zip));
            NewProject();
            Assert.Equal(new[] { "Effect: Rectangle, Sine", "Saved: " }, fx.ShowAttachables());
            Assert.True(Gui.LoadProject(zip));
            fx.ShowAttachables();
            Assert.True(fx.WaitForTabs("Effect: Rectangle, Sine", "Saved: Soft sine"), string.Join("|", fx.Tabs()));

            fx.DeleteSaved("Soft sine");
            Assert.True(fx.WaitForTabs("Effect: Rectangle, Sine", "Saved: "), string.Join("|", fx.Tabs()));
        }

        [Fact]
        public void VisualizerDrawsTheCurveOfTheEffect()
        {
            NewProject();
            double[] sine = fx.Visualize("Attachable", "Sine");
            Assert.Equal(new[] { 0d, 1d, 1000 }, new[] { sine[0], sine[1], sine[2] }, new Rounded());
            // More than two distinct values tells the sine apart from the rectangle, whose curve
            // has exactly two.
            Assert.True(sine[3] > 2);
            Assert.Equal(new[] { 0d, 1d, 1000, 2 }, fx.Visualize("Attachable", "Rectangle"), new Rounded());
        }

        /// <summary>
        /// Treats doubles within 1e-3 as equal; the constant hash keeps values that are equal under
        /// this tolerance from getting different hashes.
        /// </summary>
        private sealed class Rounded : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-3; }
            public int GetHashCode(double d) { return 0; }
        }
    }
}
