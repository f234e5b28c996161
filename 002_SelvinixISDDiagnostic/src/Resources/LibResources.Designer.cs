using System.Resources;

namespace Selvinix.ISD.Core.Resources
{
    /// <summary>
    /// Strongly typed access to the German texts of LibResources.resx, written in the style of a
    /// resx designer class. The DiagnosticDevice_* texts are read by key through
    /// <see cref="ResourceManager"/>.
    /// </summary>
    public static class LibResources
    {
        private static ResourceManager _resourceManager;

        /// <summary>
        /// The resource manager of LibResources.resx (embedded as
        /// Selvinix.ISD.Core.Resources.LibResources.resources). The properties below look up the
        /// current UI culture and fall back to the German neutral texts.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("Selvinix.ISD.Core.Resources.LibResources", typeof(LibResources).Assembly);
                }

                return _resourceManager;
            }
        }

        /// <summary>
        /// Das Gerät ist nicht konfiguriert.
        /// </summary>
        public static string Configuration_UnconfiguredDeviceExceptionString => ResourceManager.GetString("Configuration_UnconfiguredDeviceExceptionString");

        /// <summary>
        /// Die Anzahl der Diagnosekreise konnte nicht ermittelt werden.
        /// </summary>
        public static string NumberOfCircuitsCouldntBeDeterminedExceptionMessageString => ResourceManager.GetString("NumberOfCircuitsCouldntBeDeterminedExceptionMessageString");

        /// <summary>
        /// Die Anzahl der Sensoren je Diagnosekreis wurde nicht korrekt ermittelt.
        /// </summary>
        public static string CircuitService_NumberNotDeterminedCorrectlyExceptionMessageString => ResourceManager.GetString("CircuitService_NumberNotDeterminedCorrectlyExceptionMessageString");

        /// <summary>
        /// In mindestens einem Diagnosekreis weicht die Anzahl der gefundenen Sensoren von der konfigurierten Anzahl ab.
        /// </summary>
        public static string CircuitService_NumberNotEqualSummaryExceptionMessageString => ResourceManager.GetString("CircuitService_NumberNotEqualSummaryExceptionMessageString");

        /// <summary>
        /// Die Anzahl der Sensoren konnte nicht ermittelt werden.
        /// </summary>
        public static string NumberOfSensorsCouldntBeDeterminedExceptionMessageString => ResourceManager.GetString("NumberOfSensorsCouldntBeDeterminedExceptionMessageString");

        /// <summary>
        /// Die Anzahl der Sensoren von Diagnosekreis {0} konnte nicht abgerufen werden.
        /// </summary>
        public static string CircuitLengthRetrievalExceptionMessageString => ResourceManager.GetString("CircuitLengthRetrievalExceptionMessageString");

        /// <summary>
        /// Die Datei enthält mehr als {0} Diagnosekreise.
        /// </summary>
        public static string SerializationServiceTooManyCircuitsExceptionMessageString => ResourceManager.GetString("SerializationServiceTooManyCircuitsExceptionMessageString");

        /// <summary>
        /// Die Datei enthält eine Diagnosekreis-ID größer als {0}.
        /// </summary>
        public static string SerializationServiceTooHighCircuitIDExceptionMessageString => ResourceManager.GetString("SerializationServiceTooHighCircuitIDExceptionMessageString");

        /// <summary>
        /// Die Datei enthält mehrere Diagnosekreise mit derselben ID.
        /// </summary>
        public static string SerializationServiceSameCircuitIDExceptionMessageString => ResourceManager.GetString("SerializationServiceSameCircuitIDExceptionMessageString");

        /// <summary>
        /// Die Datei enthält einen Diagnosekreis mit mehr als {0} Sensoren.
        /// </summary>
        public static string SerializationServiceTooManySensorsExceptionMessageString => ResourceManager.GetString("SerializationServiceTooManySensorsExceptionMessageString");

        /// <summary>
        /// Die Datei enthält eine Sensor-ID größer als {0}.
        /// </summary>
        public static string SerializationServiceTooHighSensorIDExceptionMessageString => ResourceManager.GetString("SerializationServiceTooHighSensorIDExceptionMessageString");

        /// <summary>
        /// Die Datei enthält in einem Diagnosekreis mehrere Sensoren mit derselben ID.
        /// </summary>
        public static string SerializationServiceSameSensorIDExceptionMessageString => ResourceManager.GetString("SerializationServiceSameSensorIDExceptionMessageString");
    }
}
