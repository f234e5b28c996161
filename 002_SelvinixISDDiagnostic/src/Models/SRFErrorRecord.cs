using System;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Models
{
    /// <summary>
    /// The SRF error codes of one sensor (or of the SCR module, with circuit and sensor 0) at one
    /// moment; records compare by value.
    /// </summary>
    public struct SRFErrorRecord : IEquatable<SRFErrorRecord>
    {
        public byte CircuitNumber { get; set; }

        public byte SensorNumber { get; set; }

        public ushort ErrorOutputA { get; set; }

        public ushort ErrorOutputB { get; set; }

        public override string ToString()
        {
            // Numbers are shown one-based, as everywhere else.
            return string.Format("Diagnosekreis {0}, Sensor {1}: Fehler A = 0x{2:X4}, Fehler B = 0x{3:X4}", CircuitNumber + 1, SensorNumber + 1, ErrorOutputA, ErrorOutputB);
        }

        public override bool Equals(object obj)
        {
            return obj is SRFErrorRecord other && Equals(other);
        }

        public bool Equals(SRFErrorRecord other)
        {
            return CircuitNumber == other.CircuitNumber
                && SensorNumber == other.SensorNumber
                && ErrorOutputA == other.ErrorOutputA
                && ErrorOutputB == other.ErrorOutputB;
        }

        public override int GetHashCode()
        {
            return HashCode.Of(CircuitNumber).And(SensorNumber).And(ErrorOutputA).And(ErrorOutputB);
        }

        public static bool operator ==(SRFErrorRecord record1, SRFErrorRecord record2)
        {
            return record1.Equals(record2);
        }

        public static bool operator !=(SRFErrorRecord record1, SRFErrorRecord record2)
        {
            return !(record1 == record2);
        }
    }
}
