/*
 * Runs work on a thread-pool thread through a BackgroundWorker handed to it, so the work can
 * report progress and check for cancellation. Completed follows only when the work ended without
 * an exception; any exception is written to the debug log instead. Constrain clamps a value into a
 * range.
 */
using System;
using System.ComponentModel;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
    /// <summary>Runs work on a background thread; completed runs on the caller's thread once the work succeeded.</summary>
    public static class SdBackgroundWorker
    {
        public static BackgroundWorker Do(Action<BackgroundWorker> work, Action completed = null)
        {
            var bw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bw.DoWork += (s, e) => work(bw);
            bw.RunWorkerCompleted += (s, e) =>
            {
                // DoWork never sets e.Cancel, so an OperationCanceledException from CheckForCancel
                // arrives here as e.Error: it is logged and completed is skipped.
                if (e.Error != null)
                    DebugLog.Current.Write(e.Error.ToString());
                else if (!e.Cancelled && completed != null)
                    completed();
            };
            bw.RunWorkerAsync();
            return bw;
        }

        public static BackgroundWorker Do(Action work, Action completed)
        {
            return Do(bw => work(), completed);
        }

        /// <summary>Throws OperationCanceledException once cancellation was asked for.</summary>
        public static void CheckForCancel(this BackgroundWorker bw)
        {
            if (bw.CancellationPending) throw new OperationCanceledException();
        }

        public static long Constrain(this long value, long min, long max)
        {
            // Min, then Max: 15 in 0..10 gives 10 and -3 gives 0; when min exceeds max, min wins.
            return Math.Max(min, Math.Min(max, value));
        }

        public static int Constrain(this int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
