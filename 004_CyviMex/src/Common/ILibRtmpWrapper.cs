/*
 * Wraps a native RTMP session reached through an IntPtr handle. Alloc returns that handle, and the
 * per-session members take it: setup, connect, stream, read, pause, status queries, close and
 * free.
 */
using System;

namespace CyviMex.Common
{
    public interface ILibRtmpWrapper
    {
        int LibVersion();
        IntPtr Alloc();
        void Free(IntPtr rtmp);
        void Init(IntPtr rtmp);
        void Close(IntPtr rtmp);

        void EnableWrite(IntPtr rtmp);

        int SetupUrl(IntPtr rtmp, IntPtr url);
        void LogSetLevel(int logLevel);

        int Connect(IntPtr rtmp, IntPtr cp);
        int ConnectStream(IntPtr rtmp, int seekTime);

        int Read(IntPtr rtmp, byte[] buffer, int size);
        int Pause(IntPtr rtmp, int doPause);

        bool IsConnected(IntPtr rtmp);
        bool IsTimedout(IntPtr rtmp);
        double GetDuration(IntPtr rtmp);
    }
}
