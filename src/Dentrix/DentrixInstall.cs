using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// The Dentrix install the bridge loaded, and the versions its commands
    /// need.
    internal sealed class DentrixInstall
    {
        /// G6.2: RegisterUser and the connection string.
        internal static readonly Version RegistrationVersion = new Version(16, 2);

        internal static readonly Version ClinicalNotesVersion = new Version(17, 0);

        internal static readonly Version LastErrorVersion = new Version(17, 0);

        internal static readonly Version DocumentImportVersion = new Version(17, 2);

        internal const string ApiLibrary = "Dentrix.API.dll";

        private readonly string version;

        public DentrixInstall(string version, Version fileVersion, string directory)
        {
            this.version = version;
        }

        /// The first non-blank ExePath, then Dentrix under the 32-bit program
        /// files: the first of them whose directory holds the API library, or
        /// null when none does.
        internal static string FindDirectory(
            IEnumerable<string> exePaths,
            string programFilesX86,
            Func<string, bool> fileExists)
        {
            var candidates = new List<string>();
            string registered = exePaths.FirstOrDefault(path => !string.IsNullOrWhiteSpace(path));
            if (registered != null)
            {
                candidates.Add(registered);
            }

            candidates.Add(Path.Combine(programFilesX86, "Dentrix"));
            return candidates.FirstOrDefault(directory => fileExists(Path.Combine(directory, ApiLibrary)));
        }

        /// False when the API's version string is not a version at all.
        internal bool Supports(Version minimum)
        {
            return Version.TryParse(version, out Version parsed) && parsed >= minimum;
        }
    }
}
