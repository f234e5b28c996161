using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Selvinix.Utilities
{
    /// <summary>
    /// Runs code on the UI thread through the dispatcher captured by <see cref="Initialize"/>.
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// The dispatcher of the UI thread; null until <see cref="Initialize"/> has run.
        /// </summary>
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Captures the dispatcher of the calling thread as the UI dispatcher. Call it once on the UI
        /// thread at application start.
        /// </summary>
        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs <paramref name="action"/> at once when called on the UI thread (or when no UI
        /// dispatcher has been captured), otherwise queues it on the UI thread and returns.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher == null || UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UIDispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Queues <paramref name="action"/> on the UI thread. The task completes when it has run and
        /// is cancelled when the dispatcher shuts down first. Without a UI dispatcher the action
        /// runs at once.
        /// </summary>
        public static Task RunAsync(Action action)
        {
            if (UIDispatcher == null)
            {
                action();
                return Task.CompletedTask;
            }

            return UIDispatcher.InvokeAsync(action).Task;
        }

        /// <summary>
        /// Queues <paramref name="function"/> on the UI thread. The task completes when the task
        /// that the function returns has completed. Without a UI dispatcher the function runs at
        /// once.
        /// </summary>
        public static Task RunAsync(Func<Task> function)
        {
            if (UIDispatcher == null)
            {
                return function();
            }

            return UIDispatcher.InvokeAsync(function).Task.Unwrap();
        }
    }
}
