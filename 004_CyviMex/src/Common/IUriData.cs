/*
 * Describes a stream address as a read-only Uri and live-stream flag plus settable RTMP options
 * (app, play path, SWF check, buffer, timeout, token, conn), with ToUri giving a string form.
 */
using System;

namespace CyviMex.Common
{
    public interface IUriData
    {
        Uri Uri { get; }
        bool IsLiveStream { get; }

        string TcUri { get; set; }
        string App { get; set; }
        string PlayPath { get; set; }
        string SwfUri { get; set; }
        bool? VerifySwf { get; set; }
        string FlashVersion { get; set; }

        string Buffer { get; set; }
        string Timeout { get; set; }
        string Token { get; set; }

        string Conn { get; set; }

        string ToUri();
        
    }
}
