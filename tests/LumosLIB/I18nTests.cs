/*
 * Tests the static translation catalog T, both with and without a .po file on disk. Because T
 * holds global state, each test calls InitializeCatalog first. Dispose then resets T to English
 * with no folder and removes the temporary folder.
 */
using System;
using System.Globalization;
using System.IO;
using LumosLIB.Tools.I18n;
using Xunit;

namespace Lumos.Tests.SharedLibrary
{
    public class I18nTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own unique folder. The first
        /// test never creates it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lumoslib-i18n-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Resets the static catalog so the German catalog cannot leak into other tests.
            T.InitializeCatalog(CultureInfo.GetCultureInfo("en"), null);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        [Fact]
        public void TextWithoutTranslationComesBackFormatted()
        {
            T.InitializeCatalog(CultureInfo.GetCultureInfo("en"), dir);
            // With no catalog: _ only formats the id, _p ignores the context, and _n picks the
            // plural form for a count of 2 and fills in 2.
            Assert.Equal("Unable to load Softdesk: Main", T._("Unable to load Softdesk: {0}", "Main"));
            Assert.Equal("Add Interface", T._p("DMXInterfaceForm.tsbAdd.Text", "Add Interface"));
            Assert.Equal("2 Banks", T._n("{0} Bank", "{0} Banks", 2, 2));
            // a text whose braces do not match its arguments comes back unformatted
            Assert.Equal("Value {x}", T._("Value {x}", 1));
        }

        [Fact]
        public void CatalogOfTheChosenLanguageTranslatesWithAndWithoutContext()
        {
            Directory.CreateDirectory(Path.Combine(dir, T.CATALOG_FOLDER));
            // A minimal German catalog: a header entry, a msgstr continued on a second quoted
            // line, a context entry and an empty msgstr.
            File.WriteAllLines(Path.Combine(dir, T.CATALOG_FOLDER, "de.po"), new[]
            {
                "# German",
                "msgid \"\"",
                "msgstr \"Content-Type: text/plain; charset=UTF-8\\n\"",
                "",
                "msgid \"Unable to load Softdesk: {0}\"",
                "msgstr \"Softdesk {0} kann nicht geladen \"",
                "\"werden\"",
                "",
                "msgctxt \"DMXInterfaceForm.tsbAdd.Text\"",
                "msgid \"Add Interface\"",
                "msgstr \"Interface hinzuf\u00fcgen\"",
                "",
                "msgid \"Untranslated\"",
                "msgstr \"\"",
            });
            // The culture de-DE selects the de catalog.
            T.InitializeCatalog(CultureInfo.GetCultureInfo("de-DE"), dir);

            // The two quoted parts are joined first, and then {0} is filled in.
            Assert.Equal("Softdesk Main kann nicht geladen werden", T._("Unable to load Softdesk: {0}", "Main"));
            Assert.Equal("Interface hinzuf\u00fcgen", T._p("DMXInterfaceForm.tsbAdd.Text", "Add Interface"));
            Assert.Equal("Add Interface", T._p("Other.Context", "Add Interface") == "Add Interface" ? "Add Interface" : "?");
            // An empty msgstr falls back to the id.
            Assert.Equal("Untranslated", T._("Untranslated"));
            Assert.Contains("de", T.AvailableLanguages);
            Assert.Contains(T.DefaultLanguage, T.AvailableLanguages);
        }
    }
}
