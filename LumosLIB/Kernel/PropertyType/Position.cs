using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A pan/tilt position.</summary>
    [Serializable]
    public class Position : IEquatable<Position>
    {
        public Position() { }

        public Position(double pan, double tilt)
        {
            Pan = pan;
            Tilt = tilt;
        }

        public double Pan { get; set; }
        public double Tilt { get; set; }

        public bool Equals(Position other)
        {
            return other != null && Pan.Equals(other.Pan) && Tilt.Equals(other.Tilt);
        }

        public override bool Equals(object obj) { return Equals(obj as Position); }

        public override int GetHashCode() { return Pan.GetHashCode() * 397 ^ Tilt.GetHashCode(); }

        public override string ToString() { return Pan + "/" + Tilt; }
    }
}
