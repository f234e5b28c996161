/*
 * Manages one serial connection to a sensor at 115200 baud, 8 data bits, no parity and one stop
 * bit, and keeps the list of serial ports current through WMI device change events. ConnectAsync
 * opens the port and starts a ResponseParsingService on the port's base stream. Each parsed packet
 * is logged and then pushed into a subject that is shared per connection. Every read or write
 * method checks IsConnected, builds a RequestSender over the same stream and subject, awaits the
 * reply under Timeout and converts it. UpdatePorts runs at construction and on each device
 * insertion or removal, and keeps AvailablePorts and Port consistent with each other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Results;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.Utilities;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.Services
{
    [DebuggerDisplay("{Port}, IsConnected = {IsConnected}")]
    internal class CommunicationService : ObservableObject, ICommunicationService
    {
        #region Fields

        /// <summary>
        /// Used as the port name when no real port is selected. CanConnect refuses it, so it is
        /// never opened.
        /// </summary>
        private const String DEFAULT_PORT = "COM";

        /// <summary>
        /// Win32_DeviceChangeEvent fires for any device arrival (EventType 2) or removal (EventType
        /// 3), not only for serial ports. UpdatePorts decides whether the serial port list actually
        /// changed.
        /// </summary>
        private readonly ManagementEventWatcher _serialPortInsertionWatcher;
        private readonly ManagementEventWatcher _serialPortRemovalWatcher;

        /// <summary>
        /// A new subject is created for each connection. Every packet the parser delivers is pushed
        /// into it, and it is passed to every RequestSender.
        /// </summary>
        private ISubject<IResponsePacket> _subject;
        private ResponseParsingService _responseParser;
        private IObservable<IResponsePacket> _responses;
        /// <summary>
        /// Disposing this subscription in CleanupResponseParser detaches the callbacks from the
        /// parser.
        /// </summary>
        private IDisposable _responseSubscription;

        private bool _disposed;
        /// <summary>
        /// Applied to every request through TimeoutAfter. The Timeout setter rejects values below
        /// 60 ms.
        /// </summary>
        private TimeSpan _timeout = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Starts empty, so the first UpdatePorts call treats any port it finds as a change and
        /// raises the notifications.
        /// </summary>
        private IEnumerable<String> _ports = new String[0];
        private readonly Object _portsLock = new Object();

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Created once for the lifetime of the service. Connect and disconnect only open and close
        /// it, and only its PortName changes.
        /// </summary>
        private SerialPort SerialPort { get; } = new SerialPort(DEFAULT_PORT, 115200, Parity.None, 8, StopBits.One);

        #endregion // Properties
        public CommunicationService()
        {
            // Runs before the watchers are set up, so AvailablePorts and Port are filled before
            // any device event can arrive.
            UpdatePorts();

            var insertionEvent = new WqlEventQuery(
                "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");

            var removalEvent = new WqlEventQuery(
                "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");

            _serialPortInsertionWatcher = new ManagementEventWatcher(insertionEvent);
            _serialPortRemovalWatcher = new ManagementEventWatcher(removalEvent);

            // These handlers run on WMI threads, not the UI thread. UpdatePorts may disconnect and
            // change Port from there.
            _serialPortInsertionWatcher.EventArrived += (sender, e) =>
            {
                this.Log(LogLevel.Info, "Neuer COM-Port erkannt.");
                this.UpdatePorts();
            };

            _serialPortRemovalWatcher.EventArrived += (sender, e) =>
            {
                this.Log(LogLevel.Info, "COM-Port entfernt.");
                this.UpdatePorts();
            };

            // Listening starts only after both handlers are attached, so no event is missed by a
            // handler that is not yet registered.
            _serialPortInsertionWatcher.Start();
            _serialPortRemovalWatcher.Start();
        }
        /// <summary>
        /// Does all its work synchronously and returns a completed task. Throws if CanConnect is
        /// false, that is, if the port is already open or no listed real port is selected.
        /// </summary>
        public Task ConnectAsync()
        {
            if (!CanConnect)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NoPortSelectedInvalidOperationException.Message"));
            }

            this.Log(LogLevel.Info, "Stelle Verbindung her");

            try
            {
                // Drops any parser left from an earlier connection, so its subscription cannot
                // push packets into the subject created below.
                this.CleanupResponseParser();

                // If Open throws, the exception propagates, no parser is created, and the finally
                // block still refreshes commands and IsConnected.
                this.SerialPort.Open();

                // The subject exists before the subscription starts, so
                // ResponseParser_ResponseReceived always finds one to push into.
                _subject = new Subject<IResponsePacket>();

                // The parser receives a delegate rather than a value, so it reads the live port
                // state each time it asks.
                _responseParser = new ResponseParsingService(() => IsConnected);
                _responses = _responseParser
                    .ReadResponses(SerialPort.BaseStream);
                _responseSubscription = _responses
                    .Subscribe(
                        ResponseParser_ResponseReceived,
                        ResponseParser_Error,
                        ResponseParser_Completed);
            }
            finally
            {
                // Makes WPF re-query CanExecute on commands, since connect and disconnect
                // availability depends on IsConnected.
                CommandManager.InvalidateRequerySuggested();

                OnPropertyChanged(nameof(IsConnected));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Detaches the parser before closing the port. The subject is left as it is; the next
        /// ConnectAsync replaces it.
        /// </summary>
        public void Disconnect()
        {
            this.Log(LogLevel.Info, "Trenne Verbindung");

            try
            {
                this.CleanupResponseParser();

                this.SerialPort.Close();
            }
            finally
            {
                CommandManager.InvalidateRequerySuggested();

                OnPropertyChanged(nameof(IsConnected));
            }
        }

        /// <summary>
        /// Lazily yields the DeviceID of each Win32_SerialPort instance; an entry whose DeviceID is
        /// not a string comes out as null. UpdatePorts materialises the sequence with ToArray,
        /// which runs it to the end and disposes the searcher, collection and enumerator.
        /// </summary>
        private IEnumerable<String> GetPorts()
        {
            using (var search = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort"))
            using (var collection = search.Get())
            using (var items = collection.GetEnumerator())
            {
                while (items.MoveNext())
                    yield return items.Current["DeviceID"] as String;
            }
        }
        /// <summary>
        /// Refreshes the port list, then keeps the selection valid. Example: list [COM3, COM5],
        /// Port COM4 while connected; COM4 is missing, so the port is disconnected and Port becomes
        /// COM3. With no ports at all and no open connection, Port goes back to DEFAULT_PORT.
        /// </summary>
        public void UpdatePorts()
        {
            // Insertion and removal events arrive on WMI threads, so the list is compared and
            // replaced under one lock.
            lock (_portsLock)
            {
                var ports = GetPorts().ToArray();

                // SequenceEqual is order-sensitive, so [COM3, COM5] against [COM5, COM3] counts as
                // a change. A new array is assigned only when the content or order differs.
                if (!AvailablePorts.SequenceEqual(ports))
                {
                    this.Log(LogLevel.Trace, $"Vorhandene Ports => vorher: {String.Join(", ", AvailablePorts).ReplaceLast(", ", " & ")}, jetzt: {String.Join(", ", ports).ReplaceLast(", ", " & ")}");

                    AvailablePorts = ports;
                }
            }

            // This part runs outside the lock and reads AvailablePorts again, so it works on
            // whichever list was stored last.
            if (AvailablePorts.Any())
            {
                this.Log(LogLevel.Trace, $"Prüfe, ob ausgewählter Port ({(!String.IsNullOrWhiteSpace(Port) ? Port : "<null>")}) noch in Liste vorhanden ist");

                if (!AvailablePorts.Contains(Port))
                {
                    this.Log(LogLevel.Trace, $"Port ist nicht mehr in Liste vorhanden.");

                    // Disconnecting comes first because the Port setter throws while the port is
                    // open.
                    if (IsConnected)
                    {
                        this.Log(LogLevel.Trace, $"Trenne Verbindung");

                        Disconnect();
                    }

                    Port = AvailablePorts.First();

                    this.Log(LogLevel.Trace, $"Neuer Port wird vorausgewählt: {Port}");
                }
            }
            else if (!IsConnected)
            {
                // Reached only when no ports exist and nothing is connected. A connected port with
                // an empty list keeps its name.
                Port = DEFAULT_PORT;
            }

            // Runs on every call, even without a change, so commands bound to CanConnect are
            // re-evaluated.
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Ruft den String vom Sensor ab, der zuvor per <paramref name="request"/> angefordert wird.
        /// </summary>
        /// <param name="request">Der Lesebefehl, der zum Anfordern der Information an den Sensor gesendet wird.</param>
        /// <returns>Der String vom Sensor, der zuvor per <paramref name="request"/> angefordert wird.</returns>
        /// <exception cref="ArgumentNullException">Wenn <paramref name="request"/> <see langword="null"/> ist.</exception>
        /// <exception cref="InvalidOperationException">Wenn <see cref="IsConnected"/> gleich <see langword="false"/> ist.</exception>
        public async Task<String> GetStringAsync(IReadRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!IsConnected)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NotConnectedInvalidOperationException.Message"));
            }

            // A fresh sender is created per call. All senders share the port stream and the
            // subject that the parser feeds.
            var sender = new RequestSender(SerialPort.BaseStream, _subject);

            // The cast assumes a ResponsePacket. Any other packet type raises
            // InvalidCastException.
            var packet = (ResponsePacket)await sender.SendRequestAsync(request).TimeoutAfter(Timeout).ConfigureAwait(continueOnCapturedContext: false);
            // Only the bytes before the first 0x00 or 0xFF are decoded with Parameters.CodePage.
            // Example: content [b1, b2, 0x00, b3] decodes b1 and b2 only. A first byte of 0x00 or
            // 0xFF gives an empty string.
            var value = Encoding.GetEncoding(Parameters.CodePage).GetString(packet.Content
                .TakeWhile(character => (character != 0) && (character != 255))
                .ToArray());

            this.Log(LogLevel.Trace, $"Gebe '{value}' zurück.");

            return value;
        }
        /// <summary>
        /// Ruft das Byte vom Sensor ab, der zuvor per <paramref name="request"/> angefordert wird.
        /// </summary>
        /// <param name="request">Der Lesebefehl, der zum Anfordern der Information an den Sensor gesendet wird.</param>
        /// <returns>Das Byte vom Sensor, der zuvor per <paramref name="request"/> angefordert wird.</returns>
        /// <exception cref="ArgumentNullException">Wenn <paramref name="request"/> <see langword="null"/> ist.</exception>
        /// <exception cref="InvalidOperationException">Wenn <see cref="IsConnected"/> gleich <see langword="false"/> ist.</exception>
        /// <exception cref="InvalidDataException">Wenn das Antwort-Datenpaket ungültig ist.</exception>
        public async Task<Byte> GetByteAsync(IReadRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!IsConnected)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NotConnectedInvalidOperationException.Message"));
            }

            var sender = new RequestSender(SerialPort.BaseStream, _subject);

            // A response returns its first content byte, and an empty content raises
            // IndexOutOfRangeException. An acknowledgement returns its State cast to a byte.
            // Anything else, including null, raises InvalidDataException.
            switch (await sender.SendRequestAsync(request).TimeoutAfter(Timeout).ConfigureAwait(false))
            {
                case ResponsePacket responsePacket:
                    return responsePacket.Content[0];

                case AckPacket ackPacket:
                    return (Byte)ackPacket.State;

                default:
                    throw new InvalidDataException();
            }
        }
        /// <summary>
        /// Ruft das Byte-Array vom Sensor ab, der zuvor per <paramref name="request"/> angefordert wird.
        /// </summary>
        /// <param name="request">Der Lesebefehl, der zum Anfordern der Information an den Sensor gesendet wird.</param>
        /// <returns>Das Byte-Array vom Sensor, der zuvor per <paramref name="request"/> angefordert wird.</returns>
        /// <exception cref="ArgumentNullException">Wenn <paramref name="request"/> <see langword="null"/> ist.</exception>
        /// <exception cref="InvalidOperationException">Wenn <see cref="IsConnected"/> gleich <see langword="false"/> ist.</exception>
        public async Task<Byte[]> GetBytesAsync(IReadRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!IsConnected)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NotConnectedInvalidOperationException.Message"));
            }

            var sender = new RequestSender(SerialPort.BaseStream, _subject);

            var packet = (ResponsePacket)await sender.SendRequestAsync(request).TimeoutAfter(Timeout).ConfigureAwait(continueOnCapturedContext: false);
            // Returns the content array as received, with no trimming or copying here.
            return packet.Content;
        }
        /// <summary>
        /// Ruft die ISD-Sensorwerte vom Sensor ab, der zuvor per <paramref name="request"/> angefordert wird.
        /// </summary>
        /// <param name="request">Der Lesebefehl, der zum Anfordern der Information an den Sensor gesendet wird.</param>
        /// <returns>Die ISD-Sensorwerte vom Sensor, der zuvor per <paramref name="request"/> angefordert wird.</returns>
        /// <exception cref="ArgumentNullException">Wenn <paramref name="request"/> <see langword="null"/> ist.</exception>
        /// <exception cref="InvalidOperationException">Wenn <see cref="IsConnected"/> gleich <see langword="false"/> ist.</exception>
        public async Task<SensorData> GetSensorDataAsync(SensorDataReadRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!IsConnected)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NotConnectedInvalidOperationException.Message"));
            }

            var sender = new RequestSender(SerialPort.BaseStream, _subject);

            var packet = (ResponsePacket)await sender.SendRequestAsync(request).TimeoutAfter(Timeout).ConfigureAwait(continueOnCapturedContext: false);
            // All layout knowledge of the sensor values lives in SensorData.FromBytes.
            return SensorData.FromBytes(packet.Content);
        }
        /// <summary>
        /// Ruft die ermittelte Anzahl der Tueroeffnungen ab.
        /// </summary>
        /// <param name="request">Der Lesebefehl, der zum Anfordern der Information an den Sensor gesendet wird.</param>
        /// <returns>Die ermittelte Anzahl der Türöffnungen.</returns>
        /// <exception cref="ArgumentNullException">Wenn <paramref name="request"/> <see langword="null"/> ist.</exception>
        /// <exception cref="InvalidOperationException">Wenn <see cref="IsConnected"/> gleich <see langword="false"/> ist.</exception>
        public async Task<UInt32> GetDoorOpenCountAsync(DoorOpenCountReadRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!IsConnected)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NotConnectedInvalidOperationException.Message"));
            }

            var sender = new RequestSender(SerialPort.BaseStream, _subject);

            var packet = (ResponsePacket)await sender.SendRequestAsync(request).TimeoutAfter(Timeout).ConfigureAwait(continueOnCapturedContext: false);
            // The first four content bytes are big-endian and are reversed in place on
            // little-endian hosts. Example: [0x00, 0x00, 0x01, 0x02] gives 258. Note that this
            // changes the packet's own array.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(packet.Content, 0, 4);
            }
            return BitConverter.ToUInt32(packet.Content, 0);
        }

        /// <summary>
        /// Reads teach records backwards from the device's current write position, wrapping at
        /// Bounds.MaximumTeachDataCount. With lastPosition, only the records since that position
        /// are read; without it, the whole buffer is read. Progress runs from 0 to 1. The result
        /// carries the position that was read, in the same range as lastPosition. Exceptions,
        /// including timeouts, propagate to the caller.
        /// </summary>
        public async Task<TeachDataResult> GetTeachDataAsync(Int32? lastPosition = null, IProgress<Double> progress = null)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NotConnectedInvalidOperationException.Message"));
            }

            progress?.Report(0);

            Int32 position = await GetByteAsync(new TeachDataPositionReadRequest()).ConfigureAwait(continueOnCapturedContext: false);
            // A position at or beyond the buffer size is treated as 0 so the countdown starts inside
            // the buffer.
            if (position >= Bounds.MaximumTeachDataCount)
            {
                position = 0;
            }

            // The double modulo keeps the distance non-negative. Example with a buffer of 10:
            // position 2, lastPosition 8 gives (2 - 8) % 10 = -6, then -6 + 10 = 4, and 4 % 10 = 4
            // records. Equal positions give 0, and the loop below does not run.
            var teachDataToReadCount = lastPosition.HasValue ? ((((position - lastPosition.Value) % Bounds.MaximumTeachDataCount) + Bounds.MaximumTeachDataCount) % Bounds.MaximumTeachDataCount) : Bounds.MaximumTeachDataCount;

            this.Log(LogLevel.Trace, $"Lese {teachDataToReadCount} Teach-Datensätze ein...");

            var progressPerRequest = 1.0 / teachDataToReadCount;
            var currentProgress = 0.0;
            var teachData = new List<TeachData>();

            var sender = new RequestSender(SerialPort.BaseStream, _subject);

            var currentPosition = position;

            // Reads slots position, position - 1, and so on, wrapping to the last slot after 0.
            while (teachDataToReadCount > 0)
            {
                var request = new TeachDataReadRequest { Position = (Byte)currentPosition };
                var packet = (ResponsePacket)await sender.SendRequestAsync(request).TimeoutAfter(Timeout).ConfigureAwait(continueOnCapturedContext: false);

                // A record whose last five bytes are all 0xFF is treated as unwritten, and reading
                // stops there. If the content is shorter than five bytes, TakeLast checks all of
                // it.
                var invalid = packet.Content
                    .TakeLast(5)
                    .All(digit => (digit == 255));
                if (invalid)
                {
                    this.Log(LogLevel.Trace, $"Teach-Datensatz enthält ungültigen Zeitstempel => Abbruch des Einlesevorgangs!");
                    break;
                }

                teachData.Add(TeachData.FromBytes(packet.Content));

                currentProgress += progressPerRequest;
                progress?.Report(currentProgress);

                teachDataToReadCount--;
                currentPosition--;

                if (currentPosition < 0)
                {
                    currentPosition = Bounds.MaximumTeachDataCount - 1;
                }
            }

            // Reported even when the loop ends early, so the progress display always finishes.
            progress?.Report(1);

            return new TeachDataResult(position, teachData.AsEnumerable());
        }
        /// <summary>
        /// Unlike GetTeachDataAsync, this method catches every exception and returns it inside the
        /// result together with the records read so far. It always starts at the device's current
        /// position and walks back over every slot of Bounds.MaximumErrorDataCount.
        /// </summary>
        public async Task<ErrorDataResult> GetErrorDataAsync(IProgress<Double> progress = null)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NotConnectedInvalidOperationException.Message"));
            }

            progress?.Report(0);

            var position = 0;
            var errorData = new List<ErrorData>();
            Exception exception = null;

            try
            {
                // The position arrives as two big-endian bytes. Example: [0x01, 0x2C] gives 300.
                // An out-of-range value is reset to 0 below.
                var bytes = await GetBytesAsync(new ErrorDataPositionReadRequest()).ConfigureAwait(continueOnCapturedContext: false);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes, 0, 2);
                }
                position = BitConverter.ToUInt16(bytes, 0);
                if (position >= Bounds.MaximumErrorDataCount)
                {
                    position = 0;
                }
                this.Log(LogLevel.Trace, $"Position: {position}");

                var errorDataToReadCount = Bounds.MaximumErrorDataCount;

                this.Log(LogLevel.Trace, $"Lese {errorDataToReadCount} Fehlerdatensätze ein...");

                var progressPerRequest = 1.0 / errorDataToReadCount;
                var currentProgress = 0.0;

                var sender = new RequestSender(SerialPort.BaseStream, _subject);

                var emptyCount = 0;
                var currentPosition = position;

                while (errorDataToReadCount > 0)
                {
                    var request = new ErrorDataReadRequest { Position = (UInt16)currentPosition };
                    var packet = (ResponsePacket)await sender.SendRequestAsync(request).TimeoutAfter(Timeout).ConfigureAwait(continueOnCapturedContext: false);

                    var ignoreData = false;

                    // An all-0xFF record is skipped. Three in a row end the read. Example: FF, FF,
                    // valid leaves the counter at 0 again, while FF, FF, FF stops on the third
                    // one.
                    if (packet.Content.All(digit => digit == 0xFF))
                    {
                        this.Log(LogLevel.Trace, $"Fehlerdatensatz ungültig => Abbruch des Einlesevorgangs!");

                        if (++emptyCount > 2)
                        {
                            break;
                        }
                        else
                        {
                            ignoreData = true;
                        }
                    }
                    else
                    {
                        emptyCount = 0;
                    }

                    if (!ignoreData)
                    {
                        try
                        {
                            // A record that ErrorData.FromBytes rejects with FormatException is
                            // logged and dropped, and reading continues.
                            var ed = ErrorData.FromBytes(packet.Content);
                            // Records the slot index the record came from, which is counted down
                            // from the start position with wrap-around.
                            ed.Position = currentPosition;
                            errorData.Add(ed);
                        }
                        catch (FormatException ex)
                        {
                            this.Log(ex);
                        }
                    }
                    // Progress also advances for skipped and rejected records, so each slot is one
                    // step.
                    currentProgress += progressPerRequest;
                    progress?.Report(currentProgress);

                    errorDataToReadCount--;
                    currentPosition--;
                    if (currentPosition < 0)
                    {
                        currentPosition = Bounds.MaximumErrorDataCount - 1;
                    }
                }

                progress?.Report(1);
            }
            catch (Exception ex)
            {
                this.Log(ex);

                exception = ex;
            }

            return new ErrorDataResult(errorData.AsEnumerable(), exception);
        }
        /// <summary>
        /// Ruft den Zeitstempel vom Sensor ab, der zuvor per <see cref="TimestampReadRequest"/> angefordert wird.
        /// </summary>
        /// <returns>Der Zeitstempel vom Sensor, der zuvor per <see cref="TimestampReadRequest"/> angefordert wird.</returns>
        /// <exception cref="InvalidOperationException">Wenn <see cref="IsConnected"/> gleich <see langword="false"/> ist.</exception>
        public async Task<DateTime> GetTimestampAsync()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NotConnectedInvalidOperationException.Message"));
            }

            var sender = new RequestSender(SerialPort.BaseStream, _subject);

            var request = new TimestampReadRequest();
            var packet = (ResponsePacket)await sender.SendRequestAsync(request).TimeoutAfter(Timeout).ConfigureAwait(continueOnCapturedContext: false);
            // The content is wrapped read-only and parsed as a TimeStamp struct, then converted to
            // DateTime. The parse step gets its own Timeout.
            using (var memoryStream = new MemoryStream(packet.Content, writable: false))
            using (var reader = new BinaryReader(memoryStream))
            {
                return (DateTime)await reader.ReadStructAsync<TimeStamp>().TimeoutAfter(Timeout).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
        /// <summary>
        /// Sendet das <paramref name="request"/> <see cref="IWriteRequest"/> an den Sensor.
        /// </summary>
        public async Task SendRequestAsync(IWriteRequest request)
        {
            // Sends a write request under Timeout. Whatever reply comes back is discarded.
            if (!IsConnected)
            {
                throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.NotConnectedInvalidOperationException.Message"));
            }

            var sender = new RequestSender(SerialPort.BaseStream, _subject);

            await sender.SendRequestAsync(request).TimeoutAfter(Timeout).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Public entry to detach the parser. The port stays open.
        /// </summary>
        public void CleanUp()
        {
            CleanupResponseParser();
        }

        /// <summary>
        /// Disposes the subscription, then the response observable if it is disposable.
        /// ObjectDisposedException is ignored and other errors are logged. Both fields are cleared
        /// in any case, so repeated calls just skip null fields. It is called from ConnectAsync,
        /// Disconnect, CleanUp, completion and Dispose.
        /// </summary>
        private void CleanupResponseParser()
        {
            try
            {
                _responseSubscription?.Dispose();
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                this.Log(ex);
            }
            finally
            {
                _responseSubscription = null;
            }

            if (_responses != null)
            {
                try
                {
                    if (_responses is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
                catch (ObjectDisposedException) { }
                catch (Exception ex)
                {
                    this.Log(ex);
                }
                finally
                {
                    _responses = null;
                }
            }

            _responseParser = null;
        }

        /// <summary>
        /// Validity only decides what gets logged. Every packet, including null and invalid ones,
        /// is still forwarded to the subject.
        /// </summary>
        private void ResponseParser_ResponseReceived(IResponsePacket packet)
        {
            this.Log(LogLevel.Debug);

            if (packet == null)
            {
                this.Log(LogLevel.Trace, $"Es wurde kein Paket übergeben.");
            }
            else
            {
                switch (packet)
                {
                    case AckPacket ack:
                        if (ack.IsValid())
                        {
                            this.Log(LogLevel.Trace, $"RequestNumber: {ack.RequestNumber}, State: {ack.State}");
                        }
                        else
                        {
                            this.Log(LogLevel.Debug, $"Das Bestätigungspaket ist nicht gültig.");
                        }
                        break;
                    case ResponsePacket response:
                        if (response.IsValid())
                        {
                            this.Log(LogLevel.Trace, $"Length: {response.Length}, RequestNumber: {response.RequestNumber}, Content: {String.Join(", ", response.Content.Select(b => $"0x{b:X2}"))}");
                        }
                        else
                        {
                            this.Log(LogLevel.Debug, $"Das Antwortpaket ist nicht gültig.");
                        }
                        break;
                }
            }

            _subject.OnNext(packet);
        }

        /// <summary>
        /// The error is forwarded to the subject before Disconnect, which then disposes the
        /// subscription that delivered this callback.
        /// </summary>
        private void ResponseParser_Error(Exception exception)
        {
            this.Log(exception);

            _subject.OnError(exception);

            Disconnect();
        }
        /// <summary>
        /// Completes the subject and detaches the parser, but leaves the port open, so IsConnected
        /// stays true.
        /// </summary>
        private void ResponseParser_Completed()
        {
            this.Log(LogLevel.Info, $"Der ResponseParser ist fertig.");

            _subject.OnCompleted();

            CleanupResponseParser();
        }

        /// <summary>
        /// Standard dispose pattern: the WMI watchers are stopped before disposing so no port event
        /// runs on a half-disposed service. Disposing the serial port closes it.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The parser is detached before the watchers and the port are released.
                    CleanupResponseParser();

                    _serialPortInsertionWatcher.Stop();
                    _serialPortRemovalWatcher.Stop();

                    _serialPortInsertionWatcher.Dispose();
                    _serialPortRemovalWatcher.Dispose();

                    SerialPort.Dispose();
                }

                // Set whether or not disposing is true, so any later call does nothing.
                _disposed = true;
            }
        }
        public void Dispose()
        {
            // Repeated calls are ignored through _disposed.
            Dispose(disposing: true);
        }

        #region Style Properties

        /// <summary>
        /// Reads the port state directly, so a port closed by any path shows as disconnected.
        /// </summary>
        public Boolean IsConnected => SerialPort.IsOpen;
        /// <summary>
        /// All four conditions must hold. Example: Port "COM" fails the DEFAULT_PORT test, and
        /// "COM7" fails if COM7 is not in AvailablePorts.
        /// </summary>
        public Boolean CanConnect => !IsConnected && !String.IsNullOrWhiteSpace(Port) && Port != DEFAULT_PORT && AvailablePorts.Contains(Port);
        public IEnumerable<String> AvailablePorts
        {
            get => _ports;
            private set
            {
                // Arrays compare by reference here. UpdatePorts assigns a new array only when the
                // contents differ, so a real change always notifies.
                if (Equals(_ports, value))
                {
                    return;
                }

                _ports = value;
                OnPropertyChanged(nameof(CanConnect));
                // Port is notified too because its getter falls back to the first available port.
                OnPropertyChanged(nameof(Port));
                OnPropertyChanged(nameof(AvailablePorts));
            }
        }
        public String Port
        {
            // When PortName is blank, the first available port is returned, or null if the list is
            // empty.
            get => String.IsNullOrWhiteSpace(SerialPort.PortName) ? AvailablePorts.FirstOrDefault() : SerialPort.PortName;
            set
            {
                // The comparison ignores case, so setting "com3" while Port is "COM3" changes
                // nothing and raises no event.
                if (String.Equals(Port, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (IsConnected)
                {
                    throw new InvalidOperationException(Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.DisconnectFirstInvalidOperationException.Message"));
                }

                SerialPort.PortName = value;
                OnPropertyChanged(nameof(CanConnect));
                OnPropertyChanged(nameof(Port));
            }
        }
        public TimeSpan Timeout
        {
            get => _timeout;
            set
            {
                if (EqualityComparer<TimeSpan>.Default.Equals(_timeout, value))
                {
                    return;
                }

                // Example: 50 ms throws ArgumentOutOfRangeException, while 60 ms is accepted.
                var minTimeout = 60;
                if (value.TotalMilliseconds < minTimeout)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), Tx.T("SDI.Diagnostic.WPF:Services.CommunicationService.Error Messages.TimeoutTooShortArgumentOutOfRangeException.Message", "minValue", String.Format($"{minTimeout}")));
                }

                SetProperty(ref _timeout, value);

                OnPropertyChanged(nameof(Timeout));
            }
        }

        #endregion // Style Properties
    }
}
