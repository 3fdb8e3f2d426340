using NAudio.Wave;
using NLayer;

namespace Ixmeno.Audio;

/// <summary>
/// Decodes the MP3 frames that NAudio's Mp3FileReaderBase reads, using the managed NLayer decoder,
/// into IEEE float samples at the file's rate and channel count.
/// </summary>
public sealed class NLayerMp3FrameDecompressor : IMp3FrameDecompressor
{
    private readonly MpegFrameDecoder _decoder = new();
    private readonly FrameAdapter _frame = new();

    public WaveFormat OutputFormat { get; }

    public NLayerMp3FrameDecompressor(WaveFormat mp3Format)
    {
        ArgumentNullException.ThrowIfNull(mp3Format);
        OutputFormat = WaveFormat.CreateIeeeFloatWaveFormat(mp3Format.SampleRate, mp3Format.Channels);
    }

    /// <summary>
    /// Decodes one frame into dest and returns the number of bytes written.
    /// </summary>
    public int DecompressFrame(Mp3Frame frame, byte[] dest, int destOffset)
    {
        _frame.Frame = frame;
        return _decoder.DecodeFrame(_frame, dest, destOffset);
    }

    /// <summary>
    /// Forgets the state carried between frames, as after a seek.
    /// </summary>
    public void Reset() => _decoder.Reset();

    public void Dispose()
    {
    }

    /// <summary>
    /// Presents an NAudio frame as an NLayer frame: header fields, then the bits after the
    /// 4-byte header and its CRC, most significant bit first.
    /// </summary>
    private sealed class FrameAdapter : IMpegFrame
    {
        private Mp3Frame _frame;
        private int _bitPosition;

        public Mp3Frame Frame
        {
            get => _frame;
            set
            {
                _frame = value;
                Reset();
            }
        }

        public int SampleRate => _frame.SampleRate;
        public int SampleRateIndex => (_frame.RawData[2] >> 2) & 0b11;
        public int FrameLength => _frame.FrameLength;
        public int BitRate => _frame.BitRate;
        public NLayer.MpegVersion Version => _frame.MpegVersion switch
        {
            NAudio.Wave.MpegVersion.Version1 => NLayer.MpegVersion.Version1,
            NAudio.Wave.MpegVersion.Version2 => NLayer.MpegVersion.Version2,
            NAudio.Wave.MpegVersion.Version25 => NLayer.MpegVersion.Version25,
            _ => NLayer.MpegVersion.Unknown,
        };
        public NLayer.MpegLayer Layer => _frame.MpegLayer switch
        {
            NAudio.Wave.MpegLayer.Layer1 => NLayer.MpegLayer.LayerI,
            NAudio.Wave.MpegLayer.Layer2 => NLayer.MpegLayer.LayerII,
            NAudio.Wave.MpegLayer.Layer3 => NLayer.MpegLayer.LayerIII,
            _ => NLayer.MpegLayer.Unknown,
        };
        public MpegChannelMode ChannelMode => _frame.ChannelMode switch
        {
            NAudio.Wave.ChannelMode.Stereo => MpegChannelMode.Stereo,
            NAudio.Wave.ChannelMode.JointStereo => MpegChannelMode.JointStereo,
            NAudio.Wave.ChannelMode.DualChannel => MpegChannelMode.DualChannel,
            _ => MpegChannelMode.Mono,
        };
        public int ChannelModeExtension => _frame.ChannelExtension;
        public int SampleCount => _frame.SampleCount;
        public int BitRateIndex => _frame.BitRateIndex;
        public bool IsCopyrighted => _frame.Copyright;
        public bool HasCrc => _frame.CrcPresent;
        public bool IsCorrupted => false;

        public void Reset() => _bitPosition = (4 + (_frame.CrcPresent ? 2 : 0)) * 8;

        public int ReadBits(int bitCount)
        {
            byte[] data = _frame.RawData;
            int value = 0;
            for (int i = 0; i < bitCount; i++)
            {
                int byteIndex = _bitPosition >> 3;
                // Bits past the end of the frame read as 0.
                int bit = byteIndex < data.Length ? (data[byteIndex] >> (7 - (_bitPosition & 7))) & 1 : 0;
                value = (value << 1) | bit;
                _bitPosition++;
            }
            return value;
        }
    }
}
