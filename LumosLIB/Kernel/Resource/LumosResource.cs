/*
 * Holds a loaded resource either as a managed tree or as raw bytes, plus the errors collected
 * while loading it, and names a resource by kind and name so it can be looked up, compared and
 * hashed. A resource given as bytes or as a stream can still yield a tree later, parsed from those
 * bytes when the tree is first asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace org.symefen.lumos.Kernel.Resource
{
    /// <summary>A loaded resource: either a managed tree or raw bytes, with the errors met while loading it.</summary>
    [Serializable]
    public class LumosResource
    {
        /// <summary>
        /// Guarded by a lock on itself, so errors may be pushed from several threads while others
        /// read them.
        /// </summary>
        private readonly List<IOError> errors = new List<IOError>();

        public LumosResource(string name, ManagedTreeItem data)
        {
            Name = name;
            ManagedData = data;
            Type = ELumosResourceType.MANAGED_TREE;
        }

        public LumosResource(string name, byte[] data)
        {
            Name = name;
            RawData = data;
            Type = ELumosResourceType.BINARY;
        }

        /// <summary>
        /// Reads the stream from its current position to the end into RawData and leaves the stream
        /// open; a null stream leaves RawData null, so ManagedData then returns null.
        /// </summary>
        public LumosResource(string name, Stream data)
        {
            Name = name;
            if (data != null)
            {
                using (var ms = new MemoryStream())
                {
                    data.CopyTo(ms);
                    RawData = ms.ToArray();
                }
            }
            Type = ELumosResourceType.BINARY;
        }

        public string Name { get; private set; }
        public ELumosResourceType Type { get; private set; }
        private ManagedTreeItem managedData;

        /// <summary>The tree; loaded as raw bytes (a resource type other than MANAGED_TREE), a saved tree is read from them when asked for.</summary>
        public ManagedTreeItem ManagedData
        {
            get
            {
                // The bytes are parsed only while no tree is cached: bytes written by
                // ManagedTreeItem.ToXml become a tree on the first get and are reused afterwards.
                // If parsing fails the result stays null, and the next get tries again.
                if (managedData == null && RawData != null && RawData.Length > 0)
                    try { using (var ms = new MemoryStream(RawData)) managedData = ManagedTreeItem.ReadXml(ms); }
                    catch (InvalidOperationException) { }
                return managedData;
            }
            private set { managedData = value; }
        }
        public byte[] RawData { get; private set; }

        public IEnumerable<IOError> Errors
        {
            // Returns a copied array, so callers can enumerate it while other threads keep pushing
            // errors.
            get { lock (errors) return errors.ToArray(); }
        }

        public void PushIOError(IOError error)
        {
            lock (errors)
                errors.Add(error);
        }

        public override string ToString()
        {
            return Name + " (" + Type + ")";
        }
    }

    /// <summary>Name and kind of a resource, used to load or save it.</summary>
    [Serializable]
    public class LumosResourceMetadata
    {
        public LumosResourceMetadata(string name, ELumosResourceType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public ELumosResourceType Type { get; private set; }
        public bool UserImported { get; set; }
        public DateTime ChangeDate { get; set; }

        /// <summary>Full name: kind and name.</summary>
        public string FQN
        {
            // For example, kind MANAGED_TREE and name "main" give "MANAGED_TREE:main".
            get { return Type + ":" + Name; }
        }

        public override bool Equals(object obj)
        {
            var o = obj as LumosResourceMetadata;
            // Two entries are equal when both name and kind match; UserImported and ChangeDate are
            // ignored, so metadata can serve as a dictionary key.
            return o != null && o.Name == Name && o.Type == Type;
        }

        public override int GetHashCode()
        {
            // A null name hashes like the empty string, which keeps the hash consistent with
            // Equals.
            return (Name ?? string.Empty).GetHashCode() ^ Type.GetHashCode();
        }

        public override string ToString()
        {
            return FQN;
        }
    }
}
