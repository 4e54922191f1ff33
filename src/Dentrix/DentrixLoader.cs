using System;
using System.IO;
using Weldato.Dentrix.Core.Logging;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// Everything that touches the Dentrix install while the bridge starts:
    /// finding the directory, pointing the working directory at it, loading
    /// Dentrix.API.dll, and asking which version is there. A Dentrix that
    /// lacks the version export throws EntryPointNotFoundException, which is
    /// logged as a failed load. Each failure is logged where it is noticed.
    ///
    /// The working directory is set before LoadLibrary.
    internal static class DentrixLoader
    {
        /// <summary>
        /// Returns null, after logging, when Dentrix cannot be found, the library does not load, or
        /// the version export is missing; a caller must treat null as "no usable install", not as
        /// an error to rethrow.
        /// </summary>
        internal static DentrixInstall Load(IDentrixMachine machine, IDentrixApi api, BridgeLog log)
        {
            string? directory = DentrixInstall.FindDirectory(
                machine.RegistryExePaths(),
                machine.ProgramFilesX86,
                machine.FileExists);
            if (directory == null)
            {
                log.Warn(LogEvent.DentrixNotFound, new LogFields());
                return null;
            }

            // Must come before LoadLibrary: the working directory is set to the install directory
            // first, and moving it after the load would change that order.
            machine.SetCurrentDirectory(directory);
            // Zero means loaded; any other value is the Win32 error code from the failed load,
            // kept in the log.
            int error = machine.LoadLibrary(Path.Combine(directory, DentrixInstall.ApiLibrary));
            if (error != 0)
            {
                log.Error(LogEvent.DentrixLoadFailed, new LogFields { Win32Error = error });
                return null;
            }

            try
            {
                // Only a missing export is caught here; any other exception from the version call
                // propagates to the caller.
                string version = api.GetDentrixVersion();
                return new DentrixInstall(
                    version,
                    machine.FileVersion(Path.Combine(directory, DentrixInstall.ApiLibrary)),
                    directory);
            }
            catch (EntryPointNotFoundException exception)
            {
                log.Error(LogEvent.DentrixLoadFailed, BridgeLog.ForException(exception));
                return null;
            }
        }
    }
}
