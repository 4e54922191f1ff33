using System;
using System.Collections.Generic;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// The PC Dentrix is installed on, as the loader and the bridge see it.
    internal interface IDentrixMachine
    {
        string ProgramFilesX86 { get; }

        /// Dentrix's ExePath values, current user first; any may be null.
        IEnumerable<string> RegistryExePaths();

        /// A value of Dentrix's General key, current user first; null when unset.
        string RegistryGeneralValue(string name);

        bool FileExists(string path);

        /// Null when the file has no version.
        Version FileVersion(string path);

        bool IsElevated();

        void SetCurrentDirectory(string directory);

        /// Zero when loaded, else the Win32 error code.
        int LoadLibrary(string path);
    }
}
