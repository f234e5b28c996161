/*
 * Unit tests for the shared utility helpers: BCD conversion, the TimeoutAfter task extensions,
 * change tracking in EditableValue, the CRC16 checksum, and formatting an exception tree as text.
 * Each test is independent and checks both normal results and rejected or failing input.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Selvinix.Utilities;
using Selvinix.Utilities.Exceptions;
using Xunit;

namespace Selvinix.ISD.Diagnostic.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void BcdConvertsBothWaysAndRefusesInvalidNibbles()
        {
            // Each nibble holds one decimal digit, so 0x42 reads as 4 and 2, which gives 42.
            Assert.Equal(42, BCD.From2DigitBCD(0x42));
            Assert.Equal(0x42, BCD.To2DigitBCD(42));
            // A low nibble of A is not a decimal digit, so the conversion must throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => BCD.From2DigitBCD(0x4A));
            Assert.Throws<ArgumentOutOfRangeException>(() => BCD.From2DigitBCD(0xA1));
            // Two BCD digits hold at most 99.
            Assert.Throws<ArgumentOutOfRangeException>(() => BCD.To2DigitBCD(100));
        }

        [Fact]
        public async Task TimeoutAfterPassesResultsAndFaultsAndTimesOut()
        {
            Assert.Equal(7, await Task.FromResult(7).TimeoutAfter(1000));

            // A task that has already faulted must rethrow its own exception, not a timeout or a
            // wrapper.
            var fault = Task.FromException<int>(new InvalidOperationException("kaputt"));
            var passed = await Assert.ThrowsAsync<InvalidOperationException>(() => fault.TimeoutAfter(1000));
            Assert.Equal("kaputt", passed.Message);
            await Assert.ThrowsAsync<InvalidOperationException>(() => ((Task)fault).TimeoutAfter(1000));

            // This source is never completed, so only the 50 ms limit can end the wait.
            var never = new TaskCompletionSource<int>().Task;
            await Assert.ThrowsAsync<TaskTimeoutException>(() => never.TimeoutAfter(50));

            await Assert.ThrowsAsync<TaskTimeoutException>(() => ((Task)never).TimeoutAfter(50));
        }

        [Fact]
        public void EditableValueTracksChangesAppliesAndReverts()
        {
            var value = new EditableValue<string> { OriginalValue = string.Empty };
            var notified = new List<string>();
            value.PropertyChanged += (s, e) => notified.Add(e.PropertyName);
            Assert.False(value.HasChanges);
            Assert.Equal(string.Empty, (string)value);

            value.Value = "Tür 1";
            Assert.True(value.HasChanges);
            Assert.Equal("Tür 1", (string)value);
            // Exactly one HasChanges notification has been raised so far.
            Assert.Single(notified, nameof(value.HasChanges));

            value.Revert();
            Assert.False(value.HasChanges);
            Assert.Equal(string.Empty, value.Value);
            // Revert raises a second HasChanges notification.
            Assert.Equal(2, notified.FindAll(n => n == nameof(value.HasChanges)).Count);

            value.Value = "Tür 2";
            value.ApplyChanges();
            Assert.False(value.HasChanges);
            Assert.Equal("Tür 2", value.OriginalValue);
        }

        [Fact]
        public void Crc16IsModbus()
        {
            // The standard check string "123456789" gives 0x4B37 under CRC-16/MODBUS.
            Assert.Equal(0x4B37, CRC16.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void DetailledStringIndentsInnerAndAggregatedExceptions()
        {
            var exception = new AggregateException("a",
                new Exception("b", new Exception("c")),
                new Exception("d"));
            var lines = exception.ToDetailledString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            // The first line is the aggregate's own message, which includes its inner messages.
            // Each nested line adds one dash per level of depth.
            Assert.Equal(new[] { "a (b) (d)", "- b", "-- c", "- d" }, lines);
        }
    }
}
