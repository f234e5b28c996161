using System;
using System.IO;
using System.Linq;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// Service data of the safety relay (SCR) module.
    /// </summary>
    public struct ScrServiceData : IEquatable<ScrServiceData>
    {
        public byte SupplyVoltageErrorCount;
        /// <summary>
        /// 0-30 are counts, 31 = ignore, 32 = overflow, 33 = unknown.
        /// </summary>
        public byte ScrIntErrorCount;
        /// <summary>
        /// Cycles of the safety outputs (switching frequency).
        /// </summary>
        public float Ta;
        /// <summary>
        /// Time of the last external switch off, error or interruption (switching frequency).
        /// </summary>
        public float T0;
        /// <summary>
        /// Current cycle counter of the safety relay (switching frequency).
        /// </summary>
        public float Tu;
        /// <summary>
        /// 10 ASCII bytes.
        /// </summary>
        public byte[] ProductNumber;
        /// <summary>
        /// Firmware version of the module, 4 ASCII bytes.
        /// </summary>
        public byte[] OriginalVersion;
        public ushort ErrorCodeA;
        public ushort ErrorCodeB;
        public float Voltage;
        public float Temperature;
        /// <summary>
        /// Status bits as named by <see cref="Enumerations.ScrStatus"/>.
        /// </summary>
        public ushort ScrStatus;

        /// <summary>
        /// Requires exactly 42 bytes, little-endian, in this order:
        /// SupplyVoltageErrorCount (1), ScrIntErrorCount (1), Ta (float, 4), T0 (float, 4),
        /// Tu (float, 4), ProductNumber (10 ASCII), OriginalVersion (4 ASCII), ErrorCodeA (2),
        /// ErrorCodeB (2), Voltage (float, 4), Temperature (float, 4), ScrStatus (2).
        /// </summary>
        public static ScrServiceData FromBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            if (bytes.Length != 42)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Es müssen genau 42 Bytes vorhanden sein.");
            }

            using (var ms = new MemoryStream(bytes, false))
            using (var reader = new BinaryReader(ms))
            {
                return new ScrServiceData
                {
                    SupplyVoltageErrorCount = reader.ReadByte(),
                    ScrIntErrorCount = reader.ReadByte(),
                    Ta = reader.ReadSingle(),
                    T0 = reader.ReadSingle(),
                    Tu = reader.ReadSingle(),
                    ProductNumber = reader.ReadBytes(10),
                    OriginalVersion = reader.ReadBytes(4),
                    ErrorCodeA = reader.ReadUInt16(),
                    ErrorCodeB = reader.ReadUInt16(),
                    Voltage = reader.ReadSingle(),
                    Temperature = reader.ReadSingle(),
                    ScrStatus = reader.ReadUInt16(),
                };
            }
        }

        public override int GetHashCode()
        {
            return HashCode.Of(this.SupplyVoltageErrorCount)
                .And(this.ScrIntErrorCount)
                .And(this.Ta)
                .And(this.T0)
                .And(this.Tu)
                .AndEach(this.ProductNumber)
                .AndEach(this.OriginalVersion)
                .And(this.ErrorCodeA)
                .And(this.ErrorCodeB)
                .And(this.Voltage)
                .And(this.Temperature)
                .And(this.ScrStatus);
        }

        public override bool Equals(object obj)
        {
            return obj is ScrServiceData other && this.Equals(other);
        }

        /// <summary>
        /// The byte arrays compare by content; null equals only null.
        /// </summary>
        public bool Equals(ScrServiceData other)
        {
            return
                this.SupplyVoltageErrorCount == other.SupplyVoltageErrorCount &&
                this.ScrIntErrorCount == other.ScrIntErrorCount &&
                this.Ta == other.Ta &&
                this.T0 == other.T0 &&
                this.Tu == other.Tu &&
                SequenceEqual(this.ProductNumber, other.ProductNumber) &&
                SequenceEqual(this.OriginalVersion, other.OriginalVersion) &&
                this.ErrorCodeA == other.ErrorCodeA &&
                this.ErrorCodeB == other.ErrorCodeB &&
                this.Voltage == other.Voltage &&
                this.Temperature == other.Temperature &&
                this.ScrStatus == other.ScrStatus;
        }

        private static bool SequenceEqual(byte[] first, byte[] second)
        {
            return first == null ? second == null : second != null && first.SequenceEqual(second);
        }
    }
}
