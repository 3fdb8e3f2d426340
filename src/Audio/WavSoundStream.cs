/*
 * Adapts a WAV reader to the engine's SoundStream, exposing its byte length, position, channel
 * count, sample rate, sample size and encoding, and forwarding reads to it.
 */
using NAudio.Wave;

namespace Ixmeno.Audio;

public sealed class WavSoundStream : SoundStream
{
    /// <summary>
    /// The caller's stream is closed on Dispose only when closeStreamOnDispose is true.
    /// </summary>
    public WavSoundStream(Stream stream, bool closeStreamOnDispose)
    {
        if (stream == null) throw new ArgumentNullException(nameof(stream));

        _stream = stream;
        _closeStreamOnDispose = closeStreamOnDispose;
        _reader = new WaveFileReader(stream);
    }

    public WavSoundStream(string path)
    {
        if (path == null) throw new ArgumentNullException(nameof(path));

        _reader = new WaveFileReader(path);
    }

    private readonly WaveFileReader _reader;
    private readonly Stream _stream;
    private readonly bool _closeStreamOnDispose;

    public override long Length => _reader.Length;

    public override long Position
    {
        get => _reader.Position;
        // Rounds down to a whole block so reads always start on a sample frame. Example: with 4
        // bytes per block, 10 becomes 8.
        set => _reader.Position = value / BytesPerBlock * BytesPerBlock;
    }

    public override int ChannelCount => _reader.WaveFormat.Channels;

    public override int Frequency => _reader.WaveFormat.SampleRate;

    /// <summary>
    /// Converts bits to bytes, so 16-bit audio gives 2.
    /// </summary>
    public override int BytesPerSample => _reader.WaveFormat.BitsPerSample / 8;

    /// <summary>
    /// Only PCM and IEEE float WAV data are supported; any other encoding throws
    /// NotSupportedException when this property is read, not at construction.
    /// </summary>
    public override SoundStreamEncoding Encoding => _reader.WaveFormat.Encoding switch
    {
        WaveFormatEncoding.Pcm => SoundStreamEncoding.Pcm,
        WaveFormatEncoding.IeeeFloat => SoundStreamEncoding.Float,
        _ => throw new NotSupportedException($"WAV file encoding '{_reader.WaveFormat.Encoding}' is not supported."),
    };

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _reader.Dispose();
            if (_closeStreamOnDispose) _stream.Close();
        }

        base.Dispose(disposing);
    }

    public override int Read(byte[] buffer, int offset, int count) => _reader.Read(buffer, offset, count);

    public override int Read(Span<byte> buffer) => _reader.Read(buffer);
}
