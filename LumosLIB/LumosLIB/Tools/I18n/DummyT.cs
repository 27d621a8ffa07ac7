namespace LumosLIB.Tools.I18n
{
    /// <summary>
    /// Marks a text as translatable without translating it now (e.g. a name kept in a constant and translated where it is shown).
    /// </summary>
    public static class DummyT
    {
        public static string _(string text)
        {
            return text;
        }
    }
}
