/*
 * Computes a CRC-16 byte by byte: each byte is XOR-ed into the low end, then eight right shifts
 * apply the polynomial whenever a one bit drops out.
 */
using System.Collections.Generic;

namespace Selvinix.Utilities
{
    /// <summary>
    /// CRC-16/MODBUS (reflektiertes Polynom 0xA001, Startwert 0xFFFF).
    /// </summary>
    public static class CRC16
    {
        public static ushort ComputeChecksum(IEnumerable<byte> bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            // Empty input returns the start value 0xFFFF.
            return crc;
        }
    }
}
