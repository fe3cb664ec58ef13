/*
 * Declares two contracts. One turns a key and a string, bool, int or long value into one key/value
 * string, with a string variant that skips encoding. The other exposes an RTMP session through an
 * opaque IntPtr handle.
 */
using System;

namespace CyviMex.Common
{
    public interface IKeyValuePairBuilder
    {
        string BuildKeyValuePair(string key, string value);
        string BuildKeyValuePairNoEncode(string key, string value);
        string BuildKeyValuePair(string key, bool value);
        string BuildKeyValuePair(string key, int value);
        string BuildKeyValuePair(string key, long value);
    }

    public interface ILibRtmpWrapper
    {
        int LibVersion();

        /// <summary>
        /// Returns the handle that the per-session methods below take; Free releases it, and
        /// LibVersion and LogSetLevel need none.
        /// </summary>
        IntPtr Alloc();

        void Free(IntPtr rtmp);

        void Init(IntPtr rtmp);

        void Close(IntPtr rtmp);

        void EnableWrite(IntPtr rtmp);

        int SetupUrl(IntPtr rtmp, IntPtr url);

        void LogSetLevel(int logLevel);

        int Connect(IntPtr rtmp, IntPtr cp);

        int ConnectStream(IntPtr rtmp, int seekTime);

        int Read(IntPtr rtmp, Byte[] buffer, int size);

        int Pause(IntPtr rtmp, int doPause);

        bool IsConnected(IntPtr rtmp);

        bool IsTimedout(IntPtr rtmp);

        double GetDuration(IntPtr rtmp);
    }
}
