using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using System.Windows.Forms;

namespace LumosLIB.Tools
{
    public static class ObjectCopier
    {
        /// <summary>A deep copy of a [Serializable] object graph.</summary>
        public static T Clone<T>(T source)
        {
            if (source == null)
                return default(T);
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, source);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }
    }

    public static class GDITools
    {
        /// <summary>The screen's scaling (dots per inch / 96).</summary>
        public static float GetScalingFactor()
        {
            using (var g = Graphics.FromHwnd(System.IntPtr.Zero))
                return g.DpiX / 96f;
        }

        /// <summary>A font size in points as pixels on this screen.</summary>
        public static float PointToPixel(float points)
        {
            using (var g = Graphics.FromHwnd(System.IntPtr.Zero))
                return points * g.DpiY / 72f;
        }
    }
}
