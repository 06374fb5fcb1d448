// Stand-in for NAudio's AudioFileReader on an MP3 file: NAudio 1.10 opens MP3 only through the Windows ACM codec
// (Msacm32.dll), which Mono lacks, and AudioFileReader takes no other decoder. This reader decodes with NLayer
// (NLayerMp3FrameDecompressor) and gives the same float samples, the 16-bit PCM scaled to -1..1.
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace WindowsFormsApplication1
{
    public class NLayerAudioFileReader : Mp3FileReader
    {
        private readonly ISampleProvider samples;

        public NLayerAudioFileReader(string fileName) : base(fileName, wf => new NLayerMp3FrameDecompressor(wf))
        {
            samples = new Pcm16BitToSampleProvider(this);
        }

        public int Read(float[] buffer, int offset, int count)
        {
            return samples.Read(buffer, offset, count);
        }
    }
}
