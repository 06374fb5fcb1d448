// Stand-in for the sound card behind NAudio's WaveOutEvent (Windows winmm), which this machine does not have.
// A thread takes the samples from the IWaveProvider at the format's byte rate, as a sound card would, and plays
// them nowhere; so the source's position advances in real time and playback stops when the source ends.
using System;
using System.Diagnostics;
using System.Threading;
using NAudio.Wave;

namespace WindowsFormsApplication1
{
    public class NullWaveOut : IWavePlayer
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private IWaveProvider source;
        private Thread thread;
        private volatile PlaybackState state = PlaybackState.Stopped;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public PlaybackState PlaybackState => state;

        public float Volume { get; set; } = 1f;

        public void Init(IWaveProvider waveProvider)
        {
            source = waveProvider;
        }

        public void Play()
        {
            if (state == PlaybackState.Stopped)
            {
                state = PlaybackState.Playing;
                thread = new Thread(Run) { IsBackground = true };
                thread.Start();
            }
            else state = PlaybackState.Playing;
        }

        public void Pause()
        {
            if (state == PlaybackState.Playing) state = PlaybackState.Paused;
        }

        public void Stop()
        {
            state = PlaybackState.Stopped;
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Run()
        {
            WaveFormat format = source.WaveFormat;
            // 10 ms blocks, whole sample frames.
            byte[] buffer = new byte[Math.Max(format.BlockAlign, format.AverageBytesPerSecond / 100 / format.BlockAlign * format.BlockAlign)];
            // The clock starts with the first block, as a sound card starts once its first buffer is filled.
            Stopwatch clock = new Stopwatch();
            long taken = 0;
            Exception error = null;
            try
            {
                while (state != PlaybackState.Stopped)
                {
                    if (state == PlaybackState.Paused)
                    {
                        clock.Stop();
                        Thread.Sleep(10);
                        continue;
                    }
                    int read = source.Read(buffer, 0, buffer.Length);
                    if (read == 0) break;
                    clock.Start();
                    taken += read;
                    // Waits until the samples taken so far would have been heard.
                    long wait = taken * 1000 / format.AverageBytesPerSecond - clock.ElapsedMilliseconds;
                    if (wait > 0) Thread.Sleep((int)wait);
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            state = PlaybackState.Stopped;
            var args = new StoppedEventArgs(error);
            if (context == null) PlaybackStopped?.Invoke(this, args);
            else context.Post(_ => PlaybackStopped?.Invoke(this, args), null);
        }
    }
}
