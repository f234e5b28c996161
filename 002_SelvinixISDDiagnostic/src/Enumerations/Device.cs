namespace Selvinix.ISD.Diagnostic.Enumerations
{
    /// <summary>
    /// Kind of device behind a sensor address; it is the low 5 bits of
    /// <see cref="Structures.SensorData.DeviceIDAndBBCountAndQCount"/>, so values run from 0 to 31.
    /// </summary>
    public enum Device : byte
    {
        Unknown = 0,
        SafetySensor = 1,
        KillSwitch = 2,
        Safeguard = 3,
        EmergencyStopPattern = 4,
    }
}
