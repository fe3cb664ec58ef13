// Stand-in for LibMPlayerCommon (an mplayer wrapper, not served here): drives an mplayer process
// in slave mode with the members the player bar calls. The window handle and back end are kept
// only to match the callers; sound is all the player bar needs.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace LibMPlayerCommon
{
    public enum MplayerBackends
    {
        Directx,
        OpenGL,
        SDL
    }

    public enum MediaStatus
    {
        Stopped,
        Playing,
        Paused
    }

    public class MplayerEvent : EventArgs
    {
        public string Message { get; private set; }

        public MplayerEvent(string message)
        {
            Message = message;
        }
    }

    public class MplayerPositionEvent : EventArgs
    {
        public double Value { get; private set; }

        public MplayerPositionEvent(double value)
        {
            Value = value;
        }
    }

    public class MPlayer
    {
        private readonly string mplayerPath;
        private readonly string extraOptions;
        private Process process;
        private Timer positionTimer;
        private double length;
        private double startTime;
        private double position;
        private readonly AutoResetEvent answered = new AutoResetEvent(false);

        public event EventHandler<MplayerEvent> Finalfile;
        public event EventHandler<MplayerEvent> VideoExited;
        public event EventHandler<MplayerPositionEvent> CurrentPosition;

        public MediaStatus CurrentStatus { get; private set; } = MediaStatus.Stopped;

        public bool MplayerRunning
        {
            get { return process != null && !process.HasExited; }
        }

        public MPlayer(int hwnd, MplayerBackends backend, string mplayerPath, bool loadMplayer, string extraOptions)
        {
            this.mplayerPath = mplayerPath;
            this.extraOptions = extraOptions;
        }

        public void InitializeMplayerAndPlay(string uri, string startOption = "")
        {
            Quit();
            length = 0;
            startTime = 0;
            position = 0;
            var psi = new ProcessStartInfo(mplayerPath, "-slave -quiet " + extraOptions + " " + startOption + " \"" + uri + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            process = new Process { StartInfo = psi, EnableRaisingEvents = true };
            process.OutputDataReceived += (s, e) => ReadLine(e.Data);
            process.Exited += (s, e) =>
            {
                CurrentStatus = MediaStatus.Stopped;
                VideoExited?.Invoke(this, new MplayerEvent(process.ExitCode.ToString()));
            };
            process.Start();
            process.BeginOutputReadLine();
            CurrentStatus = MediaStatus.Playing;
            positionTimer = new Timer(o =>
            {
                if (CurrentStatus == MediaStatus.Playing && Send("get_time_pos") && answered.WaitOne(1000))
                {
                    CurrentPosition?.Invoke(this, new MplayerPositionEvent(position));
                }
            }, null, 1000, 1000);
        }

        public void Play(string uri)
        {
            InitializeMplayerAndPlay(uri);
        }

        private void ReadLine(string line)
        {
            if (line == null) return;
            if (line.StartsWith("ANS_TIME_POSITION=")) { position = ParseNumber(line); answered.Set(); }
            else if (line.StartsWith("ANS_LENGTH=")) { length = ParseNumber(line); answered.Set(); }
            else if (line.StartsWith("ANS_stream_start=")) { startTime = ParseNumber(line); answered.Set(); }
            else if (line.StartsWith("EOF code:"))
            {
                CurrentStatus = MediaStatus.Stopped;
                Finalfile?.Invoke(this, new MplayerEvent(line.Substring("EOF code:".Length)));
            }
        }

        private static double ParseNumber(string line)
        {
            double value;
            double.TryParse(line.Substring(line.IndexOf('=') + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }

        private bool Send(string command)
        {
            if (!MplayerRunning) return false;
            try
            {
                // pausing_keep keeps a paused player paused while it answers
                process.StandardInput.WriteLine("pausing_keep " + command);
                process.StandardInput.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private double Ask(string command, Func<double> read)
        {
            answered.Reset();
            if (Send(command)) answered.WaitOne(1000);
            return read();
        }

        public double CurrentPlayingFileLength()
        {
            return Ask("get_time_length", () => length);
        }

        public double CurrentPlayingFileStartTime()
        {
            return Ask("get_property stream_start", () => startTime);
        }

        public double GetCurrentPosition()
        {
            return Ask("get_time_pos", () => position);
        }

        public void MovePosition(int seconds)
        {
            Send("seek " + seconds + " 2");
        }

        public void Pause()
        {
            if (!MplayerRunning) return;
            process.StandardInput.WriteLine("pause");
            CurrentStatus = CurrentStatus == MediaStatus.Paused ? MediaStatus.Playing : MediaStatus.Paused;
        }

        public void Mute()
        {
            Send("mute");
        }

        public void Volume(int volume)
        {
            Send("volume " + volume + " 1");
        }

        public void SetSpeed(string speed)
        {
            Send("speed_set " + speed);
        }

        public void Stop()
        {
            Send("stop");
            CurrentStatus = MediaStatus.Stopped;
        }

        public void Quit()
        {
            positionTimer?.Dispose();
            positionTimer = null;
            if (MplayerRunning)
            {
                Send("quit");
                if (!process.WaitForExit(2000)) process.Kill();
            }
            CurrentStatus = MediaStatus.Stopped;
        }
    }
}
