/*
 * Lists the diagnostic hardware variants the app can be attached to, stored as one byte. Codes 0
 * to 8 are consecutive and each pairs a resource key with ResxLocalizedTextProvider through
 * DisplayText, so the shown name comes from localized resources rather than the member name.
 */
using Selvinix.ISD.Diagnostic.Providers;
using Selvinix.Utilities.Attributes;

namespace Selvinix.ISD.Diagnostic.Enumerations
{
    public enum DiagnosticDevice : byte
    {
        [DisplayText("DiagnosticDevice_UsbNfcIOLink", typeof(ResxLocalizedTextProvider))]
        UsbNfcIOLink = 0,

        [DisplayText("DiagnosticDevice_UsbNfcIOLink8PNP", typeof(ResxLocalizedTextProvider))]
        UsbNfcIOLink8PNP = 1,

        [DisplayText("DiagnosticDevice_UsbNfcIOLink16PNP", typeof(ResxLocalizedTextProvider))]
        UsbNfcIOLink16PNP = 2,
        
        [DisplayText("DiagnosticDevice_UsbNfcIOLink6Circuits", typeof(ResxLocalizedTextProvider))]
        UsbNfcIOLink6Circuits = 3,

        [DisplayText("DiagnosticDevice_FieldDevice", typeof(ResxLocalizedTextProvider))]
        FieldDevice = 4,

        [DisplayText("DiagnosticDevice_ScrDiWithIoLink", typeof(ResxLocalizedTextProvider))]
        ScrDiWithIoLink = 5,

        [DisplayText("DiagnosticDevice_ScrDiWithIoLink8PNP", typeof(ResxLocalizedTextProvider))]
        ScrDiWithIoLink8PNP = 6,
        
        [DisplayText("DiagnosticDevice_ScrDiWithIoLinkUsbNfc", typeof(ResxLocalizedTextProvider))]
        ScrDiWithIoLinkUsbNfc = 7,

        [DisplayText("DiagnosticDevice_ScrDiWithIoLinkUsbNfc8PNP", typeof(ResxLocalizedTextProvider))]
        ScrDiWithIoLinkUsbNfc8PNP = 8,

        /// <summary>
        /// Unknown is the only member without a DisplayText attribute, so it has no resource key,
        /// unlike Undefined at 255.
        /// </summary>
        Unknown = 254,

        [DisplayText("DiagnosticDevice_Undefined", typeof(ResxLocalizedTextProvider))]
        Undefined = 255,
    }
}
