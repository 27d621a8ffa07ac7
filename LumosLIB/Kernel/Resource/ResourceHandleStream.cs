/*
 * Wraps a manager-side binary file handle as a forward-only Stream. The constructor opens the
 * handle, Read and Write pass byte arrays to the manager's readData and writeData calls on that
 * handle, and Dispose closes it. Nothing is buffered locally, so each Read or Write is exactly one
 * call to the manager, and Position only counts the bytes moved so far.
 */
using System;
using System.IO;

namespace org.symefen.lumos.Kernel.Resource
{
    /// <summary>A stream over a resource file handle of a resource manager (possibly the kernel's).</summary>
    public class ResourceHandleStream : Stream
    {
        private readonly IResourceManager manager;
        private readonly string handle;
        private readonly EResourceAccess access;
        private long position;

        /// <exception cref="IOException">if the resource cannot be opened</exception>
        public ResourceHandleStream(IResourceManager manager, LumosResourceMetadata name, EResourceType type, EResourceAccess access)
        {
            this.manager = manager;
            this.access = access;
            // A null handle means the manager could not open the resource. Throwing here means no
            // other member has to check for a null handle.
            handle = manager.openBinaryFileHandle(access, type, name);
            if (handle == null)
                throw new IOException("Unable to open resource " + name);
        }

        /// <summary>
        /// Direction comes only from the access flags: any WRITE or CREATE bit makes the stream
        /// write-only, and without them it is read-only.
        /// </summary>
        public override bool CanRead { get { return (access & (EResourceAccess.WRITE | EResourceAccess.CREATE)) == 0; } }
        public override bool CanWrite { get { return (access & (EResourceAccess.WRITE | EResourceAccess.CREATE)) != 0; } }
        public override bool CanSeek { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position
        {
            get { return position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            byte[] data = manager.readData(count, handle);
            // A null or empty answer from the manager is treated as end of data, since Stream.Read
            // returns 0 at the end.
            if (data == null || data.Length == 0)
                return 0;
            Array.Copy(data, 0, buffer, offset, data.Length);
            position += data.Length;
            return data.Length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The manager takes a whole array, so the requested slice is copied into an array of
            // exactly count bytes; for example, offset 4 and count 10 send buffer[4] to
            // buffer[13].
            var data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            manager.writeData(data, handle);
            position += count;
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            // The handle is released only on explicit disposal, not on the finalizer path.
            if (disposing)
                manager.closeBinaryFileHandle(handle);
            base.Dispose(disposing);
        }
    }
}
