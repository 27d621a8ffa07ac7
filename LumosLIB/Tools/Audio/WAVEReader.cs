using System;
using System.IO;
using System.Linq;

namespace LumosLIB.Tools.AudioTools
{
	/// <summary>The peak level of one bin, per side (0..1).</summary>
	public struct WaveBin
	{
		public float Left;
		public float Right;
	}

	/// <summary>Reads a WAVE file as bins of <see cref="BIN_SIZE"/> samples with their peak levels (the wave form).</summary>
	public class WAVEReader : IDisposable
	{
		public const int BIN_SIZE = 512;
		private readonly WaveData wave;

		public WAVEReader(string path) : this(File.ReadAllBytes(path)) { }

		public WAVEReader(byte[] stream)
		{
			using (MemoryStream ms = new MemoryStream(stream))
				wave = WaveData.Read(ms);
			Informations = wave.Informations(BIN_SIZE);
		}

		public AudioInformations Informations { get; private set; }

		public int Bins => (wave.Frames + BIN_SIZE - 1) / BIN_SIZE;

		/// <summary>The peaks of bin <paramref name="bin"/>; a mono file gives the same value on both sides.</summary>
		public WaveBin ReadBin(int bin)
		{
			if (bin < 0 || bin >= Bins)
				throw new ArgumentOutOfRangeException(nameof(bin));
			Func<float[], float> peak = s => s.Skip(bin * BIN_SIZE).Take(BIN_SIZE).Select(Math.Abs).DefaultIfEmpty(0f).Max();
			float left = peak(wave.Samples[0]);
			return new WaveBin { Left = left, Right = wave.Channels > 1 ? peak(wave.Samples[1]) : left };
		}

		public void Dispose() { }
	}
}
