/*
 * Holds one mouse event as a type tag plus a MOUSEINPUT record, with fields named and ordered like
 * the Win32 INPUT and MOUSEINPUT structures.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace CyviMex.Common {
    struct INPUT {
        public int type;

        public MOUSEINPUT mi;
    }

    struct MOUSEINPUT {
        public int dx;

        public int dy;

        public int mouseData;

        public int dwFlags;

        public int time;

        public IntPtr dwExtraInfo;
    }
}
