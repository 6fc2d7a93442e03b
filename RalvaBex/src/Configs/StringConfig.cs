/*
 * Maps StringEnum keys to fixed paths, file names and a registry key, built once when the class is
 * first used.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RalvaBex.Configs
{
    internal static class StringConfig
    {
        /// <summary>
        /// Path is the folder of the running assembly, and WorkspaceFile sits in the application
        /// base directory. HelpFile and MeasurementPath are relative, and SubKey is a path under
        /// the Windows uninstall registry key.
        /// </summary>
        internal static readonly Dictionary<StringEnum, string> StringLookup = new Dictionary<StringEnum, string>
        {
            { StringEnum.Path, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) },
            { StringEnum.HelpFile, "RalvaBex Getting Started.pdf" },
            { StringEnum.WorkspaceFile, AppDomain.CurrentDomain.BaseDirectory + @"default.iws" },
            { StringEnum.SubKey, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\GarteniaSoft_is1" },
            { StringEnum.MeasurementPath, @"DataServer\measurements\" }
        };
    }
}
