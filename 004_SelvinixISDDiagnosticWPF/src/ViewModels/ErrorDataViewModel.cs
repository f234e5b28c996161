using System;
using System.Linq;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.Utilities;

#pragma warning disable CS1591

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    internal class ErrorDataViewModel
        : BaseViewModel
    {
        private int _index;

        public ErrorDataViewModel(ErrorData model)
        {
            ModelObject = model;
            // A single zero byte is put in front of the stored timestamp bytes before TimeStamp
            // converts them.
            Timestamp = (DateTime)new TimeStamp { Bytes = (new byte[] { 0x00 }).Concat(model.TimestampBytes).ToArray() };
        }

        /// <summary>
        /// Zero-based position of the record in the last read result.
        /// </summary>
        public int Index { get { return _index; } set { if (_index == value) { return; } _index = value; OnPropertyChanged(nameof(Index)); } }
        /// <summary>
        /// The packed value holds the sensor number in the low five bits and the circuit number
        /// above them. For example, 0x47 gives circuit 2 and sensor 7.
        /// </summary>
        public byte CircuitNumber => (byte)(ModelObject.CircuitAndSensorNumber >> 5);
        public byte SensorNumber => (byte)(ModelObject.CircuitAndSensorNumber & 0x1F);
        public DateTime Timestamp { get; }
        public int Position => ModelObject.Position;
        public bool IsTriggerNearEdgeOfDetectionRange => ModelObject.ErrorFlags.HasFlag(ErrorFlags.IsTriggerNearEdgeOfDetectionRange);
        public bool IsWrongTrigger => ModelObject.ErrorFlags.HasFlag(ErrorFlags.IsWrongTrigger);
        public bool IsRestartAfterReset => ModelObject.ErrorFlags.HasFlag(ErrorFlags.IsRestartAfterReset);
        public bool IsOperatingVoltage24V => ModelObject.ErrorFlags.HasFlag(ErrorFlags.IsOperatingVoltage24V);
        public bool IsOperatingVoltageTooLow => ModelObject.ErrorFlags.HasFlag(ErrorFlags.IsOperatingVoltageTooLow);
        public bool IsTriggerNotTeached => ModelObject.ErrorFlags.HasFlag(ErrorFlags.IsTriggerNotTeached);
        public bool IsCrossOverDetected => ModelObject.ErrorFlags.HasFlag(ErrorFlags.IsCrossOverDetected);
        public bool IsSafetyInputsErrorDetected => ModelObject.ErrorFlags.HasFlag(ErrorFlags.IsSafetyInputsErrorDetected);
        public bool IsActuatorDetected => ModelObject.ErrorFlags.HasFlag(ErrorFlags.IsActuatorDetected);

        internal ErrorData ModelObject { get; }
    }
}
