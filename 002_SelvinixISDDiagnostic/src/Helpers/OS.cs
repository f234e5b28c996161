/*
 * Unknown is first, so default(OS), value 0, is Unknown.
 */
namespace Selvinix.ISD.Diagnostic.Helpers
{
    public enum OS
    {
        Unknown,
        Windows,
        Android,
        iOS
    }
}
