/*
 * Describes one GUI-side facade parameter. Its internal name is prefixed with the category ID,
 * while DisplayName keeps the plain name. Example: categoryID "Layout" and name "Size" give the
 * name "Layout/Size", and a null categoryID gives "Size".
 */
using System;
using LumosLIB.Kernel;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Facade
{
    [Serializable]
    public class FacadeParameter : GenericParameter
    {
        public static readonly string PARA_DEVICE_DISPLAY_TYPE = DummyT._("Display Type");
        public static readonly string PARA_POSITION = DummyT._("Position");
        public static readonly string PARA_SIZE = DummyT._("Size");

        public readonly string CategoryID;

        public FacadeParameter(String name, String category, String categoryID, Type paraType)
            : this(name, category, categoryID, paraType, EGenericParameterOptions.Default) { }

        public FacadeParameter(String name, String category, String categoryID, Type paraType, EGenericParameterOptions options)
            : this(name, category, categoryID, paraType, options, null) { }

        public FacadeParameter(String name, String category, String categoryID, Type paraType, EGenericParameterOptions options, object[] enumValues)
            : base(ToParameterName(categoryID, name), paraType, options, enumValues)
        {
            DisplayName = name;
            // Without category text there is no category object, though CategoryID is still kept.
            Category = category != null ? new ParameterCategory(categoryID, category) : null;
            CategoryID = categoryID;
        }

        public bool NameMatches(String categoryID, String name)
        {
            return NameMatches(this, categoryID, name);
        }

        public static bool NameMatches(FacadeParameter p, String categoryID, String name)
        {
            // Compares by building the same prefixed name, so both the category ID and the name
            // must match.
            return p.Name.Equals(ToParameterName(categoryID, name));
        }

        public static string ToParameterName(string categoryID, string name)
        {
            // A '/' inside either part is not escaped, so different pairs can build the same name.
            return categoryID != null ? categoryID + '/' + name : name;
        }

        public string FacadeProviderID { get; set; }

        public object DefaultValue { get; set; }
    }
}
