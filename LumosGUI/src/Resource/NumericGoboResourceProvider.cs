/*
 * Serves image resources whose names encode a gobo number and rotation, drawing each as a 32x32
 * PNG on request rather than reading stored data; loadResource checks the name with existsResource
 * before splitting it.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.Resource
{
    sealed class NumericGoboResourceProvider : IResourceProvider
    {
	    /// <summary>
	    /// Matches the prefix, a dot, a non-negative number, a dot, then a non-negative rotation or
	    /// -1.
	    /// </summary>
	    private static readonly Regex NUMERIC_GOBO_REGEX = new Regex("^" + org.symefen.lumos.Kernel.PropertyType.Gobo.NUMERIC_GOBO_ICON_PREFIX + @"\.[0-9]+\.([0-9]+|\-1)$");
        public string Name => typeof(NumericGoboResourceProvider).Name;

        public bool existsResource(EResourceDataType type, string name)
        {
            return type == EResourceDataType.IMAGE && NUMERIC_GOBO_REGEX.IsMatch(name);
        }

        public ReadOnlyCollection<LumosDataMetadata> allResources(EResourceDataType type)
        {
            // Lists nothing; names are recognised only by pattern.
            return null;
        }

        public byte[] loadResource(EResourceDataType type, string name)
        {
            if (existsResource(type, name))
            {
                var vals = name.Split('.');
                var num = Convert.ToInt32(vals[1]);
                // For a name ending ".5.-1", num is 5 and rot becomes 0 below.
                var rot = Convert.ToInt32(vals[2]);
                if (rot == -1)
                    rot = 0;

                using (var ms = new MemoryStream())
                {
                    using (var bmp = GoboTools.Number2Gobo(num, rot, 32, 32))
                        bmp.Save(ms, ImageFormat.Png);
                    // The PNG bytes are already in the stream, so reading them after the bitmap is
                    // disposed works.
                    return ms.ToArray();
                }
            }
            // Non-image types and names not matching the pattern yield null.
            return null;
        }
    }
}
