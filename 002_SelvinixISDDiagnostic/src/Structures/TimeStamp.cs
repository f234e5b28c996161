using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Selvinix.ISD.Diagnostic.Services;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// Represents a timestamp with a <see cref="DateTime"/>.
    /// </summary>
    public struct TimeStamp
    {
        /// <summary>
        /// Creates a <see cref="TimeStamp"/> from an array of <see cref="byte">bytes</see>.
        /// </summary>
        /// <param name="bytes">The <see cref="IEnumerable{T}"/> of <see cref="byte">bytes</see> to create the <see cref="TimeStamp"/> from.</param>
        /// <returns>The <see cref="TimeStamp"/>.</returns>
        public static TimeStamp FromBytes(IEnumerable<byte> bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes));

            // Skip(5).Any() checks for a sixth byte without counting the whole sequence; the count
            // in the exception runs only on failure.
            if (!bytes.Skip(5).Any())
                throw new ArgumentOutOfRangeException(nameof(bytes), bytes.Count(), "Es müssen mindestens 6 Bytes vorhanden sein.");

            // Only the first six bytes are kept, so longer input is cut off silently.
            var timeStamp = new TimeStamp
            {
                Bytes = bytes.Take(6).ToArray()
            };

            var platform = new PlatformService();

            // On little-endian desktop hosts each 16-bit pair is swapped, so bytes arrive as words
            // in the other order; on other platforms they are kept as received.
            if (BitConverter.IsLittleEndian && platform.IsDesktop)
            {
                Array.Reverse(timeStamp.Bytes, 0, 2);
                Array.Reverse(timeStamp.Bytes, 2, 2);
                Array.Reverse(timeStamp.Bytes, 4, 2);
            }

            return timeStamp;
        }

        /// <summary>
        /// Implicit conversion of a <see cref="TimeStamp"/> into a <see cref="DateTime"/>.
        /// </summary>
        /// <param name="timestamp">The <see cref="TimeStamp"/> to create a <see cref="DateTime"/> from.</param>
        /// <returns>The created <see cref="DateTime"/>.</returns>
        public static implicit operator DateTime(TimeStamp timestamp)
        {
            // Six zero bytes mean "no timestamp" and map to default(DateTime), since month and day
            // zero would throw in the DateTime constructor.
            if (timestamp.Bytes.SequenceEqual(new byte[6]))
                return default(DateTime);

            // Byte order is second, minute, hour, day, month, year; the year holds two BCD digits
            // and is taken as 2000 plus that value.
            return new DateTime
            (
                BCD.From2DigitBCD(timestamp.Bytes[5]) + 2000,
                BCD.From2DigitBCD(timestamp.Bytes[4]),
                BCD.From2DigitBCD(timestamp.Bytes[3]),
                BCD.From2DigitBCD(timestamp.Bytes[2]),
                BCD.From2DigitBCD(timestamp.Bytes[1]),
                BCD.From2DigitBCD(timestamp.Bytes[0])
            );
        }

        /// <summary>
        /// Implicit conversion of a <see cref="DateTime"/> into a <see cref="TimeStamp"/>.
        /// </summary>
        /// <param name="dateTime">The <see cref="DateTime"/> to create a <see cref="TimeStamp"/> from.</param>
        /// <returns>The created <see cref="TimeStamp"/>.</returns>
        public static implicit operator TimeStamp(DateTime dateTime)
        {
            TimeStamp timestamp = new TimeStamp
            {
                Bytes = new byte[6],
            };

            timestamp.Bytes[0] = BCD.To2DigitBCD((byte)dateTime.Second);
            timestamp.Bytes[1] = BCD.To2DigitBCD((byte)dateTime.Minute);
            timestamp.Bytes[2] = BCD.To2DigitBCD((byte)dateTime.Hour);
            timestamp.Bytes[3] = BCD.To2DigitBCD((byte)dateTime.Day);
            timestamp.Bytes[4] = BCD.To2DigitBCD((byte)dateTime.Month);
            // Only the last two year digits are stored, so 1999 and 2099 both encode as 0x99 and
            // read back as 2099.
            timestamp.Bytes[5] = BCD.To2DigitBCD((byte)(dateTime.Year % 100));

            return timestamp;
        }

        /// <summary>
        /// Gets the <see cref="TimeStamp"/> as array of <see cref="byte">bytes</see>.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] Bytes;
    }
}
