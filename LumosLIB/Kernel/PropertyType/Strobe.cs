using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    [Serializable]
    public class Strobe
    {
        public Strobe(double speed) { Speed = speed; }

        /// <summary>Flashes per second.</summary>
        public double Speed { get; set; }

        public string Type { get; set; }

        /// <summary>Flash length in milliseconds, when set.</summary>
        public int? Duration { get; set; }

        public double Value { get { return Speed; } }

        public static explicit operator Strobe(int speed) { return new Strobe(speed); }

        public override string ToString() { return Speed.ToString(); }
    }
}
