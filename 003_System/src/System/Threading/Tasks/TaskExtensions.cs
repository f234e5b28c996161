namespace System.Threading.Tasks
{
    using Selvinix.Utilities.Exceptions;

    /// <summary>
    /// Erweitert Aufgaben um zusätzliche Methoden.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Gibt an, ob die Timeouts aktiviert sind.
        /// </summary>
        public static bool IsTimeoutEnabled { get; set; } = true;

        /// <summary>
        /// Liefert eine Aufgabe, die im besten Fall die gewünschte Eingabe zurückgibt, spätestens aber nach dem gegebenem Timeout fehlschlägt.
        /// </summary>
        /// <typeparam name="TResult">Der Eingabetyp</typeparam>
        /// <param name="task">Die Aufgabe, die getestet werden soll.</param>
        /// <param name="timeout">Der Timeout in Millisekunden.</param>
        /// <param name="cancellationTokenSource">Ein <see cref="CancellationTokenSource"/>, der nach einem Timeout gecancelt wird.</param>
        /// <returns><see cref="Task"/>, der entwerder nach Erfolg, einem Fehler oder dem Timeout abgeschlossen wird.</returns>
        public static Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, int timeout, CancellationTokenSource cancellationTokenSource = null)
        {
            // Milliseconds overload, e.g. 2500 becomes 2.5 seconds.
            return TimeoutAfter(task, TimeSpan.FromMilliseconds(timeout), cancellationTokenSource);
        }

        /// <summary>
        /// Liefert eine Aufgabe, die im besten Fall die gewünschte Eingabe zurückgibt, spätestens aber nach dem gegebenem Timeout fehlschlägt.
        /// </summary>
        /// <typeparam name="TResult">Der Eingabetyp</typeparam>
        /// <param name="task">Die Aufgabe, die getestet werden soll.</param>
        /// <param name="timeout">Der Timeout als <see cref="TimeSpan"/>.</param>
        /// <param name="cancellationTokenSource">Ein <see cref="CancellationTokenSource"/>, der nach einem Timeout gecancelt wird.</param>
        /// <returns><see cref="Task"/>, der entwerder nach Erfolg, einem Fehler oder dem Timeout abgeschlossen wird.</returns>
        public static Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout, CancellationTokenSource cancellationTokenSource = null)
        {
            // When timeouts are disabled globally, the original task is returned and is never
            // wrapped.
            if (IsTimeoutEnabled == false)
                return task;
            var complectionSource = new TaskCompletionSource<TResult>();
            Func<Task> action = async () =>
            {

                try
                {
                    using (var source = new CancellationTokenSource())
                    {
                        // Races the task against a delay. The delay token is cancelled on success
                        // so the timer is stopped.
                        if (await Task.WhenAny(task, Task.Delay(timeout, source.Token)) == task)
                        {
                            source.Cancel();
                            var completionSourceToSet = complectionSource;
                            // Await is used instead of Result, so a faulted or cancelled task goes
                            // to the catch with its original exception rather than wrapped in an
                            // AggregateException.
                            var result = await task;
                            completionSourceToSet.TrySetResult(result);
                            completionSourceToSet = null;
                        }
                        else
                        {
                            // The caller's source is cancelled only on timeout, and the returned
                            // task fails right away with TaskTimeoutException.
                            cancellationTokenSource?.Cancel();
                            complectionSource.TrySetException(new TaskTimeoutException(task, timeout));
                            // The task is still awaited after a timeout so that a later failure is
                            // observed and logged. TrySetException then has no effect, because the
                            // result is already set.
                            await task;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A cancelled task also ends up here, so the returned task faults rather than
                    // being marked cancelled.
                    task.Log(ex, LogLevel.Error, nameof(TimeoutAfter));
                    complectionSource.TrySetException(ex);
                }
            };
            // The race runs on the thread pool, and the caller only sees the completion source's
            // task.
            Task.Run(action);
            return complectionSource.Task;
        }

        /// <summary>
        /// Liefert eine Aufgabe, die im besten Fall die gewünschte Eingabe zurückgibt, spätestens aber nach dem gegebenem Timeout fehlschlägt.
        /// </summary>
        /// <param name="task">Die Aufgabe, die getestet werden soll.</param>
        /// <param name="timeout">Der Timeout in Millisekunden.</param>
        /// <param name="cancellationTokenSource">Ein <see cref="CancellationTokenSource"/>, der nach einem Timeout gecancelt wird.</param>
        /// <returns><see cref="Task"/>, der entwerder nach Erfolg, einem Fehler oder dem Timeout abgeschlossen wird.</returns>
        public static Task TimeoutAfter(this Task task, int timeout, CancellationTokenSource cancellationTokenSource = null)
        {
            // Milliseconds overload for non-generic tasks.
            return TimeoutAfter(task, TimeSpan.FromMilliseconds(timeout), cancellationTokenSource);
        }

        /// <summary>
        /// Liefert eine Aufgabe, die im besten Fall die gewünschte Eingabe zurückgibt, spätestens aber nach dem gegebenem Timeout fehlschlägt.
        /// </summary>
        /// <param name="task">Die Aufgabe, die getestet werden soll.</param>
        /// <param name="timeout">Der Timeout als <see cref="TimeSpan"/>.</param>
        /// <param name="cancellationTokenSource">Ein <see cref="CancellationTokenSource"/>, der nach einem Timeout gecancelt wird.</param>
        /// <returns><see cref="Task"/>, der entwerder nach Erfolg, einem Fehler oder dem Timeout abgeschlossen wird.</returns>
        public static Task TimeoutAfter(this Task task, TimeSpan timeout, CancellationTokenSource cancellationTokenSource = null)
        {
            if (IsTimeoutEnabled == false)
                return task;

            // The int type exists only to satisfy TaskCompletionSource. The value 1 carries no
            // meaning.
            var completionSource = new TaskCompletionSource<int>();
            Func<Task> action = async () =>
            {
                try
                {
                    using (var source = new CancellationTokenSource())
                    {
                        if (await Task.WhenAny(task, Task.Delay(timeout, source.Token)) == task)
                        {
                            source.Cancel();
                            // Awaiting the task passes a fault on to the caller.
                            await task;
                            completionSource.TrySetResult(1);
                        }
                        else
                        {
                            cancellationTokenSource?.Cancel();
                            // On timeout this fails immediately, then keeps waiting so that a
                            // later exception is logged.
                            completionSource.TrySetException(new TaskTimeoutException(task, timeout));
                            await task;
                        }
                    }
                }
                catch (Exception ex)
                {
                    task.Log(ex, LogLevel.Error, nameof(TimeoutAfter));
                    completionSource.TrySetException(ex);
                }
            };
            // Fire-and-forget: exceptions inside the lambda are caught and routed into the
            // completion source.
            Task.Run(action);
            return completionSource.Task;
        }
    }
}
