using System;
using System.Linq;

namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// One teach-in record: which sensor was taught, and when.
    /// </summary>
    public struct TeachData
    {
        /// <summary>
        /// Circuit number in the upper 3 bits, sensor number in the lower 5 bits.
        /// </summary>
        public byte CircuitAndSensorNumber;

        /// <summary>
        /// 5 BCD bytes: minute, hour, day, month, year (two digits after 2000).
        /// </summary>
        public byte[] TimestampBytes;

        /// <summary>
        /// Requires exactly 6 bytes, in this order:
        /// [CircuitAndSensorNumber][minute][hour][day][month][year], the time in BCD.
        /// A slot whose last 5 bytes are all 0xFF is empty; the caller checks that before.
        /// </summary>
        public static TeachData FromBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            if (bytes.Length != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Es müssen genau 6 Bytes vorhanden sein.");
            }

            return new TeachData
            {
                CircuitAndSensorNumber = bytes[0],
                TimestampBytes = bytes.Skip(1).ToArray(),
            };
        }
    }
}
