// Stand-in: the Windows PC Dentrix runs on. Its registry's General values are
// name=value lines in general.txt of the PC folder; files, the current
// directory and root's rights are this machine's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Weldato.Dentrix.Core.Dentrix;

namespace Weldato.Dentrix.StandIn
{
    internal sealed class StandInMachine : IDentrixMachine
    {
        // ERROR_MOD_NOT_FOUND
        private const int ModuleNotFound = 126;

        private readonly object gate = new object();

        public StandInMachine(string folder)
        {
            Folder = folder;
        }

        internal string Folder { get; }

        public string ProgramFilesX86 => Path.Combine(Folder, "Program Files (x86)");

        private string GeneralFile => Path.Combine(Folder, "general.txt");

        public IEnumerable<string> RegistryExePaths()
        {
            return new[] { RegistryGeneralValue("ExePath") };
        }

        public string RegistryGeneralValue(string name)
        {
            string value;
            return GeneralValues().TryGetValue(name, out value) ? value : null;
        }

        internal void SetGeneralValue(string name, string value)
        {
            lock (gate)
            {
                Dictionary<string, string> values = GeneralValues();
                values[name] = value;
                File.WriteAllLines(GeneralFile, values.Select(pair => pair.Key + "=" + pair.Value));
            }
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// The version the install folder records beside the library.
        public Version FileVersion(string path)
        {
            string recorded = Path.ChangeExtension(path, ".version");
            return File.Exists(recorded) ? Version.Parse(File.ReadAllText(recorded).Trim()) : null;
        }

        public bool IsElevated()
        {
            return Environment.UserName == "root";
        }

        public void SetCurrentDirectory(string directory)
        {
            Environment.CurrentDirectory = directory;
        }

        public int LoadLibrary(string path)
        {
            return File.Exists(path) ? 0 : ModuleNotFound;
        }

        private Dictionary<string, string> GeneralValues()
        {
            lock (gate)
            {
                return File.ReadAllLines(GeneralFile)
                    .Select(line => line.Split('=', 2))
                    .Where(pair => pair.Length == 2)
                    .ToDictionary(pair => pair[0], pair => pair[1]);
            }
        }
    }
}
