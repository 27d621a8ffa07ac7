/*
 * Gives named resources from an assembly's embedded resource bundle as bytes, and filters file
 * names by extension. A requested name is matched against the configured key suffixes, the suffix
 * is removed, and the bundle is asked for the remaining name. Whatever is found is then turned
 * into bytes by its type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;

namespace org.symefen.lumos.Kernel.Resource.Provider
{
    /// <summary>
    /// Embedded resources (a .resources bundle of an assembly) given by name. With key suffixes (e.g. "_16"),
    /// a request "name_16" is answered with the bundle's "name"; a bundle with the suffix "" also answers plain names.
    /// </summary>
    public class ResourceBundleBag
    {
        private readonly ResourceManager resources;
        private readonly string[] suffixes;

        public ResourceBundleBag(string resBaseName, Assembly assembly, params string[] suffixes)
        {
            resources = new ResourceManager(resBaseName, assembly);
            // With no suffixes given, a single empty suffix is used so that plain names are looked
            // up unchanged.
            this.suffixes = suffixes == null || suffixes.Length == 0 ? new[] { string.Empty } : suffixes;
        }

        private object Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // The longest suffix is tried first: with suffixes "_16" and "", a request for "a_16"
            // asks for "a" first and then for "a_16". The empty suffix matches every name.
            foreach (string suffix in suffixes.OrderByDescending(c => c.Length))
            {
                if (!name.EndsWith(suffix, StringComparison.Ordinal))
                    continue;
                try
                {
                    object o = resources.GetObject(name.Substring(0, name.Length - suffix.Length));
                    if (o != null)
                        return o;
                }
                catch (MissingManifestResourceException)
                {
                    // Raised when the bundle itself cannot be found; the search stops with null
                    // instead of trying the remaining suffixes.
                    return null;
                }
            }
            return null;
        }

        public bool Contains(string name)
        {
            return Find(name) != null;
        }

        /// <summary>The resource as bytes (images as PNG, texts as UTF-8), or null.</summary>
        public byte[] GetData(string name)
        {
            object o = Find(name);
            if (o == null) return null;
            if (o is byte[] b) return b;
            if (o is string s) return Encoding.UTF8.GetBytes(s);
            if (o is Stream st)
                using (var ms = new MemoryStream())
                {
                    st.CopyTo(ms);
                    return ms.ToArray();
                }
            // An icon is first turned into a bitmap so that it falls into the image case below and
            // is returned as PNG.
            if (o is Icon icon)
                o = icon.ToBitmap();
            if (o is Image img)
                using (var ms = new MemoryStream())
                {
                    img.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            // Objects of any other type give null, so Contains can be true while GetData returns
            // null.
            return null;
        }
    }

    /// <summary>The file extensions of resource files that are listed.</summary>
    public class ResourceExtensionFilter
    {
        private readonly HashSet<string> extensions;

        public ResourceExtensionFilter(IEnumerable<string> extensions)
        {
            // Extensions are compared ignoring case, so ".PNG" matches ".png".
            this.extensions = new HashSet<string>(extensions, StringComparer.OrdinalIgnoreCase);
        }

        public static ResourceExtensionFilter CreateDefault()
        {
            return new ResourceExtensionFilter(new[] { ".xml", ".png", ".jpg", ".bmp", ".gif", ".ico", ".wav", ".mp3", ".log", ".txt", ".zip" });
        }

        public bool Matches(string fileName)
        {
            // GetExtension includes the dot, so "a.xml" gives ".xml"; a name without an extension,
            // or a null name, gives "" and matches nothing.
            return extensions.Contains(Path.GetExtension(fileName ?? string.Empty));
        }
    }
}
