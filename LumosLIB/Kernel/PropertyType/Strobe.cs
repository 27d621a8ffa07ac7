using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    [Serializable]
    public class Strobe
    {
        public Strobe(double speed) { Speed = (float)speed; }

        /// <summary>Flashes per second.</summary>
        public float Speed { get; set; }

        public StrobeType Type { get; set; }

        /// <summary>Flash length in milliseconds, when set.</summary>
        public int? Duration { get; set; }

        public double Value { get { return Speed; } }

        public static explicit operator Strobe(int speed) { return new Strobe(speed); }

        /// <summary>Compares the speeds; false if either side is null.</summary>
        public static bool operator <(Strobe a, Strobe b) { return (object)a != null && (object)b != null && a.Speed < b.Speed; }

        public static bool operator >(Strobe a, Strobe b) { return (object)a != null && (object)b != null && a.Speed > b.Speed; }

        public override string ToString() { return Speed.ToString(); }
    }

    /// <summary>The kind of a strobe (e.g. "Random"): an ID and the text shown; as text it is its ID.</summary>
    [Serializable]
    public class StrobeType
    {
        public StrobeType(string id, string caption = null)
        {
            ID = id;
            Caption = caption ?? id;
        }

        public string ID { get; private set; }
        public string Caption { get; private set; }

        public static implicit operator string(StrobeType type) { return type == null ? null : type.ID; }

        public override string ToString() { return Caption; }
    }
}
