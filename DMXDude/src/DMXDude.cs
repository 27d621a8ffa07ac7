/*
 * Represents one remote key device as an OpenMacroBoard board, turning board calls into
 * semicolon-separated UTF-8 commands sent through the shared DMXDudeReceiver, and raising key and
 * connection events. The receiver creates each instance, then calls Connected, KeyChange and
 * ResetHeartbeatTimout as packets from the device arrive. Connected starts a one-second timer
 * whose handler sends CMD_ALIVE and then waits up to 5000 ms for an ACK_ALIVE to clear the
 * heartbeat flag; if none comes, Disconnected stops the timer and raises ConnectionStateChanged.
 * Key images are scaled to 72x72 and packed to 16-bit 565 before the receiver splits them into
 * packets.
 */
using OpenMacroBoard.SDK;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;

namespace org.symefen.DMXDude
{
    public class DMXDude : IMacroBoard
    {

        #region Properties
        /// <summary>
        /// Taken from the device's discovery broadcast; the receiver maps it back to the device's
        /// IP address on every send.
        /// </summary>
        public string ID { get; private set; }
        /// <summary>
        /// Built by the receiver from the rectangles in the device's KEY_CFG reply.
        /// </summary>
        public IKeyPositionCollection Keys { get; private set; }

        /// <summary>
        /// Set before ConnectionStateChanged is raised, so handlers already see the new value.
        /// </summary>
        public bool IsConnected { get; private set; }
        #endregion

        #region Events
        public event EventHandler<KeyEventArgs> KeyStateChanged;
        public event EventHandler<ConnectionEventArgs> ConnectionStateChanged;
        #endregion

        #region private attributes
        /// <summary>
        /// Owns the socket and the ID-to-address table; every outgoing command and bitmap goes
        /// through it.
        /// </summary>
        DMXDudeReceiver Receiver;
        /// <summary>
        /// Replaced on every Connected call and stopped by Disconnected.
        /// </summary>
        System.Timers.Timer hbTimer;
        /// <summary>
        /// Written by the waiting loop and by ResetHeartbeatTimout, which runs on a receive task
        /// rather than the timer thread.
        /// </summary>
        bool heartbeat;
        #endregion

        #region Constructor
        internal DMXDude(string id, IKeyPositionCollection keys, DMXDudeReceiver receiver)
        {
            ID = id;
            Keys = keys;
            Receiver = receiver;
        }

