/*
 * Signature for log callbacks, with severity levels ordered from Critical up to All.
 */
namespace CyviMex.Common
{
    public delegate void LogCallback(LogLevel logLevel, string message);

    public enum LogLevel
    {
        Critical,
        Error,
        Warning,
        Info,
        Debug,
        Debug2,
        All,
    }
}
