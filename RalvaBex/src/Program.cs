/*
 * Keeps a single instance running by means of a named mutex. The first instance runs a
 * ProcessHandler on its arguments and releases the mutex once that returns. A later launch with
 * arguments kills one other process of the same name and then runs its own handler. A later launch
 * without arguments only broadcasts WM_SHOWME and exits.
 */
using RalvaBex;
using RalvaBex.Handlers;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace RalvaBex
{
    static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var mutex = new Mutex(true, "{B055D8CB-357C-484A-B654-0812D13F788B}", out var firstInstance);

            if (!firstInstance && args.Length > 0)
            {
                var processes = Process.GetProcessesByName(
                    AppDomain.CurrentDomain.FriendlyName.Remove(
                        AppDomain.CurrentDomain.FriendlyName.Length - 4));
                if (processes.Length > 1)
                {
                    // Excludes the current process and kills only the first other match.
                    processes
                        .Where(p => (p.Id != Process.GetCurrentProcess().Id))
                        .First().Kill();
                }

                new ProcessHandler(args);

                mutex.Dispose();
            }
            else if (firstInstance)
            {
                new ProcessHandler(args);

                mutex.ReleaseMutex();
            }
            else
            {
                NativeMethods.PostMessage(
                    (IntPtr)NativeMethods.HWND_BROADCAST,
                    NativeMethods.WM_SHOWME,
                    IntPtr.Zero,
                    IntPtr.Zero);
            }
        }
    }
}
