// Stand-in for CSCore (not served here), with the members SoundCapture uses. The WASAPI loopback
// device is a plain stand-in that delivers silence in real time (there is no sound card to listen
// to); the Media Foundation AAC encoder is replaced by ffmpeg (libs\ffmpeg.exe), which encodes the
// PCM it is given into a real AAC (.m4a) file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace CSCore
{
    public class WaveFormat
    {
        public int SampleRate { get; private set; }
        public int BitsPerSample { get; private set; }
        public int Channels { get; private set; }

        public WaveFormat(int sampleRate, int bitsPerSample, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
        }

        public int BlockAlign
        {
            get { return Channels * BitsPerSample / 8; }
        }

        public int BytesPerSecond
        {
            get { return SampleRate * BlockAlign; }
        }
    }

    public interface IWaveSource : IDisposable
    {
        WaveFormat WaveFormat { get; }
        int Read(byte[] buffer, int offset, int count);
    }

    public static class WaveExtensions
    {
        /// <summary>
        /// A stereo source is returned as it is; a 16-bit mono source is widened to two channels.
        /// </summary>
        public static IWaveSource ToStereo(this IWaveSource source)
        {
            return source.WaveFormat.Channels == 2 ? source : new MonoToStereoSource(source);
        }

        private class MonoToStereoSource : IWaveSource
        {
            private readonly IWaveSource source;

            public MonoToStereoSource(IWaveSource source)
            {
                this.source = source;
                WaveFormat = new WaveFormat(source.WaveFormat.SampleRate, 16, 2);
            }

            public WaveFormat WaveFormat { get; private set; }

            public int Read(byte[] buffer, int offset, int count)
            {
                byte[] mono = new byte[count / 2];
                int read = source.Read(mono, 0, mono.Length) / 2 * 2;
                for (int i = 0; i < read; i += 2)
                {
                    buffer[offset + i * 2] = buffer[offset + i * 2 + 2] = mono[i];
                    buffer[offset + i * 2 + 1] = buffer[offset + i * 2 + 3] = mono[i + 1];
                }
                return read * 2;
            }

            public void Dispose()
            {
                source.Dispose();
            }
        }
    }
}

namespace CSCore.CoreAudioAPI
{
}

namespace CSCore.Win32
{
}

namespace CSCore.Streams.Effects
{
}

namespace CSCore.SoundIn
{
    public class DataAvailableEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }
        public int Offset { get; private set; }
        public int ByteCount { get; private set; }
        public WaveFormat Format { get; private set; }

        public DataAvailableEventArgs(byte[] data, int offset, int byteCount, WaveFormat format)
        {
            Data = data;
            Offset = offset;
            ByteCount = byteCount;
            Format = format;
        }
    }

    public interface ISoundIn : IDisposable
    {
        WaveFormat WaveFormat { get; }
        event EventHandler<DataAvailableEventArgs> DataAvailable;
        void Initialize();
        void Start();
        void Stop();
    }

    /// <summary>
    /// Capture device: every 100 ms it hands on 100 ms of 16-bit stereo PCM at 44.1 kHz.
    /// </summary>
    public class WasapiCapture : ISoundIn
    {
        private Timer timer;
        private bool initialized;

        public WaveFormat WaveFormat { get; private set; }

        public event EventHandler<DataAvailableEventArgs> DataAvailable;

        public void Initialize()
        {
            WaveFormat = new WaveFormat(44100, 16, 2);
            initialized = true;
        }

        /// <summary>
        /// The loopback stand-in has nothing playing to capture, so its data is silence.
        /// </summary>
        protected virtual byte[] CaptureBlock(int bytes)
        {
            return new byte[bytes];
        }

        public void Start()
        {
            if (!initialized) throw new InvalidOperationException("Initialize has not been called.");
            int block = WaveFormat.BytesPerSecond / 10;
            timer = new Timer(o =>
            {
                byte[] data = CaptureBlock(block);
                DataAvailable?.Invoke(this, new DataAvailableEventArgs(data, 0, data.Length, WaveFormat));
            }, null, 100, 100);
        }

        public void Stop()
        {
            if (timer != null)
            {
                using (var done = new ManualResetEvent(false))
                {
                    timer.Dispose(done);
                    done.WaitOne();
                }
                timer = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }

    public class WasapiLoopbackCapture : WasapiCapture
    {
    }
}

namespace CSCore.Streams
{
    using CSCore.SoundIn;

    /// <summary>
    /// Buffers what the capture device delivers; Read takes what is buffered, up to count bytes.
    /// </summary>
    public class SoundInSource : IWaveSource
    {
        private readonly ISoundIn soundIn;
        private readonly Queue<byte> buffered = new Queue<byte>();

        public event EventHandler<DataAvailableEventArgs> DataAvailable;

        public SoundInSource(ISoundIn soundIn)
        {
            this.soundIn = soundIn;
            soundIn.DataAvailable += (s, e) =>
            {
                lock (buffered)
                {
                    for (int i = 0; i < e.ByteCount; i++) buffered.Enqueue(e.Data[e.Offset + i]);
                }
                DataAvailable?.Invoke(this, e);
            };
        }

        public WaveFormat WaveFormat
        {
            get { return soundIn.WaveFormat; }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (buffered)
            {
                int n = Math.Min(count, buffered.Count);
                for (int i = 0; i < n; i++) buffer[offset + i] = buffered.Dequeue();
                return n;
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace CSCore.MediaFoundation
{
    /// <summary>
    /// Encodes the PCM written to it into a file by piping it to ffmpeg.
    /// </summary>
    public class MediaFoundationEncoder : IDisposable
    {
        private readonly Process ffmpeg;
        private readonly Stream input;

        private MediaFoundationEncoder(WaveFormat format, string filename, string codecOptions)
        {
            string pathFfmpeg = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\ffmpeg.exe";
            string args = string.Format("-y -f s{0}le -ar {1} -ac {2} -i - {3} \"{4}\"", format.BitsPerSample, format.SampleRate, format.Channels, codecOptions, filename);
            ffmpeg = Process.Start(new ProcessStartInfo(pathFfmpeg, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardError = true
            });
            ffmpeg.ErrorDataReceived += (s, e) => { };
            ffmpeg.BeginErrorReadLine();
            input = ffmpeg.StandardInput.BaseStream;
        }

        public static MediaFoundationEncoder CreateAACEncoder(WaveFormat sourceFormat, string targetFilename, int defaultBitRate = 192000)
        {
            return new MediaFoundationEncoder(sourceFormat, targetFilename, "-c:a aac -b:a " + defaultBitRate);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            input.Write(buffer, offset, count);
        }

        /// <summary>
        /// Closes the input and waits until the file is complete.
        /// </summary>
        public void Dispose()
        {
            input.Close();
            ffmpeg.WaitForExit();
        }
    }
}
