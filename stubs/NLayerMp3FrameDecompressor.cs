// Stand-in for NAudio's MP3 frame decoder, which calls the Windows ACM codec (Msacm32.dll) that Mono lacks.
// Decodes each MP3 frame with the managed NLayer decoder and gives 16-bit PCM, as the ACM decoder does.
// Used as Mp3FileReader's frame-decompressor builder: new Mp3FileReader(path, wf => new NLayerMp3FrameDecompressor(wf)).
using System;
using NAudio.Wave;
using NLayer;

namespace WindowsFormsApplication1
{
    public class NLayerMp3FrameDecompressor : IMp3FrameDecompressor
    {
        private readonly MpegFrameDecoder decoder = new MpegFrameDecoder();
        private readonly FrameBits frame = new FrameBits();
        private readonly float[] samples = new float[1152 * 2];

        public NLayerMp3FrameDecompressor(WaveFormat mp3Format)
        {
            OutputFormat = new WaveFormat(mp3Format.SampleRate, mp3Format.Channels);
        }

        public WaveFormat OutputFormat { get; }

        public int DecompressFrame(Mp3Frame mp3Frame, byte[] dest, int destOffset)
        {
            frame.Frame = mp3Frame;
            int count = decoder.DecodeFrame(frame, samples, 0);
            for (int i = 0; i < count; i++)
            {
                short s = (short)Math.Round(Math.Max(-1f, Math.Min(1f, samples[i])) * 32767f);
                dest[destOffset + i * 2] = (byte)s;
                dest[destOffset + i * 2 + 1] = (byte)(s >> 8);
            }
            return count * 2;
        }

        public void Reset()
        {
            decoder.Reset();
        }

        public void Dispose()
        {
        }

        // One NAudio frame as NLayer reads it: the header fields, then the bits after the header (and its CRC).
        private class FrameBits : IMpegFrame
        {
            private Mp3Frame f;
            private int offset, bitCount;
            private ulong bits;

            public Mp3Frame Frame { set { f = value; Reset(); } }
            public int SampleRate => f.SampleRate;
            public int SampleRateIndex => (f.RawData[2] >> 2) & 3;
            public int FrameLength => f.FrameLength;
            public int BitRate => f.BitRate;
            public int BitRateIndex => f.BitRateIndex;
            public NLayer.MpegVersion Version => f.MpegVersion == NAudio.Wave.MpegVersion.Version1 ? NLayer.MpegVersion.Version1
                : f.MpegVersion == NAudio.Wave.MpegVersion.Version2 ? NLayer.MpegVersion.Version2 : NLayer.MpegVersion.Version25;
            public NLayer.MpegLayer Layer => f.MpegLayer == NAudio.Wave.MpegLayer.Layer1 ? NLayer.MpegLayer.LayerI
                : f.MpegLayer == NAudio.Wave.MpegLayer.Layer2 ? NLayer.MpegLayer.LayerII : NLayer.MpegLayer.LayerIII;
            // Both libraries number the modes as the header does: stereo, joint stereo, dual channel, mono.
            public MpegChannelMode ChannelMode => (MpegChannelMode)(int)f.ChannelMode;
            public int ChannelModeExtension => f.ChannelExtension;
            public int SampleCount => f.SampleCount;
            public bool IsCopyrighted => f.Copyright;
            public bool HasCrc => f.CrcPresent;
            public bool IsCorrupted => false;

            public void Reset()
            {
                offset = f.CrcPresent ? 6 : 4;
                bitCount = 0;
            }

            public int ReadBits(int count)
            {
                while (bitCount < count)
                {
                    bits = (bits << 8) | f.RawData[offset++];
                    bitCount += 8;
                }
                bitCount -= count;
                return (int)((bits >> bitCount) & ((1UL << count) - 1));
            }
        }
    }
}
