using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    public class MusicTests
    {
        // J33: the effect's song plays from Schedule in real time and stops at its end with Schedule 1.
        [Fact]
        public void SongPlaysFromScheduleToTheEnd()
        {
            var music = new Music();
            music.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "song120.mp3");
            music.Schedule = 0.4;
            var clock = Stopwatch.StartNew();
            music.MusicPlay(false);
            Assert.Equal(PlayStates.Play, music.PlayState);
            bool midway = false;
            while (music.PlayState == PlayStates.Play && clock.ElapsedMilliseconds < 10000)
            {
                double s = music.Schedule;
                if (s > 0.45 && s < 0.95) midway = true;
                Thread.Sleep(20);
            }
            Assert.True(midway);
            Assert.Equal(1.0, music.Schedule);
            Assert.Equal("0:01", music.GetFormatTime());
            // The last 60 % of the 1.55 s song take 0.93 s.
            Assert.True(clock.ElapsedMilliseconds >= 850, clock.ElapsedMilliseconds + " ms");
        }

        // Closing the main window (its FormClosing, with nothing to save) stops the song that is playing.
        [Fact]
        public void ClosingTheWindowStopsTheSong()
        {
            using (var w = Ui.Window())
            {
                w.Music.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "song120.mp3");
                w.Music.MusicPlay(false);
                Ui.Call(w, "视觉编辑主界面_FormClosing", w, new FormClosingEventArgs(CloseReason.UserClosing, false));
                Assert.Equal(PlayStates.Stop, w.Music.PlayState);
            }
        }

        // J33: the spectrum of a frame has its peak in the bin of the frame's tone: 64 cycles in 1024 samples, bin 64.
        [Fact]
        public void SpectrumPeaksAtTheTonesBin()
        {
            using (var w = Ui.Window())
            {
                float[] tone = new float[1024];
                for (int i = 0; i < tone.Length; i++) tone[i] = (float)Math.Sin(2 * Math.PI * 64 * i / tone.Length);
                double[] spectrum = (double[])Ui.Call(w, "CalculateFFTSpectrum", (object)tone);
                int peak = 0;
                for (int k = 1; k < spectrum.Length; k++) if (spectrum[k] > spectrum[peak]) peak = k;
                Assert.Equal(64, peak);
            }
        }
    }
}
