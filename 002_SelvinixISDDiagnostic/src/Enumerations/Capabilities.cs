using System;

namespace Selvinix.ISD.Diagnostic.Enumerations
{
    /// <summary>
    /// Feature byte of a sensor: the low nibble holds the four feature flags (declared from the
    /// highest bit down), the high nibble the remaining teach count, e.g. 0x35 means 3 teaches left.
    /// </summary>
    [Flags]
    public enum Capabilities : byte
    {
        None = 0x00,
        HasStartButton = 0x08,
        HasCrossOverDetection = 0x04,
        IsDaisyChainable = 0x02,
        HasHighCodingCapability = 0x01,
    }
}
