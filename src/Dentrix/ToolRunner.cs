using System.Diagnostics;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// Runs Dentrix's own command-line programs and bounds the wait, because a
    /// tool can sit behind a dialog nobody reads. The tool runs hidden, with
    /// the given working directory.
    internal static class ToolRunner
    {
        /// After a forced kill, one more bounded wait before giving up.
        internal const int KillWaitMilliseconds = 5000;

        /// Returns the exit code, or null when the tool had to be killed.
        internal static int? Run(
            string fileName,
            string arguments,
            string workingDirectory,
            int timeoutMilliseconds)
        {
            // UseShellExecute true is needed for WindowStyle Hidden to take effect; arguments are
            // passed as given.
            var start = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = workingDirectory,
            };

            using (Process process = Process.Start(start))
            {
                if (process.WaitForExit(timeoutMilliseconds))
                {
                    return process.ExitCode;
                }

                // Null is returned even if the process has not exited after the second wait; the
                // exit code is never read after a kill.
                process.Kill();
                process.WaitForExit(KillWaitMilliseconds);
                return null;
            }
        }
    }
}
