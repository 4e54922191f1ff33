using System;
using System.Diagnostics;

namespace Weldato.Dentrix.Core.Database
{
    /// The time one request may take, counted from Start. The database
    /// timeouts are what is left of it, so a request cannot outlive its
    /// allowance through retries.
    internal sealed class RequestBudget
    {
        private readonly TimeSpan allowance;
        private readonly Stopwatch elapsed = Stopwatch.StartNew();

        public RequestBudget(TimeSpan allowance)
        {
            this.allowance = allowance;
        }

        /// True while at least one second is left.
        internal bool CanStartCall => Left >= TimeSpan.FromSeconds(1);

        internal int ConnectionTimeoutSeconds => SecondsLeft();

        internal int QueryTimeoutSeconds => SecondsLeft();

        private TimeSpan Left => allowance - elapsed.Elapsed;

        internal void Start()
        {
            elapsed.Restart();
        }

        /// The whole seconds left, rounded up; HYT00, as a driver timeout
        /// would give, once none is left.
        private int SecondsLeft()
        {
            TimeSpan left = Left;
            if (left <= TimeSpan.Zero)
            {
                throw new PracticeDatabaseException(
                    "The practice database request deadline expired.",
                    "HYT00");
            }

            return (int)Math.Ceiling(left.TotalSeconds);
        }
    }
}
