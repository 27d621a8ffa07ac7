namespace LumosLIB.Tools
{
    public static class TimeTools
    {
        /// <summary>Beats per minute of a frequency in hertz.</summary>
        public static double BPMFromHertz(double hertz)
        {
            return hertz * 60.0;
        }

        public static double HertzFromBPM(double bpm)
        {
            return bpm / 60.0;
        }
    }
}