        ~DMXDude()
        {
            Dispose();
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {

        }

        /// <summary>
        /// Spins on the calling thread until the flag is cleared by ResetHeartbeatTimout or more
        /// than 5000 ms pass, in which case it reports a disconnect; called from sendHeartbeat, so
        /// it holds a timer thread for up to five seconds.
        /// </summary>
        public void StartHeartbeatTimeout()
        {
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            heartbeat = true;
            while (heartbeat)
            {
                if (stopwatch.ElapsedMilliseconds > 5000)
                {
                    this.Disconnected();
                    heartbeat = false;
                    stopwatch.Stop();
                }
            }
        }

        /// <summary>
        /// Clearing the flag ends a spinning wait without a disconnect.
        /// </summary>
        public void ResetHeartbeatTimout()
        {
            heartbeat = false;
        }


        public void SetBrightness(byte percent)
        {
            // Maps 0-100 to 0-255 with truncation: 100 gives 255, 50 gives 127.5 and so 127, sent
            // as "SET_PARM;BRIGHTNESS;127".
            byte scaledPercent = (byte)(percent * 2.55);
            byte[] data = Encoding.UTF8.GetBytes("SET_PARM;BRIGHTNESS;" + scaledPercent.ToString());
            Receiver.sendCommandToDude(ID, data);
        }

        public void SetKeyBitmap(int keyId, KeyBitmap bitmapData)
        {
            // A bitmap with no data yields null; it is replaced by 72*72*2 = 10368 zero bytes,
            // which is black in 565.
            byte[] scaledArray = GetScaledVersion(bitmapData, 72, 72, System.Drawing.Imaging.PixelFormat.Format16bppRgb565) ?? new byte[72 * 72 * 2];
            Receiver.sendBmpDataToDude(ID, scaledArray, keyId);
        }


        /// <summary>
        /// Scale key bitmap and convert to any System.Drawing.Imaging.PixelFormat
        /// </summary>
        /// <param name="outPixelFormat">Default is BPP24, 16bit 565 BGR = System.Drawing.Imaging.PixelFormat.Format16bppRgb565</param>
        public static byte[] GetScaledVersion(
            KeyBitmap keyBitmap,
            int width,
            int height,
            System.Drawing.Imaging.PixelFormat outPixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb)

        {
            // The raw 24bpp pixel buffer is read through this interface rather than through
            // KeyBitmap itself.
            var access = (IKeyBitmapDataAccess)keyBitmap;

            if (access.IsNull)
            {
                return null;
            }

            var data = new byte[access.DataLength];
            access.CopyData(data, 0);

            // Same size and 24bpp output means the copied buffer is already the result.
            if ((keyBitmap.Width == width) &&
                (keyBitmap.Height == height) &&
                (outPixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                // no conversion or scaling needed, so we can take data as-is
                return data;
            }

            var rect = new Rectangle(0, 0, width, height);

            // libgdiplus (Mono) can neither draw on nor lock a 16bpp 565 bitmap: draw in 24bpp and pack to 565 below
            bool pack565 = outPixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
            // For 565 output the target is a 24bpp bitmap that is packed to two bytes per pixel
            // further down.
            using (var bmp = new Bitmap(width, height, pack565 ? System.Drawing.Imaging.PixelFormat.Format24bppRgb : outPixelFormat))
            {
                // make sure our bitmap is of PixelFormat.Format24bppRgb, so we can blit data into it
                using (var inBmp = new Bitmap(keyBitmap.Width, keyBitmap.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    var bits = inBmp.LockBits(
                        new Rectangle(0, 0, inBmp.Width, inBmp.Height),
                        System.Drawing.Imaging.ImageLockMode.ReadWrite,
                        System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                    try
                    {
                        // The whole buffer goes into Scan0 in one block, so it must already follow
                        // the locked bitmap's row layout.
                        Marshal.Copy(data, 0, bits.Scan0, data.Length);
                    }
                    finally
                    {
                        inBmp.UnlockBits(bits);
                    }

                    using (var gfx = Graphics.FromImage(bmp))
                    {
                        // SourceCopy overwrites target pixels instead of blending with them.
                        gfx.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                        gfx.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        gfx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                        using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                        {
                            // Mirroring the source at its edges keeps the bicubic filter from
                            // pulling in pixels from outside the image along the border.
                            wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                            gfx.DrawImage(inBmp, rect, 0, 0, inBmp.Width, inBmp.Height, GraphicsUnit.Pixel, wrapMode);
                        }
                    }

                    // Locked in the bitmap's real format, which is 24bpp when packing to 565.
                    var outData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);

                    try
                    {
                        // since our input image is always RGB 24
                        // number of bytes per pixel of destinationFormat dictates number of bytes we need to copy
                        byte numBytesPerPixel = 3;
                        // Formats not listed here keep the 24bpp value of 3.
                        switch (outPixelFormat)
                        {
                            case System.Drawing.Imaging.PixelFormat.Format48bppRgb:
                                numBytesPerPixel = 6;
                                break;
                            case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                                numBytesPerPixel = 4;
                                break;
                            case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
                                numBytesPerPixel = 2;
                                break;
                            case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                                numBytesPerPixel = 1;
                                break;
                            default:
                                break;
                        }

                        var outBytes = new byte[width * height * numBytesPerPixel];
                        // Other formats are copied as one block of width*height*bytesPerPixel from
                        // Scan0; 565 is packed pixel by pixel from the 24bpp rows.
                        if (!pack565) Marshal.Copy(outData.Scan0, outBytes, 0, outBytes.Length);
                        else for (int p = 0; p < width * height; p++)
                        {
                            // 24bpp rows are padded to 4 bytes, pixels are B, G, R; 565 is stored as a little-endian ushort
                            IntPtr px = outData.Scan0 + (p / width) * outData.Stride + (p % width) * 3;
                            // Keeps the top 5 bits of red, 6 of green and 5 of blue: pure red
                            // (B=0, G=0, R=255) gives 31<<11 = 0xF800, stored as 0x00 then 0xF8.
                            int c = (Marshal.ReadByte(px, 2) >> 3 << 11) | (Marshal.ReadByte(px, 1) >> 2 << 5) | (Marshal.ReadByte(px) >> 3);
                            outBytes[2 * p] = (byte)c;
                            outBytes[2 * p + 1] = (byte)(c >> 8);
                        }

                        return outBytes;
                    }
                    finally
                    {
                        bmp.UnlockBits(outData);
                    }
                }
            }

        }

        public void ShowLogo()
        {
        }



        #endregion

        #region Private Methods
        /// <summary>
        /// Runs on a timer thread every second while connected: sends the keep-alive, then blocks
        /// until the reply or the timeout.
        /// </summary>
        private void sendHeartbeat(Object source, ElapsedEventArgs e)
        {
            byte[] data = Encoding.UTF8.GetBytes("CMD_ALIVE");
            Receiver.sendCommandToDude(ID, data);
            this.StartHeartbeatTimeout();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Called when a heartbeat wait expires; exceptions, including those from event handlers,
        /// are written to the console instead of being rethrown.
        /// </summary>
        internal void Disconnected()
        {
            try
            {
                IsConnected = false;
                hbTimer.Stop();
                ConnectionStateChanged?.Invoke(this, new ConnectionEventArgs(IsConnected));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        internal void Connected()
        {
            try
            {
                IsConnected = true;

                // The previous timer is stopped and disposed so that repeated KEY_CFG replies do
                // not stack heartbeat timers.
                hbTimer?.Stop();
                hbTimer?.Dispose();
                hbTimer = new System.Timers.Timer();
                hbTimer.Elapsed += sendHeartbeat;
                // One keep-alive per 1000 ms; each send starts its own wait of up to 5000 ms.
                hbTimer.Interval = 1000;
                hbTimer.Enabled = true;

                ConnectionStateChanged?.Invoke(this, new ConnectionEventArgs(IsConnected));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        internal void KeyChange(int keyId, bool KeyStatus)
        {
            try
            {
                // Handler exceptions are logged so the acknowledgement below is still sent.
                KeyStateChanged?.Invoke(this, new KeyEventArgs(keyId, KeyStatus));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            // Every key change is acknowledged as "ACK_KCHANGE;<keyId>" whether or not handlers
            // succeeded.
            byte[] data = Encoding.UTF8.GetBytes("ACK_KCHANGE;" + keyId.ToString());
            Receiver.sendCommandToDude(ID, data);
        }
        #endregion
    }
}
