// Stand-in for NAudio's DirectSoundOut, the sound device. NAudio.Core's own one calls Windows
// DirectSound (dsound.dll), which Mono on Linux lacks. This one plays to no device: it reads the
// provider on a background thread at the provider's byte rate, 50 ms at a time, and drops the
// samples, so the reader's position moves as it would while the sound is heard.
using System;
using System.Diagnostics;
using System.Threading;

namespace NAudio.Wave
{
    public class DirectSoundOut : IDisposable
    {
        IWaveProvider provider;
        Thread thread;
        volatile bool stopping;

        public PlaybackState PlaybackState { get; private set; } = PlaybackState.Stopped;

        public void Init(IWaveProvider waveProvider)
        {
            provider = waveProvider;
        }

        public void Play()
        {
            if (PlaybackState == PlaybackState.Playing)
                return;
            stopping = false;
            PlaybackState = PlaybackState.Playing;
            thread = new Thread(Pump) { IsBackground = true };
            thread.Start();
        }

        void Pump()
        {
            WaveFormat format = provider.WaveFormat;
            byte[] buffer = new byte[format.AverageBytesPerSecond / 20 / format.BlockAlign * format.BlockAlign];
            Stopwatch clock = Stopwatch.StartNew();
            long played = 0;
            while (!stopping)
            {
                Thread.Sleep(50);
                // Catch up with the clock, so the position keeps pace with real time.
                long due = clock.ElapsedMilliseconds * format.AverageBytesPerSecond / 1000;
                for (; !stopping && played + buffer.Length <= due; played += buffer.Length)
                    provider.Read(buffer, 0, buffer.Length);
            }
        }

        public void Stop()
        {
            stopping = true;
            thread?.Join();
            thread = null;
            PlaybackState = PlaybackState.Stopped;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
