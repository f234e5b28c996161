/*
 * Status byte of a response. 0x05 has no member, so casting it gives an unnamed value.
 */
namespace Selvinix.ISD.Diagnostic.Enumerations
{
    public enum RequestSuccess : byte
    {
        None = 0x00,
        Success = 0x01,
        Error = 0x02,
        CrcError = 0x03,
        Busy = 0x04,
        UnknownCommand = 0x06,
    }
}
