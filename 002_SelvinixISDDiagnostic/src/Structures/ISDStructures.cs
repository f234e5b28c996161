/*
 * Decodes fixed-length binary diagnostic records into two value structs and compares them field by
 * field. ErrorData.FromBytes reorders 8 raw bytes before reading a flag word, one byte and a
 * 5-byte timestamp. SensorData.FromBytes reads 27 bytes straight through with BinaryReader, which
 * is little-endian. Both structs build hash codes with the HashCode chain, and their == and !=
 * operators delegate to Equals.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Structures
{
    public struct ErrorData : IEquatable<ErrorData>
    {
        public ErrorFlags ErrorFlags;
        public byte CircuitAndSensorNumber;
        /// <summary>
        /// Declares the 5-element array for interop marshaling; the size matches the 5 timestamp
        /// bytes that FromBytes reads.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] TimestampBytes;
        /// <summary>
        /// FromBytes never sets Position, so decoded records carry 0. Equals compares it but
        /// GetHashCode leaves it out, which still keeps equal values hashing equally.
        /// </summary>
        public int Position;

        public override int GetHashCode()
        {
            return HashCode.Of(this.ErrorFlags).And(this.CircuitAndSensorNumber).AndEach(this.TimestampBytes);
        }

        /// <summary>
        /// Only a boxed ErrorData can match; any other type, or null, yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ErrorData)
            {
                var other = (ErrorData)obj;
                return this.Equals(other);
            }

            return false;
        }

        /// <summary>
        /// SequenceEqual compares the timestamp arrays element by element, not by reference.
        /// </summary>
        public bool Equals(ErrorData other)
        {
            return
                this.ErrorFlags == other.ErrorFlags &&
                this.CircuitAndSensorNumber == other.CircuitAndSensorNumber &&
                this.TimestampBytes.SequenceEqual(other.TimestampBytes) &&
                this.Position == other.Position;
        }

        public static ErrorData FromBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            if (bytes.Length != 8)
            {
                throw new ArgumentOutOfRangeException("bytes", "Es müssen genau 8 Bytes vorhanden sein.");
            }

            // The caller's array is reversed in place, not copied. For input b0..b7 it becomes b7
            // b6 b5 b4 b3 b2 b1 b0.
            Array.Reverse(bytes);
            // Taking the last four bytes and then the first four turns b7..b0 into b3 b2 b1 b0 b7
            // b6 b5 b4.
            bytes = bytes.Skip(4).Take(4).Concat(bytes.Take(4)).ToArray(); // Swap High/low 4 bytes
            // Swapping the first two bytes gives b2 b3 b1 b0 b7 b6 b5 b4, so the reads below see
            // the flag bytes in little-endian order.
            Array.Reverse((Array)bytes, 0, 2);

            ErrorFlags errorFlags;
            byte circuitAndSensorNumber;
            byte[] timestampBytes;

            using (var ms = new MemoryStream(bytes, false))
            using (var reader = new BinaryReader(ms))
            {
                // The value is little-endian, so the flags equal b2 + b3 * 256 of the original
                // input.
                errorFlags = (ErrorFlags)reader.ReadUInt16();
                circuitAndSensorNumber = reader.ReadByte();
                // This reads b0 b7 b6 b5 b4; the reverse below stores the timestamp as b4 b5 b6 b7
                // b0.
                timestampBytes = reader.ReadBytes(5);
                Array.Reverse((Array)timestampBytes);
            }
           
            return new ErrorData
            {
                ErrorFlags = errorFlags,
                CircuitAndSensorNumber = circuitAndSensorNumber,
                TimestampBytes = timestampBytes,
            };
        }

        public static bool operator ==(ErrorData data1, ErrorData data2)
        {
            return data1.Equals(data2);
        }

        public static bool operator !=(ErrorData data1, ErrorData data2)
        {
            return !(data1 == data2);
        }
    }

    public struct SensorData
    {
        public DiagnosticFlags DiagnosticData;
        public Capabilities FeaturesAndRemainingTeachesCount;
        public ushort DeviceIDAndBBCountAndQCount;
        public byte VuCount;
        public byte Company;
        public ushort ExpectedRFID;
        public ushort ReceivedRFID;
        public ushort SRFErrorA;
        public ushort SRFErrorB;
        public float Temperature;
        public float Distance;
        public float SupplyVoltage;

        public override int GetHashCode()
        {
            return HashCode.Of(this.DiagnosticData)
                .And(this.FeaturesAndRemainingTeachesCount)
                .And(this.DeviceIDAndBBCountAndQCount)
                .And(this.VuCount)
                .And(this.Company)
                .And(this.ExpectedRFID)
                .And(this.ReceivedRFID)
                .And(this.SRFErrorA)
                .And(this.SRFErrorB)
                .And(this.Temperature)
                .And(this.Distance)
                .And(this.SupplyVoltage);
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is SensorData)
            {
                var other = (SensorData)obj;

                return
                    this.DiagnosticData == other.DiagnosticData &&
                    this.FeaturesAndRemainingTeachesCount == other.FeaturesAndRemainingTeachesCount &&
                    this.DeviceIDAndBBCountAndQCount == other.DeviceIDAndBBCountAndQCount &&
                    this.VuCount == other.VuCount &&
                    this.Company == other.Company &&
                    this.ExpectedRFID == other.ExpectedRFID &&
                    this.ReceivedRFID == other.ReceivedRFID &&
                    this.SRFErrorA == other.SRFErrorA &&
                    this.SRFErrorB == other.SRFErrorB &&
                    this.Temperature == other.Temperature &&
                    this.Distance == other.Distance &&
                    this.SupplyVoltage == other.SupplyVoltage;
            }

            return false;
        }

        /// <summary>
        /// The length check comes first, so a short or long array never reaches the reader. 27 is
        /// the sum of the field sizes below: six 2-byte values, three single bytes and three 4-byte
        /// floats.
        /// </summary>
        public static SensorData FromBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            if (bytes.Length != 27)
            {
                throw new ArgumentOutOfRangeException("bytes", "Es müssen genau 27 Bytes vorhanden sein.");
            }

            using (var ms = new MemoryStream(bytes, false))
            using (var reader = new BinaryReader(ms))
            {
                // The initializer reads in field order, so reordering these assignments would
                // shift every later field. All values are little-endian, and the floats are IEEE
                // 754 singles.
                return new SensorData
                        {
                            DiagnosticData = (DiagnosticFlags)reader.ReadUInt16(),
                            FeaturesAndRemainingTeachesCount = (Capabilities)reader.ReadByte(),
                            DeviceIDAndBBCountAndQCount = reader.ReadUInt16(),
                            VuCount = reader.ReadByte(),
                            Company = reader.ReadByte(),
                            ExpectedRFID = reader.ReadUInt16(),
                            ReceivedRFID = reader.ReadUInt16(),
                            SRFErrorA = reader.ReadUInt16(),
                            SRFErrorB = reader.ReadUInt16(),
                            Temperature = reader.ReadSingle(),
                            Distance = reader.ReadSingle(),
                            SupplyVoltage = reader.ReadSingle(),
                        };
            }
        }

        public Device GetDevice()
        {
            // Only the low 5 bits form the device code; for example 0x1234 & 0x1F gives 0x14,
            // which is 20.
            return (Device)(byte)(this.DeviceIDAndBBCountAndQCount & 0x1F);
        }

        /// <summary>
        /// Delegates to the boxed Equals override, so every one of the twelve fields must match.
        /// </summary>
        public static bool operator ==(SensorData data1, SensorData data2)
        {
            return data1.Equals(data2);
        }

        public static bool operator !=(SensorData data1, SensorData data2)
        {
            return !(data1 == data2);
        }
    }
}
