/*
 * Static helpers that pass file paths to the operating system. Folders and files are opened
 * through the shell after an existence check, and a failure is shown in a message box. Existing
 * files can be put on the clipboard as a file drop list. Files can also be opened in GarteniaSoft,
 * whose install folder is read from the registry.
 */
using Microsoft.Win32;
using NLog;
using RalvaBex.Configs;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RalvaBex.Handlers
{
    /// <summary>
    /// Hands measurement files to the desktop: open their folder or the file itself with the
    /// desktop's opener, put them on the clipboard, or open them in the measurement program.
    /// </summary>
    internal static class IOHandling
    {
        internal static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void OpenInExplorer(string file)
        {
            if (string.IsNullOrEmpty(file))
                return;
            // A relative path is first resolved against the current directory, so the folder
            // opened is the one that holds the file.
            ShellOpen(Path.GetDirectoryName(Path.GetFullPath(file)));
        }

        public static void OpenDB(string file)
        {
            ShellOpen(file);
        }

        public static void AddFileToClipboard(List<string> files)
        {
            var fileList = new StringCollection();
            // Paths of missing files are dropped; when none remain, the clipboard is left as it
            // was.
            fileList.AddRange(files.Where(File.Exists).ToArray());
            if (fileList.Count > 0)
            {
                Clipboard.SetFileDropList(fileList);
            }
        }

        /// <summary>
        /// Starts GarteniaSoft from its install folder (read from the registry) with the files as
        /// arguments; tells the user when it is not installed.
        /// </summary>
        public static void OpenInIviumsoft(List<string> files)
        {
            string program = null;
            try
            {
                // The registry view follows the operating system, not the process, so a 32-bit
                // process still reads the 64-bit key on 64-bit Windows.
                RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                using (var key = hklm.OpenSubKey(StringConfig.StringLookup[StringEnum.SubKey]))
                {
                    // The pattern only matches when the value exists and is a string; otherwise
                    // program stays null.
                    if (key?.GetValue("InstallLocation") is string location)
                        program = Path.Combine(location, "GarteniaSoft.exe");
                }
            }
            catch (Exception ex)
            {
                // A registry error is logged and then handled like a missing install, because
                // program is still null.
                logger.Error(ex, "Exception in OpenInIviumsoft");
            }
            if (program == null || !File.Exists(program))
            {
                MessageBox.Show("GarteniaSoft is not installed on this computer.", "Open in GarteniaSoft");
                return;
            }
            // Each path is wrapped in quotes, so a path with spaces stays one argument.
            Process.Start(program, string.Join(" ", files.Select(f => "\"" + f + "\"")));
        }

        private static void ShellOpen(string path)
        {
            // Checking first means a missing path gives a message instead of an exception from
            // Process.Start.
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                MessageBox.Show("Not found: " + path);
                return;
            }
            try
            {
                // With UseShellExecute the shell chooses the handler: a folder opens in the file
                // browser and a file in the program registered for its type.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBox.Show("Could not open " + path + ": " + ex.Message);
            }
        }
    }
}
