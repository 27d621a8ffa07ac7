using System;
using System.Drawing;

namespace Lumos.GUI.Themes
{
    /// <summary>
    /// A theme's property-grid draw manager that draws its own plus/minus glyph; LumosPropertyGrid asks it where the
    /// glyph is so that a click on it expands or collapses the property.
    /// </summary>
    public interface IGUIThemePropertyGridDrawManager
    {
        /// <summary>Bounds of the plus/minus glyph in the item rectangle, or null where the theme draws none.</summary>
        Rectangle? GetPlusMinusBounds(Rectangle itemRect, int depth, Type type);
    }
}
