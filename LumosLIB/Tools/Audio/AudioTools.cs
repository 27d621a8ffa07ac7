using System;

namespace LumosLIB.Tools.AudioTools
{
	/// <summary>How levels over the spectrum are weighted.</summary>
	public enum dB
	{
		Linear,
		Logarithmic,
		A,
		B,
		C
	}

	/// <summary>Frequency weightings of sound levels (IEC 61672 curves).</summary>
	public static class AudioTools
	{
		private const double F1 = 20.598997, F2 = 107.65265, F3 = 737.86223, F4 = 12194.217, F5 = 158.5;

		/// <summary>A-weighting in dB at frequency <paramref name="f"/> (Hz).</summary>
		public static double WeightA(double f)
		{
			double f2 = f * f;
			double r = F4 * F4 * f2 * f2 / ((f2 + F1 * F1) * Math.Sqrt((f2 + F2 * F2) * (f2 + F3 * F3)) * (f2 + F4 * F4));
			return 20 * Math.Log10(r) + 2.0;
		}

		/// <summary>B-weighting in dB at frequency <paramref name="f"/> (Hz).</summary>
		public static double WeightB(double f)
		{
			double f2 = f * f;
			double r = F4 * F4 * f2 * f / ((f2 + F1 * F1) * Math.Sqrt(f2 + F5 * F5) * (f2 + F4 * F4));
			return 20 * Math.Log10(r) + 0.17;
		}

		/// <summary>C-weighting in dB at frequency <paramref name="f"/> (Hz).</summary>
		public static double WeightC(double f)
		{
			double f2 = f * f;
			double r = F4 * F4 * f2 / ((f2 + F1 * F1) * (f2 + F4 * F4));
			return 20 * Math.Log10(r) + 0.06;
		}

		/// <summary>The B-weighted level of <paramref name="level"/> (dB) at frequency <paramref name="f"/> (Hz).</summary>
		public static double dBB(double level, double f)
		{
			return f <= 0 ? double.NegativeInfinity : level + WeightB(f);
		}
	}
}
