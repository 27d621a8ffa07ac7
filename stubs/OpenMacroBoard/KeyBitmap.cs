// Stand-in for the OpenMacroBoard SDK's key image: width, height and 24 bpp pixel data (B, G, R per pixel, rows top down),
// read by board drivers through IKeyBitmapDataAccess.
namespace OpenMacroBoard.SDK
{
    public interface IKeyBitmapDataAccess
    {
        bool IsNull { get; }
        int DataLength { get; }
        void CopyData(byte[] targetArray, int startIndex);
    }

    public class KeyBitmap : IKeyBitmapDataAccess
    {
        private readonly byte[] data;

        public KeyBitmap(int width, int height, byte[] bgr24Data)
        {
            Width = width;
            Height = height;
            data = bgr24Data;
        }

        public int Width { get; }
        public int Height { get; }

        bool IKeyBitmapDataAccess.IsNull => data == null;
        int IKeyBitmapDataAccess.DataLength => data == null ? 0 : data.Length;
        void IKeyBitmapDataAccess.CopyData(byte[] targetArray, int startIndex) => data.CopyTo(targetArray, startIndex);
    }
}
