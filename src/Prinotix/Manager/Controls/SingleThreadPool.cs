using System;
using System.ComponentModel;
using System.Threading;

namespace Prinotix.Manager.Controls
{
    /// <summary>
    /// Runs one job at a time on a background thread for a list item (the explorer panel fills the
    /// material tree's previews with it): starting a job cancels the one before, progress and the
    /// end are reported on the thread that started it.
    /// </summary>
    public sealed class SingleThreadPool
    {
        private readonly object _lock = new object();
        private Thread _thread;
        private volatile bool _cancel;
        private object _item;
        private SynchronizationContext _context;

        public event ProgressChangedEventHandler ProgressChanged;
        public event EventHandler<RunThreadCompletedEventArgs> RunWorkerCompleted;

        public bool IsBusy => _thread != null && _thread.IsAlive;

        /// <summary>Whether the running job has been asked to stop.</summary>
        public bool CancellationPending => _cancel;

        /// <summary>Whether item is the one the running job works for, and the job goes on.</summary>
        public bool IsValid(object item) => !_cancel && ReferenceEquals(item, _item);

        /// <summary>Stops the job before, then runs work(item); options come back with the end.</summary>
        public void Start(Action<object> work, object item, object options)
        {
            Stop();
            lock (_lock)
            {
                _cancel = false;
                _item = item;
                _context = SynchronizationContext.Current ?? new SynchronizationContext();
                var context = _context;
                _thread = new Thread(() =>
                {
                    Exception error = null;
                    try
                    {
                        work(item);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    var args = new RunThreadCompletedEventArgs(item, options, _cancel, error);
                    context.Post(_ => RunWorkerCompleted?.Invoke(this, args), null);
                }) { IsBackground = true, Name = nameof(SingleThreadPool) };
                _thread.Start();
            }
        }

        /// <summary>Asks the running job to stop and waits a moment for it.</summary>
        public void Stop()
        {
            Thread thread;
            lock (_lock)
            {
                _cancel = true;
                thread = _thread;
            }
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(1000);
        }

        public void ReportProgress(int percentProgress, object userState = null)
        {
            var context = _context ?? new SynchronizationContext();
            context.Post(_ => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percentProgress, userState)), null);
        }
    }

    /// <summary>The end of a SingleThreadPool job: its item, the options it was started with, and how it ended.</summary>
    public sealed class RunThreadCompletedEventArgs : EventArgs
    {
        public RunThreadCompletedEventArgs(object item, object options, bool cancelled, Exception error)
        {
            Item = item;
            Options = options;
            Cancelled = cancelled;
            Error = error;
        }

        public object Item { get; }
        public object Options { get; }
        public bool Cancelled { get; }
        public Exception Error { get; }
    }
}
