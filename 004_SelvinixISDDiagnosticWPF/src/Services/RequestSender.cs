/*
 * Sends read and write requests as packets over a shared stream and matches replies arriving on a
 * reactive subject by a one-byte transaction number. Each public SendRequestAsync takes a static
 * semaphore for every attempt, so only one request from any instance is in flight at a time. It
 * then calls its private SendRequestAsyncInternal, which subscribes to the subject, writes the
 * packet and faults with TimeoutException if nothing matching arrives within Timeout. Read
 * requests return the first valid data packet, write requests retry until an acknowledgement
 * reports Success, and both stop after MAX_SEND_ATTEMPTS attempts.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Structures;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.Services
{
    /// <summary>
    /// The request sender class.
    /// </summary>
    public class RequestSender
    {
        /// <summary>
        /// Delay time in milliseconds.
        /// </summary>
        internal const int DELAY_TIME = 50;
        /// <summary>
        /// Caps the attempts per public call; the loops have no pause between attempts.
        /// </summary>
        private const int MAX_SEND_ATTEMPTS = 10;
        /// <summary>
        /// Shared by all instances and advanced once per attempt; being a byte, it goes from 255
        /// back to 0 in the default unchecked context, so IDs repeat every 256 attempts.
        /// </summary>
        private static byte _transactionID;
        /// <summary>
        /// Taken from the static counter at construction, so the first sender gets 1 and the next
        /// 2; it appears only in log lines.
        /// </summary>
        private readonly int _instanceNumber = _nextInstanceNumber++;
        private static int _nextInstanceNumber = 1;
        /// <summary>
        /// Initial count 1 and static, so attempts from every instance are serialized, even ones
        /// holding different streams; it stays held until the attempt's task completes, which
        /// includes waiting for the reply.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(2);
        /// <summary>
        /// The request sender class.
        /// </summary>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <param name="subject">
        /// The subject.
        /// </param>
        public RequestSender(Stream stream, ISubject<IResponsePacket> subject)
        {
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
            Subject = subject ?? throw new ArgumentNullException(nameof(subject));
        }


        /// <summary>
        /// Sends the request asynchronous.
        /// </summary>
        /// <param name="request">
        /// The request.
        /// </param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="request">request</paramref>
        /// </exception>
        public async Task<IResponsePacket> SendRequestAsync(IReadRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            int attempt = 0;
            var exceptionList = new System.Collections.Generic.List<Exception>();

            // attempt is incremented after the test, so the body sees 1 to 10, and the loop ends
            // when the test reads 10 < 10.
            while (attempt++ < MAX_SEND_ATTEMPTS)
            {
                // In diesem Bereich ist der Zugriff auf den Stream exklusiv
                await _semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    this.Log(LogLevel.Verbose, $"Versuch #{attempt}/{MAX_SEND_ATTEMPTS}");

                    var responsePacket = await SendRequestAsyncInternal(request).ConfigureAwait(false);
                    // An acknowledgement is never an answer to a read: Success and the error
                    // states throw and are recorded in exceptionList, Busy only logs, and other
                    // states skip ahead; in each case the loop moves on to the next attempt. A
                    // packet of any other type also falls through unrecorded.
                    switch (responsePacket)
                    {
                        case AckPacket ackPacket:
                            switch (ackPacket.State)
                            {
                                case RequestSuccess.Success:
                                    throw new Exception(Tx.T("SDI.Diagnostic.WPF:Services.RequestSender.ExceptionMessages.UnexpectedResponse"));
                                case RequestSuccess.Error:
                                    throw new Exception(Tx.T("SDI.Diagnostic.WPF:Services.RequestSender.ExceptionMessages.ErrorReply"));
                                case RequestSuccess.CrcError:
                                    throw new Exception(Tx.T("SDI.Diagnostic.WPF:Services.RequestSender.ExceptionMessages.CrcError"));
                                case RequestSuccess.UnknownCommand:
                                    throw new Exception(Tx.T("SDI.Diagnostic.WPF:Services.RequestSender.ExceptionMessages.UnknownCommand"));
                                case RequestSuccess.Busy:
                                    this.Log(LogLevel.Debug, "BUSY!");
                                    break;
                                default:
                                    // continue applies to the while loop; the finally block still
                                    // releases the semaphore first.
                                    continue;
                            }
                            break;
                        // Only a ResponsePacket ends the loop early; returning from inside try
                        // still runs finally and releases the semaphore.
                        case ResponsePacket responsePacket1:
                            this.Log(LogLevel.Debug, $"Gebe {nameof(Diagnostic.Structures.ResponsePacket)} zurück. (Versuch {attempt}/{MAX_SEND_ATTEMPTS})");
                            return responsePacket1;
                    }
                }
                catch (Exception e)
                {
                    // speziell fangen, um aufzuzeichen in der Logdatei zu schreiben
                    // Wenn maximale Anzahl an Sendeversuche erreicht ist, ist dies somit auch im Log ersichtlich
                    this.Log(e);
                    exceptionList.Add(e);
                }
                finally
                {
                    _semaphore.Release();
                }
            }

            // Recorded exceptions, including timeouts from SendRequestAsyncInternal, are wrapped
            // together; the plain TimeoutException is reached only when no attempt threw, e.g. ten
            // Busy acknowledgements.
            if (exceptionList.Count > 0)
                throw new AggregateException(exceptionList);

            throw new TimeoutException();
        }


        private Task<IResponsePacket> SendRequestAsyncInternal(IReadRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // The task is completed from the background work and the subject callbacks below; the
            // method returns it at once without awaiting that work.
            var completionSource = new TaskCompletionSource<IResponsePacket>();

            Task.Run(async () =>
            {
                // The ID is taken inside the background task before subscribing, so the filter
                // waits for exactly the number stamped into this packet.
                var transactionID = _transactionID++;
                IDisposable subscription = null;
                try
                {
                    // Subscribing before writing means a reply that arrives right after the write
                    // is already observed. Replies with another RequestNumber are dropped after
                    // logging; an error from the subject faults the task and its completion
                    // cancels it.
                    subscription = Subject
                                   .Where(response => { this.Log(LogLevel.Debug, $"Erwarte Antwort mit ID {transactionID}, empfange Antwort mit ID {response.RequestNumber}"); return response.RequestNumber == transactionID; })
                                   .Subscribe(response =>
                                   {
                                       // A valid matching reply completes the task unless a
                                       // timeout or error already did; an invalid one faults it
                                       // with InvalidPacketException, which the caller records as
                                       // a failed attempt.
                                       if (response.IsValid())
                                       {
                                           if (!completionSource.Task.IsFaulted && !completionSource.Task.IsCanceled)
                                           {
                                               completionSource.SetResult(response);
                                               subscription.Dispose();
                                           }
                                           else
                                           {
                                               // Timeout exception was called already?
                                               return;
                                           }
                                       }
                                       else
                                       {
                                           completionSource.SetException(new InvalidPacketException(response));
                                           subscription.Dispose();
                                       }
                                   },
                                   completionSource.SetException, completionSource.SetCanceled);

                    // Each attempt stamps a fresh transaction ID, so a retry of the same request
                    // goes out under a new number and late replies to earlier attempts no longer
                    // match.
                    var packet = request.GetPacket();
                    packet.RequestNumber = transactionID;
                    byte[] buffer = packet.GetBytes();
                    this.Log(LogLevel.Debug, $"{_instanceNumber} => Sende Daten für Paket #{transactionID}: {string.Join(", ", buffer.Select(b => $"0x{b:X2}"))}");
                    await Stream.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);

                    this.Log(LogLevel.Debug, $"{_instanceNumber} => Paket #{transactionID} ({request.GetType().Name} => {request}) gesendet.");
                }
                catch (Exception e)
                {
                    // A write failure completes the task at once and releases the subscription,
                    // which the timeout below then skips. The delay still runs.
                    subscription?.Dispose();
                    completionSource.SetException(e);
                }

                // wait timeout async;
                await Task.Delay(Timeout).ConfigureAwait(false);

                // Only when no reply, error or write failure has completed the task within Timeout
                // is it faulted with TimeoutException, which counts as one failed attempt.
                if (!completionSource.Task.IsCompleted)
                {
                    subscription?.Dispose();
                    completionSource.SetException(new TimeoutException());
                }
            });
            return completionSource.Task;
        }


        /// <summary>
        /// The loop stops early only when an ack reports Success. Any other state or
        /// exception leads to another attempt until MAX_SEND_ATTEMPTS.
        /// </summary>
        public async Task SendRequestAsync(IWriteRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            int attempt = 0;
            // Starts at the enum's zero value, so the loop body runs at least once unless that
            // value is Success.
            RequestSuccess success = 0;

            var exceptionList = new System.Collections.Generic.List<Exception>();

            // A Success acknowledgement ends the loop before the limit; any other state leads to
            // another attempt without being recorded, and the last returned state appears in the
            // exception message.
            while (success != RequestSuccess.Success && attempt++ < MAX_SEND_ATTEMPTS)
            {
                // In diesem Bereich ist der Zugriff auf den Stream exklusiv
                await _semaphore.WaitAsync().ConfigureAwait(false);
                try
                {
                    this.Log(LogLevel.Verbose, $"Versuch #{attempt}/{MAX_SEND_ATTEMPTS}");
                    success = await SendRequestAsyncInternal(request).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // speziell fangen, um aufzuzeichen in der Logdatei zu schreiben
                    // Wenn maximale Anzahl an Sendeversuche erreicht ist, ist dies somit auch im Log ersichtlich
                    this.Log(e);
                    exceptionList.Add(e);
                }
                finally
                {
                    _semaphore.Release();
                }
            }

            // If any attempt returned Success, earlier exceptions are dropped.
            // Otherwise the write failed, with any collected exception inside.
            if (success != RequestSuccess.Success)
                throw new AggregateException($"Success = {success}", exceptionList);

            this.Log(LogLevel.Debug, $"Fertig! (Success = {success}; Versuch {attempt}/{MAX_SEND_ATTEMPTS})");
        }


        private Task<RequestSuccess> SendRequestAsyncInternal(IWriteRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var completionSource = new TaskCompletionSource<RequestSuccess>();

            Task.Run(async () =>
            {
                var transactionID = _transactionID++;
                IDisposable subscription = null;
                try
                {
                    // Only acknowledgements carrying this attempt's ID are considered, so data
                    // packets with the same number are ignored here.
                    subscription = Subject.OfType<AckPacket>()
                                          .Where(ack => ack.RequestNumber == transactionID)
                                          .Subscribe(response =>
                                                     {
                                                         if (response.IsValid())
                                                         {
                                                             this.Log(LogLevel.Debug, $"Transaktion #{response.RequestNumber} wurde bestätigt.");
                                                             // The state is passed on whatever it is, leaving
                                                             // Success versus other states to SendRequestAsync;
                                                             // the subscription is disposed even when the result
                                                             // is skipped.
                                                             if (!completionSource.Task.IsFaulted && !completionSource.Task.IsCanceled)
                                                             {
                                                                 completionSource.SetResult(response.State);
                                                             }
                                                             subscription.Dispose();
                                                         }
                                                         else
                                                         {
                                                             completionSource.SetException(new InvalidPacketException(response));
                                                             subscription.Dispose();
                                                         }
                                                     },
                                                     completionSource.SetException, completionSource.SetCanceled);

                    var packet = request.GetPacket();
                    packet.RequestNumber = transactionID;
                    byte[] buffer = packet.GetBytes();
                    this.Log(LogLevel.Debug, $"{_instanceNumber} => Sende Daten für Paket #{transactionID}: {string.Join(", ", buffer.Select(b => $"0x{b:X2}"))}");
                    await Stream.WriteAsync(buffer, 0, buffer.Length).ConfigureAwait(false);

                    this.Log(LogLevel.Debug, $"{_instanceNumber} => Paket #{transactionID} ({request.GetType().Name} => {request}) gesendet.");
                }
                catch (Exception e)
                {
                    subscription?.Dispose();
                    completionSource.SetException(e);
                }

                // wait timeout async;
                await Task.Delay(Timeout).ConfigureAwait(false);
                // As in the read path, a write left unacknowledged for Timeout faults the task
                // with TimeoutException.
                if (!completionSource.Task.IsCompleted)
                {
                    subscription?.Dispose();
                    completionSource.SetException(new TimeoutException());
                }
            });
            return completionSource.Task;
        }


        /// <summary>
        /// Gets the stream.
        /// </summary>
        /// <value>
        /// The stream.
        /// </value>
        protected Stream Stream { get; }

        /// <summary>
        /// Gets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        protected ISubject<IResponsePacket> Subject { get; }

    }
}
