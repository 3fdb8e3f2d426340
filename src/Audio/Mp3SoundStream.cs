/*
 * Exposes an MP3 source as a SoundStream by wrapping NAudio's MP3 reader with a managed NLayer
 * frame decompressor. Format details such as channels, sample rate, sample size and encoding come
 * from the reader's decoded wave format. Reads go straight to the reader. Seeks are rounded down
 * to whole blocks so playback never starts partway through a sample frame.
 */
using System;
using System.IO;
using NAudio.Wave;

namespace Ixmeno.Audio
{
    /// <summary>
    /// A sound stream for MP3 data.
    /// </summary>
    public sealed class Mp3SoundStream : SoundStream
    {
        private readonly Mp3FileReaderBase _reader;
        private readonly Stream _stream;
        /// <summary>
        /// Set only by the stream constructor; the path constructor leaves the stream null and the
        /// reader owns the file.
        /// </summary>
        private readonly bool _closeStreamOnDispose;

        public override long Length => _reader.Length;

        public override long Position
        {
            get => _reader.Position;
            // Rounding down to a multiple of BytesPerBlock keeps every channel of a frame
            // together; with 4 bytes per block, a request for 10 becomes 8.
            set => _reader.Position = (value / BytesPerBlock) * BytesPerBlock;
        }

        public override int ChannelCount => _reader.WaveFormat.Channels;

        public override int Frequency => _reader.WaveFormat.SampleRate;

        /// <summary>
        /// 16-bit output gives 2 bytes per sample.
        /// </summary>
        public override int BytesPerSample => _reader.WaveFormat.BitsPerSample / 8;

        public override SoundStreamEncoding Encoding
        {
            get
            {
                switch (_reader.WaveFormat.Encoding)
                {
                    case WaveFormatEncoding.Pcm:
                        return SoundStreamEncoding.Pcm;
                    case WaveFormatEncoding.IeeeFloat:
                        return SoundStreamEncoding.Float;

                    default:
                        // Any decoded format other than PCM or IEEE float is rejected when the
                        // encoding is read.
                        throw new NotSupportedException($"MP3 file encoding '{_reader.WaveFormat.Encoding}' is not supported.");
                }
            }
        }

        /// <summary>
        /// Creates an instance of the <see cref="Mp3SoundStream"/>.
        /// </summary>
        public Mp3SoundStream(Stream stream, bool closeStreamOnDispose)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _closeStreamOnDispose = closeStreamOnDispose;
            // Whether the caller's stream is closed is decided here by _closeStreamOnDispose.
            // Frames are decoded through the managed NLayer decompressor.
            _reader = new Mp3FileReaderBase(stream, CreateNLayerFrameDecompressor);
        }

        public Mp3SoundStream(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            _reader = new Mp3FileReaderBase(path, CreateNLayerFrameDecompressor);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _reader.Dispose();
                if (_closeStreamOnDispose)
                {
                    // The null check covers streams opened from a path, which have no caller
                    // stream to close.
                    _stream?.Close();
                }
            }

            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count) => _reader.Read(buffer, offset, count);

        public override int Read(Span<byte> buffer) => _reader.Read(buffer);

        /// <summary>
        /// Creates the decompressor structure
        /// </summary>
        /// <param name="mp3Format">Mp3 WAV Format</param>
        /// <returns>An NLayer Mp3 frame decompressor, which works on every platform</returns>
        private static IMp3FrameDecompressor CreateNLayerFrameDecompressor(WaveFormat mp3Format) =>
            new NLayerMp3FrameDecompressor(mp3Format);
    }
}
