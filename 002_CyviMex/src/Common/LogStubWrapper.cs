/*
 * Imports three cdecl functions from libs\logstub.dll: socket set-up, socket clean-up, and
 * registration of a managed LogCallback with native code.
 */
using System.Runtime.InteropServices;

namespace CyviMex.Common
{
    class LogStubWrapper
    {
        [DllImport("libs\\logstub.dll", EntryPoint = "InitSockets", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitSockets();

        [DllImport("libs\\logstub.dll", EntryPoint = "CleanupSockets", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CleanupSockets();

        /// <summary>
        /// The delegate passed here must stay referenced while registered, because the marshaller
        /// does not keep it alive.
        /// </summary>
        [DllImport("libs\\logstub.dll", EntryPoint = "SetLogCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetLogCallback(LogCallback logCallback);
    }
}
