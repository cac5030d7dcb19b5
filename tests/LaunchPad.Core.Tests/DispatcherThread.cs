using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using LaunchPad.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LaunchPad.Core.Tests
{
    /// <summary>
    /// XBeeIO is one instance per process, bound to the dispatcher of the first thread that
    /// touches it (a new Field does). Every test that makes a Field runs on this one thread, which
    /// makes that instance first.
    /// </summary>
    internal static class DispatcherThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static DispatcherThread()
        {
            var thread = new Thread(() =>
            {
                // Under Mono a DispatcherObject only gets a Dispatcher when the thread's dispatcher
                // was read before the object was made.
                Dispatcher.CurrentDispatcher.ToString();
                XBeeIO.Instance.ToString();
                foreach (Action action in Work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Run(Action test)
        {
            ExceptionDispatchInfo failure = null;
            var done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                try
                {
                    test();
                }
                catch (Exception e)
                {
                    failure = ExceptionDispatchInfo.Capture(e);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
            if (failure != null)
                failure.Throw();
        }

        /// <summary>
        /// Pumps the dispatcher until the condition holds, for at most ten seconds.
        /// </summary>
        public static void PumpUntil(Func<bool> condition)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The condition did not come true in ten seconds.");
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(10);
            }
        }
    }
}
