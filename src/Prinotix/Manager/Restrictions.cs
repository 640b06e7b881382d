using System;
using System.Collections.Concurrent;
using System.Threading;
using Prinotix.Proxy;

namespace Prinotix.Manager
{
    /// <summary>Limits on the work the window starts in the background.</summary>
    public static class Restrictions
    {
        /// <summary>
        /// The queue of the explorer's background reads (catalogue data, previews): one job at a time, in the
        /// order they came, on a thread of its own, so reads of the same items never overlap.
        /// </summary>
        public static class LogicQueue
        {
            private static readonly BlockingCollection<Action> Jobs = new BlockingCollection<Action>();
            private static readonly Lazy<Thread> Worker = new Lazy<Thread>(() =>
            {
                var thread = new Thread(Run) { IsBackground = true, Name = "LogicQueue" };
                thread.Start();
                return thread;
            });

            public static void AddQueue<T>(Action<T> job, T argument) => Add(() => job(argument));

            public static void AddQueue<T1, T2>(Action<T1, T2> job, T1 first, T2 second) => Add(() => job(first, second));

            private static void Add(Action job)
            {
                _ = Worker.Value;
                Jobs.Add(job);
            }

            private static void Run()
            {
                foreach (var job in Jobs.GetConsumingEnumerable())
                {
                    try
                    {
                        job();
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.Error(ex);
                    }
                }
            }
        }
    }
}
