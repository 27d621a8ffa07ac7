using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>
    /// The four framing blades (0 top, 1 right, 2 bottom, 3 left): how far each moves in (Trust, 0..1)
    /// and its angle.
    /// </summary>
    [Serializable]
    public class Blades
    {
        [Serializable]
        public struct Blade
        {
            public float Trust { get; set; }
            public float Angle { get; set; }
        }

        private readonly Blade[] _blades = new Blade[4];

        public Blade this[int index]
        {
            get { return _blades[index]; }
            set { _blades[index] = value; }
        }

        /// <summary>Trust/angle of each blade from the top, e.g. "0.25/0 0/0 0/0 0/0".</summary>
        public override string ToString()
        {
            return string.Join(" ", Array.ConvertAll(_blades, b => b.Trust + "/" + b.Angle));
        }

        /// <summary>Blades that all have the given trust and angle (used as lower/upper bounds).</summary>
        public static Blades CreateMinMaxValue(float trust, float angle)
        {
            var b = new Blades();
            for (int i = 0; i < 4; i++) b[i] = new Blade { Trust = trust, Angle = angle };
            return b;
        }
    }
}
