using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace CyviMex.Common
{
    /// <summary>
    /// libs\rtmpgw.exe で RTMP ストリームをこのパソコンの HTTP ストリームとして中継する。
    /// 中継先は http://address:port/ 。
    /// </summary>
    public class Rtmpgw
    {
        public string pathRtmpgw = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\libs\\rtmpgw.exe";
        public string address = "127.0.0.1";
        public int port;

        private string options;
        private Process process;

        /// <summary>
        /// options は rtmpgw の RTMP 側の引数（--rtmp, --playpath, --app, --swfVfy, --live など）。空いているポートを選ぶ。
        /// </summary>
        public Rtmpgw(string options)
        {
            this.options = options;
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }

        public Process Start()
        {
            process = new Process();
            process.StartInfo.FileName = pathRtmpgw;
            process.StartInfo.Arguments = options + " --sport " + port.ToString();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.Start();
            return process;
        }
    }
}
