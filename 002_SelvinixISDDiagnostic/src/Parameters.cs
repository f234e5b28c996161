namespace Selvinix.ISD.Diagnostic
{
    /// <summary>
    /// Fixed parameters of the communication with the controller.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// Name of the code page of all device texts (ISO-8859-1).
        /// </summary>
        public const string CodePageName = "iso-8859-1";

        /// <summary>
        /// Number of the code page of all device texts (ISO-8859-1); every runtime has it without
        /// an encoding provider.
        /// </summary>
        public const int CodePage = 28591;
    }
}
