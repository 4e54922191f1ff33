/*
 * Implements IDentrixMachine over the real Windows APIs. It covers the 32-bit registry view of one
 * settings key, file checks and version resources, and the current token's administrator role. It
 * also sets the process working directory, loads native libraries through LoadLibraryExW, and runs
 * hidden child processes via ToolRunner. Every registry read goes through ReadValue, which yields
 * null for a missing key or a non-string value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// The Windows machine a Dentrix PC is: the registry, the program files
    /// directory, native library loading, and child processes. Excluded from
    /// coverage because calling it needs a real PC.
    [ExcludeFromCodeCoverage(Justification = "Only calls the Windows registry, LoadLibraryEx, the version resource reader, and child processes, which need a real PC; WindowsDentrixMachineTests still runs FileVersion against real files.")]
    internal sealed class WindowsDentrixMachine : IDentrixMachine
    {
        private const string DentrixKey = @"Software\Dentrix Dental Systems, Inc.\Dentrix\General";

        // Resolves the library's own dependencies from its directory.
        private const uint LoadWithAlteredSearchPath = 0x00000008;

        public string ProgramFilesX86 =>
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        /// <summary>
        /// Both entries are returned, current user first, and either may be null; choosing among
        /// them is left to the caller.
        /// </summary>
        public IEnumerable<string> RegistryExePaths()
        {
            return new[]
            {
                ReadValue(RegistryHive.CurrentUser, "ExePath"),
                ReadValue(RegistryHive.LocalMachine, "ExePath"),
            };
        }

        public string RegistryGeneralValue(string name)
        {
            // Current user wins over local machine. A null, empty or whitespace-only value falls
            // through to the next hive, and null is returned when neither hive has one.
            foreach (RegistryHive hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                string value = ReadValue(hive, name);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }

            return null;
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public Version FileVersion(string path)
        {
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(path);
            var version = new Version(
                info.FileMajorPart,
                info.FileMinorPart,
                info.FileBuildPart,
                info.FilePrivatePart);
            // A file whose version parts all read zero, as when it carries no version resource,
            // gives null instead of 0.0.0.0.
            return version == new Version(0, 0, 0, 0) ? null : version;
        }

        public bool IsElevated()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public void SetCurrentDirectory(string directory)
        {
            Environment.CurrentDirectory = directory;
        }

        public int LoadLibrary(string path)
        {
            IntPtr handle = NativeMethods.LoadLibraryExW(
                path,
                IntPtr.Zero,
                LoadWithAlteredSearchPath);
            // Zero means loaded; otherwise this is the Win32 error, readable only because the
            // import sets SetLastError. The handle is not kept or freed, so the library stays
            // loaded for the process.
            return handle == IntPtr.Zero ? Marshal.GetLastWin32Error() : 0;
        }

        public int? RunTool(string path, string workingDirectory, int timeoutMilliseconds)
        {
            return ToolRunner.Run(path, string.Empty, workingDirectory, timeoutMilliseconds);
        }

        private static string ReadValue(RegistryHive hive, string name)
        {
            // Registry32 reads the 32-bit view, so on 64-bit Windows the value is looked up where
            // 32-bit programs write it.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(DentrixKey))
            {
                return key?.GetValue(name) as string;
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern IntPtr LoadLibraryExW(string fileName, IntPtr reserved, uint flags);
        }
    }
}
