/*
 * Polls sensor data in a background loop until cancelled. It walks the circuits one at a time,
 * refreshing each sensor's data and opening count in turn. After each full pass over the circuits
 * it reads relay service data and counters through ScrServiceDataService, raises them as events,
 * then waits two seconds. Start keeps its CancellationTokenSource in a shared field; Stop and
 * Dispose cancel it, and the loop clears the field itself on exit so IsRunning turns false. The
 * caller's pause callback is checked before every sensor, and a timeout on a single read is logged
 * without ending the loop.
 */
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Results;
using Selvinix.ISD.Diagnostic.Structures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Selvinix.ISD.Diagnostic.Services
{
    public class DataRefreshService : IDisposable
    {
        /// <summary>
        /// All three arguments are required. The circuit sequence is stored as given and enumerated
        /// again on every step, so each pass sees its current contents.
        /// </summary>
        public DataRefreshService(IEnumerable<Circuit> circuits, Func<bool> shouldPauseFunction, ScrServiceDataService scrServiceDataService)
        {
            Circuits = circuits ?? throw new ArgumentNullException(nameof(circuits));

            _shouldPause = shouldPauseFunction ?? throw new ArgumentNullException(nameof(shouldPauseFunction));
            ScrServiceDataService = scrServiceDataService ?? throw new ArgumentNullException(nameof(scrServiceDataService));
        }
        public IEnumerable<Circuit> Circuits { get; }
        protected ScrServiceDataService ScrServiceDataService { get; }

        /// <summary>
        /// True only from Start until the source is cancelled, or cleared by Stop or by the loop's
        /// own exit; a run that ended on an unexpected exception also reports false because its
        /// finally block cancels the source.
        /// </summary>
        public bool IsRunning => _cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested;

        /// <summary>
        /// Both events are raised from the background loop after ConfigureAwait(false) awaits, so
        /// handlers run on a thread-pool thread and must marshal to a UI thread themselves.
        /// </summary>
        public event EventHandler<ScrCountsResult> ScrCountsReceived;
        protected void OnScrCountsReceived(ScrCountsResult result) => ScrCountsReceived?.Invoke(this, result);
        public event EventHandler<ScrServiceData> ScrServiceDataReceived;
        protected void OnScrServiceDataReceived(ScrServiceData data) => ScrServiceDataReceived?.Invoke(this, data);

        private CancellationTokenSource _cancellationTokenSource;
        private readonly Func<bool> _shouldPause;

        public void Start()
        {
            // Only one run per instance at a time; after Stop, Start may be called again.
            if (IsRunning)
                throw new InvalidOperationException("Die Daten werden bereits aktualisiert.");

            this.Log("Starte...");

            // The source is also kept in a local so the loop and its finally block keep using
            // their own source even if Stop or a later Start replaces the field.
            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;

            // StartNew with an async lambda returns a task wrapping the inner task, and that task
            // is discarded, so every failure has to be handled inside the lambda; LongRunning only
            // covers the code before the first await.
            _ = Task.Factory.StartNew(async () =>
                {
                    var cancellationToken = cancellationTokenSource.Token;

                    try
                    {
                        try
                        {
                            int circuitId = 0;
                            var refreshInterval = TimeSpan.FromSeconds(2);
                            // Probed once per start: a null result or a timeout means the configured
                            // device has no relay counters, and the per-pass relay reads are skipped
                            // for the whole run.
                            var hasCounts = false;
                            try
                            {
                                // Exceptions other than a timeout are not caught here and end the
                                // run through the outer handlers.
                                hasCounts = await ScrServiceDataService.GetCountsAsync().ConfigureAwait(false) != null;
                            }
                            catch (TimeoutException)
                            {
                                this.Log(LogLevel.Error, "Timeout beim Abfragen der Relais-Zähler");
                            }

                            while (!cancellationToken.IsCancellationRequested)
                            {
                                // ElementAtOrDefault yields null once the index is past the end,
                                // for example when Circuits is empty; a null or busy circuit is
                                // skipped for this step.
                                var circuit = Circuits.ElementAtOrDefault(circuitId);

                                if (circuit?.IsBusy == false)
                                {
                                    // The sensors are copied so the inner loop indexes a fixed
                                    // snapshot for this circuit.
                                    var sensors = circuit.Sensors.ToArray();
                                
                                    for (int sensorId = 0; sensorId < sensors.Length; sensorId++)
                                    {

                                        var sensor = sensors[sensorId];

                                        if (cancellationToken.IsCancellationRequested)
                                        {
                                            this.Log("Wir brechen hier mittendrin ab!");
                                            break;
                                        }

                                        // Der Und-Schalter pausiert hier so lange, bis das Pausieren im UI deaktiviert wird.
                                        if (_shouldPause())
                                        {
                                            this.Log("<pausiert>");
                                            // While paused, every remaining sensor is skipped
                                            // without delay, so the loop keeps cycling through the
                                            // circuits and only the two-second wait at the end of
                                            // each pass slows it down.
                                            continue;
                                        }

                                        try
                                        {
                                            // The two reads are independent: a timeout on the data
                                            // read is logged and the opening count is still
                                            // requested.
                                            await sensor.RefreshDataAsync().ConfigureAwait(false);
                                        }
                                        catch (TimeoutException)
                                        {
                                            // IDs are logged one-based, e.g. sensor ID 0 in
                                            // circuit ID 2 appears as sensor 1 in circuit 3.
                                            this.Log(LogLevel.Error, $"Timeout beim Abfragen der Sensordaten für Sensor {sensor.ID + 1} in Diagnosekreis {circuit.ID + 1}");
                                        }

                                        try
                                        {
                                            await sensor.RefreshOpeningCountAsync().ConfigureAwait(false);
                                        }
                                        catch (TimeoutException)
                                        {
                                            this.Log(LogLevel.Error, $"Timeout beim Abfragen der Öffnungsanzahl für Sensor {sensor.ID + 1} in Diagnosekreis {circuit.ID + 1}");
                                        }
                                    }
                                }

                                // Pre-increments the index and checks whether any circuit remains
                                // after it. With three circuits, stepping from index 2 to 3 leaves
                                // none, so the index wraps to 0 and the end-of-pass work runs.
                                if (!Circuits.Skip(++circuitId).Any())
                                {
                                    circuitId = 0;

                                    if (hasCounts)
                                    {
                                        // Die ZählerData (Kreis und Feedback) können wir nach eigenen Regeln abfragen und ans UI delegieren,
                                        // denn dieser Dienst hier dient hauptsächlich für die Sensoren + Öffnungsanzahl...
                                        try
                                        {
                                            // Service data is raised before the counts are read,
                                            // so a timeout on the counts read still leaves this
                                            // pass's service data event delivered.
                                            var data = await ScrServiceDataService.GetServiceDataAsync().ConfigureAwait(false);
                                            OnScrServiceDataReceived(data);

                                            var counts = await ScrServiceDataService.GetCountsAsync().ConfigureAwait(false);
                                            OnScrCountsReceived(counts);
                                        }
                                        catch (TimeoutException)
                                        {
                                            this.Log(LogLevel.Error, "Timeout beim Abfragen der Relais-Servicedaten");
                                        }
                                    }

                                    // Cancelling during this wait throws
                                    // OperationCanceledException, which ends the run through the
                                    // handler below.
                                    await Task.Delay(refreshInterval, cancellationToken).ConfigureAwait(false);
                                }
                            }

                            this.Log("Fertig!");
                        }
                        catch (OperationCanceledException)
                        {
                            // Wir wurden abgebrochen und das ist o.k...
                            this.Log("Abbruch!");
                        }
                        catch (TimeoutException)
                        {
                        }
                        catch (Exception ex)
                        {
                            // In allen anderen Ausnahmefällen, brechen wir aber trotzdem die Abfrage hier ab...
                            this.Log(LogLevel.Error, ex.ToDetailledString());
                        }
                    }
                    finally
                    {
                        this.Log($"Finally! {nameof(cancellationToken.IsCancellationRequested)} = {cancellationToken.IsCancellationRequested}");
                        // Cancelling before disposing makes IsRunning false for anyone still
                        // reading the field before it is cleared below.
                        cancellationTokenSource?.Cancel();
                        cancellationTokenSource?.Dispose();

                        // Nur auf NULL setzen, falls es noch das gleiche Objekt in der Instanz-Variablen ist,
                        // da es möglicherweise bereits überschrieben wurde...
                        if (_cancellationTokenSource == cancellationTokenSource)
                        {
                            _cancellationTokenSource = null;
                        }
                    }
                },
                TaskCreationOptions.LongRunning).ConfigureAwait(false); // Just invoke and ignore...
        }

        /// <summary>
        /// Stop clears the field at once, so Start can be called again before the old loop has
        /// finished; that old loop keeps its own source and will not clear the new one.
        /// </summary>
        public void Stop()
        {
            this.Log("Stoppe...");

            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }

        /// <summary>
        /// Cancels the run but leaves the field set; the loop's finally block clears it later if it
        /// still holds the same source.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        }
    }
}
