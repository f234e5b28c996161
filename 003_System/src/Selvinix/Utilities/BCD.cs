using System;

namespace Selvinix.Utilities
{
    /// <summary>
    /// Conversion between a plain byte value 0 to 99 and packed two-digit BCD (one decimal digit
    /// per nibble).
    /// </summary>
    public static class BCD
    {
        /// <summary>
        /// Wandelt ein Byte von BCD in Dezimalsystem um.
        /// </summary>
        /// <param name="value">Das Eingabebyte.</param>
        public static byte From2DigitBCD(byte value)
        {
            // Both nibbles must be 0 to 9, e.g. 0x4A and 0xA1 are rejected.
            if ((value &0x0F)>0x09 || ((value >> 4)&0x0F)>0x09)
                throw new ArgumentOutOfRangeException(nameof(value),string.Format("{0:X2} ({1} und {2})",value,value&0x0F,value>>4), "Jedes Nibble muss zwischen 0 und 9 liegen.");
            // High nibble gives the tens and low nibble gives the ones, e.g. 0x42 gives 42.
            return (byte)((((value & 0xF0) >> 4) * 10) + (value & 0x0F));

        }

        /// <summary>
        /// Wandelt ein Byte von Dezimalsystem in BCD um.
        /// </summary>
        /// <param name="value">Das Eingabebyte.</param>
        public static byte To2DigitBCD(byte value)
        {
            // Two BCD digits hold at most 99. Larger values are rejected.
            if (value>99)
                throw new ArgumentOutOfRangeException(nameof(value),value, "Der Wert muss zwischen 0 und 99 liegen.");

            // Ones go in the low nibble and tens in the high nibble, e.g. 42 gives 0x42.
            return (byte)(value%10 | ((value/10%10)<<4));

        }
    }
}
