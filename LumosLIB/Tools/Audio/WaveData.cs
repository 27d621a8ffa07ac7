using System;
using System.IO;

namespace LumosLIB.Tools.AudioTools
{
	/// <summary>What a reader tells about its audio.</summary>
	public class AudioInformations
	{
		public TimeSpan Duration { get; internal set; }
		public int Channels { get; internal set; }
		public int SampleRate { get; internal set; }
		/// <summary>The highest frequency the samples hold (half the sample rate).</summary>
		public float MaxFrequencie { get; internal set; }
		/// <summary>Samples per channel in one bin.</summary>
		public int BinSize { get; internal set; }
	}

	/// <summary>
	/// The samples of a RIFF/WAVE file (PCM 8/16/24/32 bit or IEEE float), per channel, scaled to -1..1.
	/// </summary>
	internal class WaveData
	{
		public int Channels;
		public int SampleRate;
		public float[][] Samples;

		public int Frames => Samples.Length == 0 ? 0 : Samples[0].Length;

		public static WaveData Read(Stream stream)
		{
			BinaryReader r = new BinaryReader(stream);
			if (new string(r.ReadChars(4)) != "RIFF")
				throw new InvalidDataException("Not a RIFF file.");
			r.ReadInt32();
			if (new string(r.ReadChars(4)) != "WAVE")
				throw new InvalidDataException("Not a WAVE file.");
			int format = 0, channels = 0, rate = 0, bits = 0;
			byte[] data = null;
			while (stream.Position + 8 <= stream.Length && data == null)
			{
				string id = new string(r.ReadChars(4));
				int size = r.ReadInt32();
				if (id == "fmt ")
				{
					format = r.ReadInt16();
					channels = r.ReadInt16();
					rate = r.ReadInt32();
					r.ReadInt32();
					r.ReadInt16();
					bits = r.ReadInt16();
					if (format == 0xFFFE && size >= 26)
					{
						r.ReadInt16();
						r.ReadInt16();
						r.ReadInt32();
						format = r.ReadInt16();
						stream.Seek(size - 26, SeekOrigin.Current);
					}
					else
						stream.Seek(size - 16, SeekOrigin.Current);
				}
				else if (id == "data")
					data = r.ReadBytes(size);
				else
					stream.Seek(size + (size & 1), SeekOrigin.Current);
			}
			if (data == null || channels <= 0 || bits <= 0)
				throw new InvalidDataException("The WAVE file has no format or no data.");
			if (format != 1 && format != 3)
				throw new NotSupportedException("WAVE format " + format + " is not supported.");
			int bytes = bits / 8, frames = data.Length / (bytes * channels);
			WaveData wave = new WaveData { Channels = channels, SampleRate = rate, Samples = new float[channels][] };
			for (int c = 0; c < channels; c++)
				wave.Samples[c] = new float[frames];
			for (int i = 0, pos = 0; i < frames; i++)
				for (int c = 0; c < channels; c++, pos += bytes)
					wave.Samples[c][i] = Sample(data, pos, bits, format == 3);
			return wave;
		}

		private static float Sample(byte[] d, int p, int bits, bool isFloat)
		{
			if (isFloat)
				return bits == 64 ? (float)BitConverter.ToDouble(d, p) : BitConverter.ToSingle(d, p);
			switch (bits)
			{
				case 8: return (d[p] - 128) / 128f;
				case 16: return BitConverter.ToInt16(d, p) / 32768f;
				case 24: return ((d[p] | d[p + 1] << 8 | d[p + 2] << 16) << 8 >> 8) / 8388608f;
				case 32: return BitConverter.ToInt32(d, p) / 2147483648f;
				default: throw new NotSupportedException(bits + " bit samples are not supported.");
			}
		}

		public AudioInformations Informations(int binSize) => new AudioInformations
		{
			Channels = Channels,
			SampleRate = SampleRate,
			MaxFrequencie = SampleRate / 2f,
			BinSize = binSize,
			Duration = TimeSpan.FromTicks(SampleRate == 0 ? 0 : (long)(Frames * (double)TimeSpan.TicksPerSecond / SampleRate))
		};
	}
}
