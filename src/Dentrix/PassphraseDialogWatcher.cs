using System;
using System.Threading;
using Weldato.Dentrix.Core.Logging;
using Weldato.Dentrix.Core.Protocol;

namespace Weldato.Dentrix.Core.Dentrix
{
    /// Watches the registration sequence for Dentrix's credential dialog on a
    /// background thread, so the clinic can tell that registration is waiting
    /// on them rather than hanging. A hidden dialog is revealed, and the
    /// dialog's appearance is reported once as progress.
    internal sealed class PassphraseDialogWatcher : IDisposable
    {
        /// <summary>
        /// Interval between checks; also how long Dispose may wait for the loop to notice the stop
        /// signal.
        /// </summary>
        internal const int PollMilliseconds = 100;

        private readonly IPassphraseDialog dialog;
        private readonly FrameWriter frames;
        private readonly BridgeLog log;
        private readonly ManualResetEvent stop = new ManualResetEvent(false);
        private readonly Thread thread;

        internal PassphraseDialogWatcher(IPassphraseDialog dialog, FrameWriter frames, BridgeLog log)
        {
            this.dialog = dialog;
            this.frames = frames;
            this.log = log;
            thread = new Thread(Watch) { IsBackground = true, Name = "PassphraseDialogWatcher" };
            thread.Start();
        }

        public void Dispose()
        {
            // Signal before Join, or the loop would keep waiting; the event is disposed only after
            // the thread has exited, since the thread still waits on it.
            stop.Set();
            thread.Join();
            stop.Dispose();
        }

        private void Watch()
        {
            bool reported = false;
            // A do-while, so the dialog is checked once immediately before the first wait.
            do
            {
                PassphraseDialogState state = dialog.RevealIfHidden();
                // Logged on every poll that reveals a hidden dialog, which can happen more than
                // once.
                if (state == PassphraseDialogState.Revealed)
                {
                    log.Info(LogEvent.PassphraseDialogShown, new LogFields());
                }

                // Progress is sent at most once per watcher, whether the dialog was found hidden
                // or already visible.
                if (state != PassphraseDialogState.NotPresent && !reported)
                {
                    frames.Progress(RegisterStage.PassphraseDialog);
                    reported = true;
                }
            }
            while (!stop.WaitOne(PollMilliseconds));
        }
    }
}
