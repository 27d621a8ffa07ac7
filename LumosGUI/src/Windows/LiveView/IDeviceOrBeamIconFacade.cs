
/*
 * Settable display state for an icon that shows a device or its beam: intensity and beam color,
 * pan and tilt with their min and max bounds, shutter, dimmer and blades flags, strobe, gobo
 * names, rotations and indexes, matrix and radix, iris and color temperature.
 */
namespace Lumos.GUI.Windows.LiveView
{
    public interface IDeviceOrBeamIconFacade
    {
        /// <summary>
        /// Intensity, BeamColor, Iris and ColorTemp are nullable, so callers can leave these values
        /// unset.
        /// </summary>
        float? Intensity { get; set; }

        System.Drawing.Color? BeamColor { get; set; }

        #region pan / tilt

        float PanMax { get; set; }

        float PanMin { get; set; }

        float TiltMax { get; set; }

        float TiltMin { get; set; }

        /// <summary>
        /// Pan and Tilt are write-only; SetPosition sets both in a single call.
        /// </summary>
        float Pan { set; }

        float Tilt { set; }

        void SetPosition(float pan, float tilt);

        #endregion

        bool Shutter { get; set; }

        bool HasShutter { get; set; }

        bool HasDimmer { get; set; }

        bool HasBlades { get; set; }

        /// <summary>
        /// IsMonochrome, MatrixRadixIsPattern and BladesIndex are write-only, so the icon's current
        /// setting cannot be read back through this interface.
        /// </summary>
        bool IsMonochrome { set; }

        bool MatrixRadixIsPattern { set; }

        void SetStrobe(org.symefen.lumos.Kernel.PropertyType.Strobe strobe);

        void SetGoboNames(org.symefen.lumos.Kernel.PropertyType.LumosGobo gobo);

        /// <summary>
        /// Gobo names, rotations and indexes each have a setter taking a kernel property value and
        /// a matching Clear method.
        /// </summary>
        void ClearGoboNames();

        void SetGoboRotations(org.symefen.lumos.Kernel.PropertyType.LumosDouble rot);

        void ClearGoboRotation();

        void SetGoboIndexes(org.symefen.lumos.Kernel.PropertyType.LumosDouble idx);

        void ClearGoboIndex();

        void SetMatrix(org.symefen.lumos.Kernel.PropertyType.Matrix matrix);

        void SetRadix(org.symefen.lumos.Kernel.PropertyType.Radix radix);

        float BladesIndex { set; }

        void SetBlades(org.symefen.lumos.Kernel.PropertyType.Blades blades);

        float? Iris { get; set; }

        float? ColorTemp { get; set; }
    }
}
