using System;
using NAudio.Wave;

namespace WindowsFormsApplication1
{
    public enum PlayStates { Stop, Play }

    /// <summary>
    /// Plays the effect's song (FileName) from Schedule, the played fraction 0..1, in step with the
    /// previews. At the end the state leaves Play and Schedule is 1.
    /// </summary>
    public class Music
    {
        internal Mp3FileReader reader;
        internal IWavePlayer device;
        private double schedule;

        public string FileName;

        public PlayStates PlayState => device != null && device.PlaybackState == PlaybackState.Playing ? PlayStates.Play : PlayStates.Stop;

        /// <summary>
        /// The played fraction 0..1. Setting it seeks the open song, or sets where the next
        /// MusicPlay starts.
        /// </summary>
        public double Schedule
        {
            get { return reader == null ? schedule : (double)reader.Position / reader.Length; }
            set
            {
                schedule = value;
                if (reader != null) reader.Position = (long)(value * reader.Length);
            }
        }

        /// <summary>
        /// Opens FileName and plays it once from Schedule to the end. Every caller passes false.
        /// </summary>
        public void MusicPlay(bool repeat)
        {
            device?.Dispose();
            reader?.Dispose();
            // A song that does not decode leaves no reader behind, so a later seek (Schedule) has none to reach.
            reader = null;
            reader = new Mp3FileReader(FileName, waveFormat => new NLayerMp3FrameDecompressor(waveFormat));
            reader.Position = (long)(schedule * reader.Length);
            // There is no Windows sound device under Mono: the stand-in takes the samples there.
            device = Type.GetType("Mono.Runtime") == null ? new WaveOutEvent() : (IWavePlayer)new NullWaveOut();
            device.Init(reader);
            device.Play();
        }

        public void Stop()
        {
            device?.Stop();
        }

        /// <summary>
        /// The played time as m:ss, as 歌曲时间 shows the length.
        /// </summary>
        public string GetFormatTime()
        {
            TimeSpan t = reader.CurrentTime;
            return (int)t.TotalMinutes + ":" + t.Seconds.ToString("00");
        }
    }
}
