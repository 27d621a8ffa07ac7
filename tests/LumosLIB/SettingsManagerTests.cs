/*
 * Tests the settings manager through a subclass that gives every settings type one in-memory
 * store, so values written by setSetting can be read back from that store directly. After a
 * setting is registered, its first read yields "Ask", "Maybe" is rejected and "Yes" is accepted.
 * The change event fires only for the accepted write. Lookups of an unregistered key then throw,
 * return null or return a given fallback.
 */
using System.Collections.Generic;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Settings;
using Xunit;

namespace Lumos.Tests.SharedLibrary
{
    public class SettingsManagerTests
    {
        private sealed class TestSettingsManager : AbstractSettingsManager
        {
            public readonly LumosResource Store = new LumosResource("Settings.xml", new ManagedTreeItem("Settings"));
            /// <summary>
            /// Every ESettingsType maps to the same Store, so the persisted value can be checked on
            /// ManagedData without knowing which type was used.
            /// </summary>
            protected override LumosResource getLumosResource(ESettingsType type) => Store;
        }

        [Fact]
        public void RegisteredSettingKeepsItsDefaultItsAllowedValuesAndReportsChanges()
        {
            var sm = new TestSettingsManager();
            var changes = new List<string>();
            sm.SettingChanged += (s, e) => changes.Add(e.SettingsPath + "=" + e.NewValue);
            sm.registerSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:General", "Save Project on Close", "WM.SAVE",
                "", SettingsConst.PYesNoAsk_E), SettingsConst.WINDOW_MANAGER_SAVE_PROJECT);

            Assert.Equal("Ask", sm.getSetting<string>(ESettingsType.APPLICATION, "WM.SAVE"));
            // The rejected write returns false and raises no event, which is why the change list
            // ends up with exactly one entry.
            Assert.False(sm.setSetting(ESettingsType.APPLICATION, "WM.SAVE", "Maybe"));
            Assert.True(sm.setSetting(ESettingsType.APPLICATION, "WM.SAVE", "Yes"));
            Assert.Equal("Yes", sm.getSetting<string>(ESettingsType.APPLICATION, "WM.SAVE"));
            Assert.Equal(new[] { "WM.SAVE=Yes" }, changes);
            Assert.Equal("Yes", sm.Store.ManagedData.getValue<string>("WM.SAVE"));

            Assert.Throws<NotRegisteredException>(() => sm.getSetting<string>(ESettingsType.APPLICATION, "NOT.THERE"));
            // With the third argument false, the missing key yields null instead of
            // NotRegisteredException.
            Assert.Null(sm.getSetting<string>(ESettingsType.APPLICATION, "NOT.THERE", false));
            // The supplied fallback 5 comes back for an unregistered key.
            Assert.Equal(5, sm.getUnregisteredSetting(ESettingsType.APPLICATION, "RUN.X", 5));
        }
    }
}
