/*
 * Program version value. Its default struct value counts as not initialized, and all its text
 * forms give an empty string or "unknown" in that case.
 */
using System;

namespace org.symefen.lumos.Kernel.Run
{
    /// <summary>Program version (major.minor.revision, build). Default value = not initialized.</summary>
    [Serializable]
    public struct LumosVersion
    {
        public LumosVersion(int major, int minor, int revision, int build)
            : this()
        {
            Major = major;
            Minor = minor;
            Revision = revision;
            Build = build;
            Initialized = true;
        }

        public bool Initialized { get; private set; }
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Revision { get; private set; }
        public int Build { get; private set; }

        /// <summary>The version as text (major.minor.revision).</summary>
        public string Version
        {
            get { return Initialized ? string.Format("{0}.{1}.{2}", Major, Minor, Revision) : string.Empty; }
        }

        /// <summary>"major.minor" when the revision is 0 and <paramref name="alwaysMedium"/> is false, else "major.minor.revision".</summary>
        public string ToShortOrMediumString(bool alwaysMedium)
        {
            if (!Initialized) return string.Empty;
            // For example, 3.2.0 gives "3.2", and 3.2.1 gives "3.2.1". With alwaysMedium set,
            // 3.2.0 also gives "3.2.0".
            return !alwaysMedium && Revision == 0 ? string.Format("{0}.{1}", Major, Minor) : Version;
        }

        public static LumosVersion FromVersion(Version v)
        {
            // System.Version's Build becomes Revision here and its Revision becomes Build.
            // Undefined components are -1 and become 0, so new Version(3, 2) turns into 3.2.0 with
            // build 0, shown as "3.2.0 (0)".
            return new LumosVersion(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        public override string ToString()
        {
            return Initialized ? Version + " (" + Build + ")" : "unknown";
        }
    }
}
