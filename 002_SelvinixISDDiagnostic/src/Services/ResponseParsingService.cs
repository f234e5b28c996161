using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Services
{
    /// <summary>
    /// Cuts the reply frames (see <see cref="ResponseFrame"/>) out of the bytes the controller
    /// sends and hands them on as <see cref="AckPacket"/> or <see cref="ResponsePacket"/>.
    /// </summary>
    public class ResponseParsingService
    {
        private readonly Func<bool> _isConnected;

        /// <param name="isConnected">Asked before every read; once it returns false, reading ends.</param>
        public ResponseParsingService(Func<bool> isConnected)
        {
            _isConnected = isConnected ?? throw new ArgumentNullException(nameof(isConnected));
        }

        /// <summary>
        /// Reads replies from <paramref name="stream"/>. Every subscription reads on a pool thread
        /// of its own until it is disposed; the returned object is also <see cref="IDisposable"/>
        /// and disposing it stops every subscription. A frame may arrive split over several reads,
        /// or several in one. Frames whose length field or end sequence does not fit are dropped
        /// byte by byte until a frame fits again; frames with a wrong checksum are passed on (their
        /// IsValid returns false). OnError is called when reading (or an observer) throws,
        /// OnCompleted at the end of the stream or once isConnected returns false. After disposal
        /// nothing more is called.
        /// </summary>
        public IObservable<IResponsePacket> ReadResponses(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            return new Responses(stream, _isConnected);
        }

        /// <summary>
        /// Takes every whole frame from the start of <paramref name="received"/> and leaves an
        /// incomplete one there for the next read.
        /// </summary>
        private static List<IResponsePacket> TakeFrames(List<byte> received)
        {
            var packets = new List<IResponsePacket>();

            while (true)
            {
                // Bytes before a header belong to no frame.
                var start = received.IndexOf(ResponseFrame.Header);
                if (start < 0)
                {
                    received.Clear();
                    break;
                }

                received.RemoveRange(0, start);

                if (received.Count < 3)
                {
                    break;
                }

                var length = (received[1] << 8) | received[2];
                if (length < ResponseFrame.MinimumLength || length > ResponseFrame.MaximumLength)
                {
                    // Not a frame start: search again from the next byte.
                    received.RemoveAt(0);
                    continue;
                }

                var frameLength = length + 2;
                if (received.Count < frameLength)
                {
                    break;
                }

                if (received[frameLength - 2] != 0x0d || received[frameLength - 1] != 0x0a)
                {
                    received.RemoveAt(0);
                    continue;
                }

                var frame = received.GetRange(0, frameLength).ToArray();
                received.RemoveRange(0, frameLength);
                packets.Add(ResponseFrame.Parse(frame));
            }

            return packets;
        }

        private sealed class Responses : IObservable<IResponsePacket>, IDisposable
        {
            private readonly Stream _stream;
            private readonly Func<bool> _isConnected;
            private readonly CancellationTokenSource _disposal = new CancellationTokenSource();

            public Responses(Stream stream, Func<bool> isConnected)
            {
                _stream = stream;
                _isConnected = isConnected;
            }

            public IDisposable Subscribe(IObserver<IResponsePacket> observer)
            {
                if (observer == null)
                {
                    throw new ArgumentNullException(nameof(observer));
                }

                var subscription = CancellationTokenSource.CreateLinkedTokenSource(_disposal.Token);
                Task.Run(() => ReadAsync(observer, subscription.Token));
                return new Subscription(subscription);
            }

            /// <summary>
            /// Only cancels: it may run on the reading thread itself (from an observer call), so it
            /// must not wait for the reading to end.
            /// </summary>
            public void Dispose()
            {
                _disposal.Cancel();
            }

            private async Task ReadAsync(IObserver<IResponsePacket> observer, CancellationToken cancellationToken)
            {
                var buffer = new byte[256];
                var received = new List<byte>();

                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        if (!_isConnected())
                        {
                            observer.OnCompleted();
                            return;
                        }

                        var count = await _stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);

                        // A read that ends after disposal (e.g. because the port was closed) is
                        // dropped silently.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        if (count == 0)
                        {
                            observer.OnCompleted();
                            return;
                        }

                        for (var i = 0; i < count; i++)
                        {
                            received.Add(buffer[i]);
                        }

                        foreach (var packet in TakeFrames(received))
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            observer.OnNext(packet);
                        }
                    }
                }
                catch (Exception exception)
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        observer.OnError(exception);
                    }
                }
            }
        }

        private sealed class Subscription : IDisposable
        {
            private readonly CancellationTokenSource _cancellation;

            public Subscription(CancellationTokenSource cancellation)
            {
                _cancellation = cancellation;
            }

            public void Dispose()
            {
                _cancellation.Cancel();
            }
        }
    }
}
