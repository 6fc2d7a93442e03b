using System;
using System.Runtime.InteropServices;

namespace RalvaBex
{
    /// <summary>
    /// Windows messages a second start sends to bring the running instance to the front. Both
    /// values are constants: a user32 call in a static initializer stops Mono before Main runs.
    /// </summary>
    internal static class NativeMethods
    {
        public const int HWND_BROADCAST = 0xffff;
        public const int WM_SHOWME = 0x8001;

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    }
}
