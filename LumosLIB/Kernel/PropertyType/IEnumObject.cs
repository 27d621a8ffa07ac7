/*
 * An enum list entry: its ID, image file and optional image colour.
 */
using System.Drawing;

namespace org.symefen.lumos.Kernel.PropertyType
{
    public interface IEnumObject
    {
        string ID { get; }
        string ImageFile { get; }
        Color? ImageColor { get; }
    }
}
