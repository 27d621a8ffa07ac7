using Lumos.GUI.Resource.FileExtension;
using org.symefen.lumos.Kernel.Resource;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Lumos.GUI.Resource.FileExtension
{
    /// <summary>
    /// Supplies file-type icons as PNG bytes. A resource name is a small or large icon prefix
    /// followed by a file extension, with or without its leading dot.
    /// </summary>
    sealed class FileExtensionResourceProvider : IResourceProvider
    {
        #region Fields

        private readonly IconExtractor extractor = new IconExtractor();
        #endregion
        #region Properties

        public string Name
        {
            get { return typeof(FileExtensionResourceProvider).Name; }
        }
        #endregion

        /// <summary>
        /// Only the prefix is checked, so a true result does not guarantee that loadResource
        /// returns data. A null name throws.
        /// </summary>
        public bool existsResource(EResourceDataType type, string name)
        {
            return type == EResourceDataType.ICON &&
                (name.StartsWith(AbstractResourceManager.FILE_EXTENSION_ICON_PREFIX_SMALL)
                || name.StartsWith(AbstractResourceManager.FILE_EXTENSION_ICON_PREFIX_LARGE));
        }

        public ReadOnlyCollection<org.symefen.lumos.Kernel.Resource.LumosDataMetadata> allResources(EResourceDataType type)
        {
            // Returns null rather than an empty collection, because these icons cannot be listed.
            // Callers must handle null.
            return null;
        }

        public byte[] loadResource(EResourceDataType type, string name)
        {
            if (type == EResourceDataType.ICON)
            {
                bool iconLarge = name.StartsWith(AbstractResourceManager.FILE_EXTENSION_ICON_PREFIX_LARGE);
                // The large prefix is tested first, and the small prefix only when it fails. A
                // name with neither prefix, or any type other than Icon, returns null.
                bool iconSmall = (!iconLarge && name.StartsWith(AbstractResourceManager.FILE_EXTENSION_ICON_PREFIX_SMALL));

                if (iconLarge)
                    name = name.Remove(0, AbstractResourceManager.FILE_EXTENSION_ICON_PREFIX_LARGE.Length);
                else if (iconSmall)
                    name = name.Remove(0, AbstractResourceManager.FILE_EXTENSION_ICON_PREFIX_SMALL.Length);

                if (iconLarge || iconSmall)
                {
                    // Normalises to a leading dot. For example, the large prefix followed by "txt"
                    // asks the shell for "*.txt".
                    if (!name.StartsWith("."))
                        name = "." + name;

                    // The extractor passes SHGFI_USEFILEATTRIBUTES, so no file with this name has
                    // to exist. The shell answers from the extension alone.
                    using (Bitmap bmp = extractor.Extract("*" + name,
                        iconLarge ? IconExtractor.EExtensionIconSize.Large : IconExtractor.EExtensionIconSize.Small))
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            // If the icon cannot be converted, the bitmap is null and the method
                            // falls through to return null.
                            if (bmp != null)
                            {
                                bmp.Save(stream, ImageFormat.Png);
                                return stream.ToArray();
                            }
                        }
                    }
                }
            }
            return null;
        }

    }

    /// <summary>Provides static functions for retrieving a shell icon for a specified file type.
    /// 
    /// </summary>
    public sealed class IconExtractor
    {

        #region SHGetFileInfo Constants

        private const uint SHGFI_ICON = 0x000000100;     // get icon
        private const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
        private const uint SHGFI_SMALLICON = 0x000000001;     // get small icon
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010; // use passed dwFileAttribute
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        #endregion

        #region P/Invoke

        /// <summary>Retrieves information about an object in the file system, such as a file, folder, directory, or drive root.
        /// </summary>
        /// <param name="pszPath">A pointer to a null-terminated string of maximum length MAX_PATH that contains the path 
        /// and file name. Both absolute and relative paths are valid. 
        /// </param>
        /// <param name="dwFileAttributes">A combination of one or more file attribute flags (FILE_ATTRIBUTE_ values as defined in WinNT.h). 
        /// If uFlags does not include the SHGFI_USEFILEATTRIBUTES flag, this parameter is ignored.
        /// </param>
        /// <param name="psfi">Pointer to a SHFILEINFO structure to receive the file information.</param>
        /// <param name="cbSizeFileInfo">The size, in bytes, of the SHFILEINFO structure pointed to by the psfi parameter.</param>
        /// <param name="uFlags">The flags that specify the file information to retrieve. </param>
        /// <returns>Returns a value whose meaning depends on the uFlags parameter.</returns>
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        #endregion

        /// <summary>
        /// Gets a clone of the associated icon specified in the path of the file (via the strFile parameter).  
        ///     Note that the large size is 32x32 and the small size is 16x16.
        /// </summary>
        /// <param name="file">Name of file to retrieve the associated icon for. Can just be the extension (ex: .txt)</param>
        /// <param name="size">The size of the icon to retrieve</param>
        /// <returns>The extracted icon as a System.Drawing.Bitmap object.</returns>
        public Bitmap Extract(string file, EExtensionIconSize size = EExtensionIconSize.Large)
        {
            // The return value of SHGetFileInfo is stored but not used for the result.
            IntPtr hIcon;
            SHFILEINFO shinfo = new SHFILEINFO();

            //Use this to get the large Icon
            if (size == EExtensionIconSize.Large)
                hIcon = SHGetFileInfo(file, FILE_ATTRIBUTE_NORMAL, ref shinfo, (uint)System.Runtime.InteropServices.Marshal.SizeOf(shinfo), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_LARGEICON);
            else
            {
                //Use this to get the small Icon
                hIcon = SHGetFileInfo(file, FILE_ATTRIBUTE_NORMAL, ref shinfo, (uint)System.Runtime.InteropServices.Marshal.SizeOf(shinfo), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_SMALLICON);
            }

            // The icon is returned in the hIcon member of the shinfo struct
            try
            {
                // Any exception from the conversion gives null instead of propagating.
                return Bitmap.FromHicon(shinfo.hIcon);
            }
            catch { return null; }
            finally
            {
                if (shinfo.hIcon != IntPtr.Zero)
                    DestroyIcon(shinfo.hIcon);
            }
        }

        /// <summary>
        /// The field order and the fixed buffer lengths of 260 and 80 characters must match the
        /// native SHFILEINFO layout. Marshal.SizeOf of this struct is passed as cbSizeFileInfo.
        /// </summary>
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        public enum EExtensionIconSize
        {
            Small,
            Large
        }
    }
}
