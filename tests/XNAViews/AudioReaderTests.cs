using System;
using System.IO;
using System.Linq;
using LumosLIB.Tools.AudioTools;
using Xunit;

namespace Lumos.Tests.XNAViews
{
	/// <summary>
	/// The audio track's wave form and spectrum come from WAVE data: peaks per bin and an FFT per bin.
	/// </summary>
	public class AudioReaderTests
	{
		private const int RATE = 44100;

		/// <summary>One second of 16 bit stereo: a 1 kHz sine at half scale on the left, silence on the right.</summary>
		private static byte[] Wave()
		{
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(ms))
			{
				int frames = RATE, dataSize = frames * 4;
				w.Write("RIFF".ToCharArray()); w.Write(36 + dataSize); w.Write("WAVE".ToCharArray());
				w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(RATE); w.Write(RATE * 4); w.Write((short)4); w.Write((short)16);
				w.Write("data".ToCharArray()); w.Write(dataSize);
				for (int i = 0; i < frames; i++)
				{
					w.Write((short)(16384 * Math.Sin(2 * Math.PI * 1000 * i / RATE)));
					w.Write((short)0);
				}
				w.Flush();
				return ms.ToArray();
			}
		}

		[Fact]
		public void Readers_GiveTheWaveInfoPeaksAndSpectrum()
		{
			using (var wave = new WAVEReader(Wave()))
			{
				Assert.Equal(2, wave.Informations.Channels);
				Assert.Equal(RATE, wave.Informations.SampleRate);
				Assert.Equal(TimeSpan.FromSeconds(1), wave.Informations.Duration);
				Assert.Equal((RATE + WAVEReader.BIN_SIZE - 1) / WAVEReader.BIN_SIZE, wave.Bins);
				WaveBin bin = wave.ReadBin(3);
				Assert.InRange(bin.Left, 0.49f, 0.51f);
				Assert.Equal(0f, bin.Right);
			}
			using (var fft = new FFTReader(Wave()))
			{
				Assert.Equal(RATE / 2f, fft.Informations.MaxFrequencie);
				float[] spectrum = fft.ReadBin(5);
				Assert.Equal(FFTReader.BIN_SIZE / 2, spectrum.Length);
				int loudest = Array.IndexOf(spectrum, spectrum.Min());
				Assert.InRange(loudest * (float)RATE / FFTReader.BIN_SIZE, 950f, 1050f);
				// the mean of both sides is a quarter of full scale: -12 dB, i.e. 12 / 60 below the top
				Assert.InRange(spectrum[loudest], 0.17f, 0.23f);
				Assert.Equal(1f, spectrum[400]);
			}
		}

		[Fact]
		public void BWeighting_LeavesOneKilohertzAndDampsLowFrequencies()
		{
			Assert.InRange(AudioTools.dBB(-20, 1000), -20.2, -19.8);
			Assert.InRange(AudioTools.dBB(-20, 100), -25.9, -25.3);
		}
	}
}
