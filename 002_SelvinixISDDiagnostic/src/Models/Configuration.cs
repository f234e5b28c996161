/*
 * Parses a binary device configuration record into a Configuration object and compares such
 * records by value. FromBytes accepts a 24-, 29- or 48-byte block; the 48-byte form has extra
 * leading, middle and trailing fields that are skipped, and its device byte comes after the date
 * rather than first. Equality, hashing and the == and != operators all compare the same six
 * properties, with circuit lengths compared element by element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selvinix.ISD.Core.Resources;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Models
{
    public class Configuration : IEquatable<Configuration>
    {
        /// <summary>
        /// Field order for the 24/29-byte form: device (1), software version (4), hardware version
        /// (4), date (3), order number (11), circuit lengths (6). The 48-byte form is: 4 skipped
        /// bytes, versions, date, device, order number, 5 skipped bytes, circuit lengths, then 6
        /// and 4 trailing bytes. For 48 bytes, that is 4+4+4+3+1+11+5+6+6+4 = 48.
        /// BinaryReader.ReadBytes returns fewer bytes at the end of the stream instead of throwing.
        /// With 24 bytes, only 1 byte remains for the circuit-length area.
        /// </summary>
        public static Configuration FromBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            if (!new[] {24, 29, 48}.Contains(bytes.Length))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Es müssen genau 24, 29 oder 48 Bytes vorhanden sein.");
            }

            using (var stream = new MemoryStream(bytes, false))
            using (var reader = new BinaryReader(stream))
            {
                var configuration = new Configuration();

                if (bytes.Length == 48)
                {
                    reader.ReadUInt32();
                }
                else
                {
                    configuration.Device = (DiagnosticDevice) reader.ReadByte();
                }

                // Versions are fixed-width 4-character ASCII strings kept untrimmed.
                configuration.SoftwareVersion = System.Text.Encoding.GetEncoding("ASCII").GetString(reader.ReadBytes(4), 0, 4);
                configuration.HardwareVersion = System.Text.Encoding.GetEncoding("ASCII").GetString(reader.ReadBytes(4), 0, 4);

                // The date is stored as day, month, year, each in two-digit BCD, with the year
                // counted from 2000. A BCD value outside a valid month or day range makes the
                // DateTime constructor throw.
                var date = reader.ReadBytes(3);
                configuration.Date = new DateTime(2000 + BCD.From2DigitBCD(date[2]), (int) BCD.From2DigitBCD(date[1]), (int) BCD.From2DigitBCD(date[0]));

                if (bytes.Length == 48)
                {
                    configuration.Device = (DiagnosticDevice) reader.ReadByte();
                }

                // Kept untrimmed at 11 characters.
                configuration.OrderNumber = System.Text.Encoding.GetEncoding("ASCII").GetString(reader.ReadBytes(11), 0, 11);

                if (bytes.Length == 48)
                {
                    reader.ReadBytes(5);
                }

                // This switch runs after the device byte has been read in either layout. Listed
                // single-circuit devices take 1 length byte and skip 5 padding bytes, so the
                // 6-byte area is consumed in every branch.
                switch (configuration.Device)
                {
                    case DiagnosticDevice.UsbNfcIOLink:
                    case DiagnosticDevice.UsbNfcIOLink8PNP:
                    case DiagnosticDevice.UsbNfcIOLink16PNP:
                    case DiagnosticDevice.FieldDevice:
                    case DiagnosticDevice.ScrDiWithIoLink:
                    case DiagnosticDevice.ScrDiWithIoLink8PNP:
                    case DiagnosticDevice.ScrDiWithIoLinkUsbNfc:
                    case DiagnosticDevice.ScrDiWithIoLinkUsbNfc8PNP:
                        configuration.CircuitLengths = reader.ReadBytes(1);
                        reader.ReadBytes(5);
                        break;
                    case DiagnosticDevice.UsbNfcIOLink6Circuits:
                        configuration.CircuitLengths = reader.ReadBytes(6);
                        break;
                    // An unconfigured device rejects the whole record instead of returning partial
                    // data.
                    case DiagnosticDevice.Undefined:
                        throw new InvalidDataException(LibResources.Configuration_UnconfiguredDeviceExceptionString);
                    // Any device value not listed above is normalised to Unknown, but its 6 length
                    // bytes are still kept.
                    default:
                        configuration.Device = DiagnosticDevice.Unknown;
                        configuration.CircuitLengths = reader.ReadBytes(6);
                        break;
                }

                if (bytes.Length == 48)
                {
                    reader.ReadBytes(6);
                    reader.ReadUInt32();
                }

                return configuration;
            }
        }

        public string SoftwareVersion { get; set; }

        public string HardwareVersion { get; set; }

        public DateTime Date { get; set; }

        public DiagnosticDevice Device { get; set; }

        public string OrderNumber { get; set; }

        /// <summary>
        /// Defaults to empty so that a configuration built without FromBytes still hashes and
        /// compares over a non-null sequence.
        /// </summary>
        public IEnumerable<byte> CircuitLengths { get; set; } = new byte[] { };

        public override bool Equals(object obj)
        {
            return Equals(obj as Configuration);
        }

        public bool Equals(Configuration other)
        {
            // Two null CircuitLengths count as equal. If only one of them is null, the
            // configurations are unequal.
            return other != null &&
                   SoftwareVersion == other.SoftwareVersion &&
                   HardwareVersion == other.HardwareVersion &&
                   Date == other.Date &&
                   Device == other.Device &&
                   OrderNumber == other.OrderNumber &&
                   ((CircuitLengths == null && other.CircuitLengths == null) || (CircuitLengths != null && other.CircuitLengths != null && CircuitLengths.SequenceEqual(other.CircuitLengths)));
        }

        public override int GetHashCode()
        {
            var hashCode = -1443966127;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SoftwareVersion);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(HardwareVersion);
            hashCode = hashCode * -1521134295 + Date.GetHashCode();
            hashCode = hashCode * -1521134295 + Device.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OrderNumber);
            // Each circuit length is folded into the hash in order, so the hash follows the same
            // sequence comparison that Equals uses.
            if (CircuitLengths != null)
            {
                foreach (var length in CircuitLengths)
                {
                    hashCode = hashCode * -1521134295 + length.GetHashCode();
                }
            }
            return hashCode;
        }

        public static bool operator ==(Configuration configuration1, Configuration configuration2)
        {
            // EqualityComparer handles null on either side before calling Equals, so comparing two
            // nulls yields true.
            return EqualityComparer<Configuration>.Default.Equals(configuration1, configuration2);
        }

        public static bool operator !=(Configuration configuration1, Configuration configuration2)
        {
            return !(configuration1 == configuration2);
        }
    }
}
