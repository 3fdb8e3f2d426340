using System;
using System.IO;
using System.Runtime.InteropServices;
using NVorbis;

namespace Ixmeno.Audio
{
    /// <summary>
    /// A sound stream for Ogg-Vorbis data.
    /// </summary>
    public sealed class OggVorbisSoundStream : SoundStream
    {
        private readonly VorbisReader _reader;

        /// <summary>
        /// TotalSamples counts sample frames, so the byte length scales by the block size. For
        /// example, with 8-byte blocks, 44,100 frames give 352,800 bytes.
        /// </summary>
        public override long Length => _reader.TotalSamples * BytesPerBlock;

        /// <summary>
        /// Gets or sets the position of the sound stream in bytes.
        /// </summary>
        public override long Position
        {
            get => _reader.SamplePosition * BytesPerBlock;
            // Integer division truncates a byte position to a whole sample frame.
            set => _reader.SamplePosition = value / BytesPerBlock;
        }

        public override int ChannelCount => _reader.Channels;

        public override int Frequency => _reader.SampleRate;

        /// <summary>
        /// Gets the number of bytes per sample for this underlying sound data.
        /// </summary>
        public override int BytesPerSample => sizeof(float);

        public override SoundStreamEncoding Encoding => SoundStreamEncoding.Float;

        /// <summary>
        /// Creates an instance of the <see cref="OggVorbisSoundStream"/>.
        /// </summary>
        public OggVorbisSoundStream(Stream stream, bool closeStreamOnDispose)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // VorbisReader closes the stream itself, according to closeStreamOnDispose.
            _reader = new VorbisReader(stream, closeStreamOnDispose);
        }

        public OggVorbisSoundStream(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            _reader = new VorbisReader(path);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _reader.Dispose();
            }

            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count) => Read(new Span<byte>(buffer, offset, count));

        public override int Read(Span<byte> buffer)
        {
            // The bytes are reinterpreted as floats, so trailing bytes that do not fill a whole
            // float are ignored. ReadSamples counts float values, which are converted back to
            // bytes on return.
            int samples = _reader.ReadSamples(MemoryMarshal.Cast<byte, float>(buffer));
            return samples * BytesPerSample;
        }
    }
}
