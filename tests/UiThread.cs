/*
 * Runs test actions one at a time on a single background STA thread that created an Eto
 * Application for the WinForms platform. Run queues an action, blocks the caller until it has
 * finished and rethrows any exception with its original stack trace, so a failed assertion fails
 * the calling test.
 */
using Eto;
using Eto.Forms;
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace SerialConnection.Tests
{
    /// <summary>
    /// One Application for the whole run, on one thread: Mono's Windows Forms keeps a message queue
    /// per thread, so every test does its UI work here.
    /// </summary>
    public static class UiThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static UiThread()
        {
            Thread thread = new Thread(() =>
            {
                new Application(Platforms.WinForms);
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            // As a background thread it doesn't keep the test process alive once the run ends.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    // Set after the catch, so the caller is released even when the action throws.
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                error.Throw();
            }
        }
    }
}
