using System;
using System.IO;

namespace LumosLIB.Tools.AudioTools
{
	/// <summary>
	/// Reads a WAVE file as bins of <see cref="BIN_SIZE"/> samples and gives the spectrum of each bin (Hann window, FFT over the
	/// channels' mean): BIN_SIZE / 2 values from low to high frequency, each the level's attenuation below full scale
	/// divided by 60 dB (0 = full scale, 1 = -60 dB or less).
	/// </summary>
	public class FFTReader : IDisposable
	{
		public const int BIN_SIZE = 1024;
		public const double RANGE_DB = 60;
		private readonly WaveData wave;

		public FFTReader(string path) : this(File.ReadAllBytes(path)) { }

		public FFTReader(byte[] stream)
		{
			using (MemoryStream ms = new MemoryStream(stream))
				wave = WaveData.Read(ms);
			Informations = wave.Informations(BIN_SIZE);
		}

		public AudioInformations Informations { get; private set; }

		public int Bins => (wave.Frames + BIN_SIZE - 1) / BIN_SIZE;

		public float[] ReadBin(int bin)
		{
			if (bin < 0 || bin >= Bins)
				throw new ArgumentOutOfRangeException(nameof(bin));
			double[] re = new double[BIN_SIZE], im = new double[BIN_SIZE];
			double windowSum = 0;
			for (int i = 0; i < BIN_SIZE; i++)
			{
				int frame = bin * BIN_SIZE + i;
				double w = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / (BIN_SIZE - 1));
				windowSum += w;
				if (frame >= wave.Frames)
					continue;
				double sum = 0;
				for (int c = 0; c < wave.Channels; c++)
					sum += wave.Samples[c][frame];
				re[i] = sum / wave.Channels * w;
			}
			Transform(re, im);
			float[] result = new float[BIN_SIZE / 2];
			for (int k = 0; k < result.Length; k++)
			{
				double amplitude = 2 * Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / windowSum;
				double db = amplitude > 0 ? 20 * Math.Log10(amplitude) : -RANGE_DB;
				result[k] = (float)Math.Min(1, Math.Max(0, -db / RANGE_DB));
			}
			return result;
		}

		/// <summary>In-place radix-2 FFT (length a power of two).</summary>
		internal static void Transform(double[] re, double[] im)
		{
			int n = re.Length;
			for (int i = 1, j = 0; i < n; i++)
			{
				int bit = n >> 1;
				for (; (j & bit) != 0; bit >>= 1)
					j ^= bit;
				j |= bit;
				if (i < j)
				{
					double t = re[i]; re[i] = re[j]; re[j] = t;
					t = im[i]; im[i] = im[j]; im[j] = t;
				}
			}
			for (int len = 2; len <= n; len <<= 1)
			{
				double angle = -2 * Math.PI / len;
				for (int i = 0; i < n; i += len)
					for (int k = 0; k < len / 2; k++)
					{
						double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
						double xr = re[i + k + len / 2] * wr - im[i + k + len / 2] * wi;
						double xi = re[i + k + len / 2] * wi + im[i + k + len / 2] * wr;
						re[i + k + len / 2] = re[i + k] - xr;
						im[i + k + len / 2] = im[i + k] - xi;
						re[i + k] += xr;
						im[i + k] += xi;
					}
			}
		}

		public void Dispose() { }
	}
}
