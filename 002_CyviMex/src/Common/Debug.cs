using System;

namespace CyviMex.Common
{
    /// <summary>
    /// どのツールの出力かを付けてコンソールに書く
    /// </summary>
    enum ToolType
    {
        RecRadio
    }

    static class Debug
    {
        public static void WriteConsole(ToolType tool, string message)
        {
            Console.WriteLine("[" + tool + "] " + message);
        }
    }
}
