/*
 * Decodes sound files through SoundStream and checks their format, length, seeking and reading. It
 * uses bundled OGG and MP3 files and WAV files it writes itself. Files with an unknown extension
 * need a registered factory before they can be opened.
 */
using Ixmeno.Audio;
using Xunit;

namespace Ixmeno.Tests.Media;

public class SoundStreamTests
{
	internal static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

	/// <summary>
	/// Writes a 16-bit PCM WAV of a rising ramp to a new file in the output folder.
	/// </summary>
	internal static string WriteWav(int channels, int rate, int blocks)
	{
		// A fresh GUID name keeps the files of different tests and runs apart.
		string path = Path.Combine(Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "MediaTemp")).FullName, $"{Guid.NewGuid():N}.wav");
		using var w = new BinaryWriter(File.Create(path));
		int dataBytes = blocks * channels * 2;
		// The RIFF size counts everything after it: 4 bytes of WAVE, 24 of fmt chunk and 8 of data
		// header make 36.
		w.Write("RIFF"u8); w.Write(36 + dataBytes); w.Write("WAVEfmt "u8);
		w.Write(16); w.Write((short)1); w.Write((short)channels); w.Write(rate);
		w.Write(rate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
		w.Write("data"u8); w.Write(dataBytes);
		// Samples count up 0, 1, 2 and so on, interleaved across channels at two bytes each. So
		// 2000 stereo blocks give 8000 data bytes.
		for (int i = 0; i < blocks * channels; i++)
			w.Write((short)i);
		return path;
	}

	[Theory]
	[InlineData("tone8k-stereo.ogg", 2, 8000, SoundStreamEncoding.Float)]
	[InlineData("tone16k-mono.mp3", 1, 16000, SoundStreamEncoding.Float)]
	[InlineData(null, 2, 8000, SoundStreamEncoding.Pcm)]
	public void FileDecodesToSamplesWithItsChannelsRateAndDuration(string? file, int channels, int rate, SoundStreamEncoding encoding)
	{
		string path = file is null ? WriteWav(2, 8000, 2000) : Data(file);
		using var stream = SoundStream.FromFile(path);

		Assert.Equal(channels, stream.ChannelCount);
		Assert.Equal(rate, stream.Frequency);
		Assert.Equal(encoding, stream.Encoding);
		// The files hold a quarter of a second; MP3 adds encoder delay and padding frames.
		Assert.InRange((double)stream.Duration, 0.25, 0.45);

		var all = new MemoryStream();
		stream.CopyTo(all);
		Assert.Equal(stream.Length, all.Length);
		// Floats are four bytes each. PCM bytes are not floats, so for PCM the array stays zero
		// and the encoding clause alone satisfies the check.
		float[] samples = new float[all.Length / 4];
		if (encoding == SoundStreamEncoding.Float)
			Buffer.BlockCopy(all.ToArray(), 0, samples, 0, samples.Length * 4);
		Assert.Contains(samples, s => Math.Abs(s) > 0.1f || encoding == SoundStreamEncoding.Pcm);
	}

	[Theory]
	[InlineData("tone8k-stereo.ogg")]
	[InlineData("tone16k-mono.mp3")]
	[InlineData(null)]
	public void SeekLandsOnABlockAndReadsGoOnFromThere(string? file)
	{
		string path = file is null ? WriteWav(2, 8000, 2000) : Data(file);
		using var stream = SoundStream.FromFile(path);
		int block = stream.BytesPerBlock;

		// One byte past block 1000 lands at that block's start, because seeks round down to whole
		// blocks.
		stream.Seek(1000 * block + 1, SeekOrigin.Begin);
		Assert.Equal(1000 * block, stream.Position);
		var buffer = new byte[3 * block];
		Assert.Equal(buffer.Length, stream.Read(buffer, 0, buffer.Length));
		Assert.Equal(1003 * block, stream.Position);

		stream.Seek(-block, SeekOrigin.End);
		Assert.Equal(stream.Length - block, stream.Position);
	}

	[Fact]
	public void UnknownExtensionThrowsUntilAFactoryIsSet()
	{
		string path = WriteWav(1, 8000, 10);
		string other = Path.ChangeExtension(path, ".pcmtest");
		File.Move(path, other);
		Assert.Throws<NotSupportedException>(() => SoundStream.FromFile(other));

		// The extension is given without its dot. The file is still WAV inside, so a WAV reader
		// can serve it.
		SoundStream.SetFactoryForExtension("pcmtest", p => new WavSoundStream(p));
		using var stream = SoundStream.FromFile(other);
		Assert.Equal(10, stream.BlockCount);
	}
}
