/*
 * Wraps one ErrorData record for display: the timestamp is decoded once in the constructor, while
 * the circuit and sensor numbers and the flag booleans are decoded from the record on every read.
 */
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
            // The TimeStamp bytes are a leading 0x00 followed by the record's bytes, e.g. {A, B,
            // C} becomes {0, A, B, C}, then they are converted through TimeStamp's explicit cast
            // to DateTime.
            Timestamp = (DateTime)new TimeStamp { Bytes = (new byte[] { 0x00 }).Concat(model.TimestampBytes).ToArray() };
        }

        public int Index { get { return _index; } set { if (_index == value) { return; } _index = value; OnPropertyChanged(nameof(Index)); } }
        /// <summary>
        /// The packed value carries the sensor in its lowest five bits and the circuit above them;
        /// 0x47 (71) gives circuit 71 &gt;&gt; 5 = 2 and sensor 71 &amp; 31 = 7.
        /// </summary>
        public byte CircuitNumber => (byte)(ModelObject.CircuitAndSensorNumber >> 5);
        public byte SensorNumber => (byte)(ModelObject.CircuitAndSensorNumber & 0x1F);
        public DateTime Timestamp { get; }
        public int Position => ModelObject.Position;
        /// <summary>
        /// HasFlag is true only when every bit of the given flag is set in ErrorFlags.
        /// </summary>
        public bool IsTriggerNearEdgeOfDetectionRange => ModelObject.ErrorFlags.HasFlag(ErrorFlags.TriggerNearEdgeOfDetectionRange);
        public bool IsWrongTrigger => ModelObject.ErrorFlags.HasFlag(ErrorFlags.WrongTrigger);
        public bool IsRestartAfterReset => ModelObject.ErrorFlags.HasFlag(ErrorFlags.RestartAfterReset);
        public bool IsOperatingVoltage24V => ModelObject.ErrorFlags.HasFlag(ErrorFlags.OperatingVoltage24V);
        public bool IsOperatingVoltageTooLow => ModelObject.ErrorFlags.HasFlag(ErrorFlags.OperatingVoltageTooLow);
        public bool IsTriggerNotTeached => ModelObject.ErrorFlags.HasFlag(ErrorFlags.TriggerNotTeached);
        public bool IsCrossOverDetected => ModelObject.ErrorFlags.HasFlag(ErrorFlags.CrossOverDetected);
        public bool IsSafetyInputsErrorDetected => ModelObject.ErrorFlags.HasFlag(ErrorFlags.SafetyInputsError);
        public bool IsActuatorDetected => ModelObject.ErrorFlags.HasFlag(ErrorFlags.ActuatorDetected);

        internal ErrorData ModelObject { get; }
    }
}
