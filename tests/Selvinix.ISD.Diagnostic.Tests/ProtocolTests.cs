/*
 * Checks the serial protocol at byte level. It covers the request frames built by request classes,
 * ResponseParsingService cutting a byte stream into packets, RequestSender's retries and error
 * replies, and the FromBytes parsers for sensor, error, teach and timestamp structures. The
 * private Link stream joins both ends in memory: what the host writes is passed to an answer
 * function, whose replies queue up for the host's reads, and tests can also push raw chunks to
 * model noise and split frames. Reply builds checksummed frames so scripted answers can echo each
 * request's number.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.ISD.Diagnostic.WPF.Services;
using Selvinix.Utilities;
using Unclassified.TxLib;
using Xunit;

namespace Selvinix.ISD.Diagnostic.Tests
{
    /// <summary>
    /// The wire protocol: request frames, reply parsing, the app's request sender, and the
    /// structures read from replies. The Tx dictionary that LibraryTests loads is shared, so the
    /// two classes do not run in parallel.
    /// </summary>
    [Collection("Tx")]
    public class ProtocolTests
    {
        /// <summary>
        /// FF 00 0A, request 5, Success, "ABC", CRC-16/MODBUS 0x1CE3, CR LF.
        /// </summary>
        private static readonly byte[] TextReply = { 0xFF, 0x00, 0x0A, 0x05, 0x01, 0x41, 0x42, 0x43, 0x1C, 0xE3, 0x0D, 0x0A };

        [Fact]
        public void RequestPacketsCarryLengthAddressDataChecksumAndEndSequence()
        {
            var read = new SensorNameReadRequest { CircuitNumber = 2, SensorNumber = 3 }.GetPacket();
            // The request number is set after the packet is built, and it lands in byte 3 of the
            // frame.
            read.RequestNumber = 7;
            Assert.Equal(new byte[] { 0xFA, 0x00, 0x09, 0x07, 0x02, 0x00, 0x43, 0x4B, 0x7C, 0x0D, 0x0A }, read.GetBytes());

            var write = new SensorNameWriteRequest { CircuitNumber = 1, SensorNumber = 2, Name = "Tür" }.GetPacket();
            write.RequestNumber = 5;
            Assert.Equal(new byte[] { 0xFA, 0x00, 0x0C, 0x05, 0x82, 0x00, 0x22, 0x54, 0xFC, 0x72, 0x1E, 0x94, 0x0D, 0x0A }, write.GetBytes());
        }

        [Fact]
        public void ReplyParserSkipsNoiseJoinsSplitFramesAndPassesCorruptFramesOn()
        {
            // This link answers nothing, so every byte the parser sees is pushed in by hand with
            // Reply.
            var link = new Link(request => new byte[0][]);
            var packets = new BlockingCollection<IResponsePacket>();
            var responses = new ResponseParsingService(() => true).ReadResponses(link);
            using var subscription = responses.Subscribe(packets.Add);

            // Two stray bytes come before the first frame, and the parser must skip them.
            link.Reply(new byte[] { 0x00, 0x13 }.Concat(TextReply).ToArray());
            var ack = Reply(6, RequestSuccess.Busy);
            // The acknowledgement arrives in two reads, split after four bytes, and must come out
            // as one packet.
            link.Reply(ack.Take(4).ToArray());
            link.Reply(ack.Skip(4).ToArray());
            var corrupt = TextReply.ToArray();
            // Changing one content byte breaks the checksum. The frame is still passed on, but it
            // reports IsValid false.
            corrupt[7] = 0x44;
            link.Reply(corrupt);

            var text = Assert.IsType<ResponsePacket>(Next(packets));
            Assert.True(text.IsValid());
            Assert.Equal((5, RequestSuccess.Success), (text.RequestNumber, text.State));
            Assert.Equal(new byte[] { 0x41, 0x42, 0x43 }, text.Content);
            // A reply with no content is parsed as an AckPacket rather than a ResponsePacket.
            var busy = Assert.IsType<AckPacket>(Next(packets));
            Assert.True(busy.IsValid());
            Assert.Equal((6, RequestSuccess.Busy), (busy.RequestNumber, busy.State));
            Assert.False(Next(packets).IsValid());
            ((IDisposable)responses).Dispose();
        }

        [Fact]
        public async Task RequestSenderReadsWritesRetriesWhenBusyAndRaisesErrorReplies()
        {
            var requests = new List<byte[]>();
            var answers = new ConcurrentQueue<Func<byte, byte[]>>();
            // Each request the sender writes is recorded and answered by the next scripted reply.
            // The reply is given byte 3, the request number, so it matches the request.
            var link = new Link(request =>
            {
                requests.Add(request);
                Assert.True(answers.TryDequeue(out var answer));
                return new[] { answer(request[3]) };
            });
            // The Subject passes parsed packets on to the sender.
            var subject = new Subject<IResponsePacket>();
            var responses = new ResponseParsingService(() => true).ReadResponses(link);
            using var subscription = responses.Subscribe(subject);
            var sender = new RequestSender(link, subject) { Timeout = TimeSpan.FromSeconds(15) };

            answers.Enqueue(number => Reply(number, RequestSuccess.Success, 0x54, 0xFC, 0x72));
            var read = Assert.IsType<ResponsePacket>(await sender.SendRequestAsync(new SensorNameReadRequest { CircuitNumber = 2, SensorNumber = 3 }));
            Assert.Equal(new byte[] { 0x54, 0xFC, 0x72 }, read.Content);
            // Bytes 4 to 6 of the written request hold its command and address.
            Assert.Equal(new byte[] { 0x02, 0x00, 0x43 }, requests[0].Skip(4).Take(3));

            answers.Enqueue(number => Reply(number, RequestSuccess.Busy));
            answers.Enqueue(number => Reply(number, RequestSuccess.Success));
            await sender.SendRequestAsync(new SensorNameWriteRequest { CircuitNumber = 2, SensorNumber = 3, Name = "Tor" });
            // The Busy reply makes the sender send the write again, so there are three requests in
            // all.
            Assert.Equal(3, requests.Count);
            Assert.All(requests.Skip(1), request => Assert.Equal(0x82, request[4]));
            // The resent request carries a new request number.
            Assert.NotEqual(requests[1][3], requests[2][3]);

            for (var i = 0; i < 10; i++)
            {
                answers.Enqueue(number => Reply(number, RequestSuccess.Error));
            }

            // Ten Error replies to a write end in an AggregateException.
            await Assert.ThrowsAsync<AggregateException>(() => sender.SendRequestAsync(new SensorNameWriteRequest { Name = "Tor" }));

            for (var i = 0; i < 10; i++)
            {
                answers.Enqueue(number => Reply(number, RequestSuccess.Error));
            }

            var error = await Assert.ThrowsAsync<AggregateException>(() => sender.SendRequestAsync(new SensorNameReadRequest()));
            // Each Error reply becomes one inner exception, so the sender makes ten attempts
            // before giving up.
            Assert.Equal(10, error.InnerExceptions.Count);
            Assert.All(error.InnerExceptions, e => Assert.Equal(Tx.T("SDI.Diagnostic.WPF:Services.RequestSender.ExceptionMessages.ErrorReply"), e.Message));
            // Every scripted answer was used, so no attempt was made beyond those expected.
            Assert.Empty(answers);
            ((IDisposable)responses).Dispose();
        }

        [Fact]
        public void SensorDataIsReadLittleEndianFromExactly27Bytes()
        {
            var data = SensorData.FromBytes(new byte[]
            {
                0x48, 0x80, 0x0D, 0x22, 0x11, 0x03, 0x07, 0x34, 0x12, 0x35, 0x12, 0x02, 0x01, 0x04, 0x03,
                0x00, 0x00, 0xC8, 0x41, 0x00, 0x00, 0x20, 0x41, 0x00, 0x00, 0xC0, 0x41,
            });

            Assert.Equal(DiagnosticFlags.RestartAfterReset | DiagnosticFlags.TriggerDetected | DiagnosticFlags.OssdDiagnosisError, data.DiagnosticData);
            Assert.Equal(Capabilities.HasStartButton | Capabilities.HasCrossOverDetection | Capabilities.HasHighCodingCapability, data.FeaturesAndRemainingTeachesCount);
            Assert.Equal(Device.KillSwitch, data.GetDevice());
            Assert.Equal((3, 7), (data.VuCount, data.Company));
            Assert.Equal((0x1234, 0x1235, 0x0102, 0x0304), (data.ExpectedRFID, data.ReceivedRFID, data.SRFErrorA, data.SRFErrorB));
            // The float fields start at byte 15, four bytes each, which matches the layout that
            // LibraryTests.Data writes.
            Assert.Equal((25f, 10f, 24f), (data.Temperature, data.Distance, data.SupplyVoltage));
            // One byte short of 27 is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => SensorData.FromBytes(new byte[26]));
        }

        [Fact]
        public void ErrorDataTakesFlagsSensorAndTimestampFromTheirPlaces()
        {
            // year, circuit/sensor, flags low, flags high, minute, hour, day, month
            var error = ErrorData.FromBytes(new byte[] { 0x24, 0x43, 0x20, 0x80, 0x59, 0x23, 0x31, 0x12 });

            Assert.Equal(ErrorFlags.TriggerNearEdgeOfDetectionRange | ErrorFlags.ActuatorDetected, error.ErrorFlags);
            Assert.Equal(0x43, error.CircuitAndSensorNumber);
            // The timestamp bytes are reordered so that the year moves from byte 0 to the end:
            // minute, hour, day, month, year.
            Assert.Equal(new byte[] { 0x59, 0x23, 0x31, 0x12, 0x24 }, error.TimestampBytes);
        }

        [Fact]
        public void TimeStampIsReadFromBcd()
        {
            // The write direction is checked through TimestampWriteRequest.
            Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 58), (DateTime)new TimeStamp { Bytes = new byte[] { 0x58, 0x59, 0x23, 0x31, 0x12, 0x24 } });
            Assert.Equal(default(DateTime), (DateTime)new TimeStamp { Bytes = new byte[6] });
        }

        /// <summary>
        /// A reply frame as the controller sends it.
        /// </summary>
        private static byte[] Reply(byte number, RequestSuccess state, params byte[] content)
        {
            // The length byte counts from itself through CR LF, which is 7 + content. TextReply,
            // with three content bytes, has 0x0A.
            var frame = new byte[] { 0xFF, 0x00, (byte)(7 + content.Length), number, (byte)state }.Concat(content).ToList();
            // The checksum covers every byte before it, including FF 00, and is appended high byte
            // first.
            var crc = CRC16.ComputeChecksum(frame);
            return frame.Concat(new byte[] { (byte)(crc >> 8), (byte)crc, 0x0D, 0x0A }).ToArray();
        }

        [Fact]
        public void TeachAndErrorLogReadsCarryTheirPositionsAndTheClockIsWrittenInBcd()
        {
            // The position follows the command byte, high byte first: 200 gives 0x00 0xC8, and 300
            // gives 0x01 0x2C.
            Assert.Equal(new byte[] { 0x09, 0x00, 0xC8 }, new TeachDataReadRequest { Position = 200 }.GetPacket().GetBytes().Skip(4).Take(3));
            Assert.Equal(new byte[] { 0x0B, 0x01, 0x2C }, new ErrorDataReadRequest { Position = 300 }.GetPacket().GetBytes().Skip(4).Take(3));

            var teach = TeachData.FromBytes(new byte[] { 0x43, 0x59, 0x23, 0x31, 0x12, 0x24 });
            Assert.Equal(0x43, teach.CircuitAndSensorNumber);
            Assert.Equal(new byte[] { 0x59, 0x23, 0x31, 0x12, 0x24 }, teach.TimestampBytes);
            // Teach data is six bytes, so seven bytes are refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => TeachData.FromBytes(new byte[7]));

            var clock = new TimestampWriteRequest { Timestamp = new DateTime(2024, 12, 31, 23, 59, 58) }.GetPacket();
            Assert.Equal(RequestCommand.WriteTimestamp, clock.Command);
            // The clock is written in BCD from seconds up to the two-digit year: 23:59:58 on
            // 31.12.(20)24.
            Assert.Equal(new byte[] { 0x58, 0x59, 0x23, 0x31, 0x12, 0x24 }, clock.Data);
        }

        private static T Next<T>(BlockingCollection<T> items)
        {
            Assert.True(items.TryTake(out var item, TimeSpan.FromSeconds(15)), "Nothing arrived.");
            return item;
        }

        /// <summary>
        /// Both ends of an in-memory serial link: what the host writes goes to the answer function,
        /// and the host reads the replies back one chunk per read.
        /// </summary>
        private sealed class Link : Stream
        {
            private readonly Func<byte[], IEnumerable<byte[]>> _answer;
            /// <summary>
            /// Replies wait here until the host reads them.
            /// </summary>
            private readonly BlockingCollection<byte[]> _toHost = new BlockingCollection<byte[]>();

            public Link(Func<byte[], IEnumerable<byte[]>> answer)
            {
                _answer = answer;
            }

            public override bool CanRead => true;

            public override bool CanSeek => false;

            public override bool CanWrite => true;

            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public void Reply(byte[] chunk) => _toHost.Add(chunk);

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Only the written slice is handed to the answer function.
                foreach (var reply in _answer(buffer.Skip(offset).Take(count).ToArray()))
                {
                    Reply(reply);
                }
            }

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                // Each read blocks on a worker thread until one whole queued chunk is available,
                // and it returns that chunk's length. Cancellation ends the wait.
                return Task.Run(() =>
                {
                    var chunk = _toHost.Take(cancellationToken);
                    chunk.CopyTo(buffer, offset);
                    return chunk.Length;
                });
            }

            /// <summary>
            /// A synchronous read waits on the async read.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, CancellationToken.None).Result;

            /// <summary>
            /// Writes are answered at once, so there is nothing to flush.
            /// </summary>
            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
