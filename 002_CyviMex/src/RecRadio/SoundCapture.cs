/*
 * Records whatever the default output device is playing into an AAC file using CSCore. Rec starts
 * WASAPI loopback capture and converts it to stereo. It writes each chunk to a Media Foundation
 * encoder and reports elapsed time through MessageEvent. Rec returns as soon as capture starts.
 * Stop runs when the caller asks and also on Ctrl+C or process exit; it ends capture and disposes
 * the encoder, which closes the file.
 */
using CSCore.CoreAudioAPI;
using CSCore.SoundIn;
using CSCore.Streams;
using CSCore.Streams.Effects;
using CSCore.Win32;
using CSCore;
using CSCore.MediaFoundation;
using System;

namespace CyviMex.RecRadio
{
    class SoundCapture
    {
        WasapiCapture wasapiCapture;
        MediaFoundationEncoder encoder;
        public delegate void MessageMethodDelegate(TimeSpan ts);

        public event MessageMethodDelegate MessageEvent;

        public void Rec(string filename)
        {
            Console.CancelKeyPress += new ConsoleCancelEventHandler(closeHandler);
            System.AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename));

            wasapiCapture = new WasapiLoopbackCapture();
            wasapiCapture.Initialize();
            var soundInSource = new SoundInSource(wasapiCapture);

            var stereoSource = soundInSource.ToStereo();
            // 192000 is the AAC bitrate in bits per second.
            encoder = MediaFoundationEncoder.CreateAACEncoder(stereoSource.WaveFormat, filename, 192000);
            // The buffer holds one second of stereo audio, so each DataAvailable reads at most
            // that much.
            int bufferSize = stereoSource.WaveFormat.BytesPerSecond;
            var buffer = new byte[bufferSize];
            soundInSource.DataAvailable += (s, e) =>
            {
                int read = stereoSource.Read(buffer, 0, buffer.Length);
                encoder.Write(buffer, 0, read);
                // Reports wall-clock time since Start, not the amount of audio encoded.
                MessageEvent(DateTime.Now - startDt);
            };

            startDt = System.DateTime.Now;
            wasapiCapture.Start();
        }

        DateTime startDt;

        public void Stop()
        {
            // The null check turns repeated Stop calls, such as an explicit stop followed by
            // process exit, into no-ops.
            if (wasapiCapture != null)
            {
                wasapiCapture.Stop();
                encoder.Dispose();
                wasapiCapture.Dispose();
                wasapiCapture = null;
            }
        }
        protected void closeHandler(object sender, ConsoleCancelEventArgs args)
        {
            Stop();
        }
        protected void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            Stop();
        }
    }
}
