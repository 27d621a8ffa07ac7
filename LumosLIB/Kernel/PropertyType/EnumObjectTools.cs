namespace org.symefen.lumos.Kernel.PropertyType
{
    public static class EnumObjectTools
    {
        /// <summary>
        /// The entry of a wheel or list as a gobo; with <paramref name="prependToID"/> the caption
        /// starts with the entry's ID, so equal names stay apart.
        /// </summary>
        public static Gobo ToGobo(this IEnumObject o, bool prependToID = false)
        {
            if (o == null) return null;
            var name = o.ToString();
            return new Gobo
            {
                ID = o.ID,
                GoboName = o.ImageFile,
                ImageFile = o.ImageFile,
                Caption = prependToID && name != o.ID ? o.ID + " " + name : name
            };
        }
    }
}
